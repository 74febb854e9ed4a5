/*
 * Draws a sprite whose texture is picked from Frames by time, counting the time from the last
 * ResetAnimation. GetTexture works out FrameIndex from the clock, clamps it to the array, and
 * raises the drawable-changed handler only when the shown frame differs from the last one. Loop
 * either wraps the frame number or holds the last frame. With AutoAdvance off, FrameIndex is read
 * as it was set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;

/// <summary>
/// A sprite that steps through animation frames on its clock.
/// </summary>
internal class AnimatedSprite2 : Sprite
{
    internal pTexture[] Frames;

    internal AnimatedSprite2(pTexture[] frames, SpriteType field, Anchor origin, Origin2 clock, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag = null)
        : base(frames != null && frames.Length > 0 ? frames[0] : null, field, origin, clock, position, depth, alwaysDraw, colour, tag)
    {
        Frames = frames;
        UpdateOriginPosition();
        ResetAnimation();
    }

    /// <summary>
    /// 1000/60 ms, so the default animation advances one frame per 60 Hz tick.
    /// </summary>
    internal double FrameDelay = 16.666666666666668;
    internal bool AutoAdvance = true;
    internal AnimationFrames Animation;

    internal bool Loop
    {
        get { return Animation == AnimationFrames.LoopForever; }
        // Any Animation value other than LoopForever reads as not looping.
        set { Animation = value ? AnimationFrames.LoopForever : AnimationFrames.LoopOnce; }
    }

    internal bool hag;
    internal int FrameIndex;
    private int startTime;
    /// <summary>
    /// Starting at -1 means the first GetTexture call always raises the handler.
    /// </summary>
    private int shownFrame = -1;
    private EventHandler onDrawableChanged;

    internal void SetDrawableChangedHandler(EventHandler handler)
    {
        onDrawableChanged = handler;
    }

    internal void SetFrameDelay(double delay)
    {
        FrameDelay = delay;
    }

    internal void SetFrames(pTexture[] frames)
    {
        Frames = frames;
        // startTime is left alone, so with AutoAdvance the frame is still timed from the last
        // reset.
        FrameIndex = 0;
    }

    internal void ResetAnimation()
    {
        startTime = ClockTime;
        FrameIndex = 0;
    }

    /// <summary>
    /// The frame for the current clock time, stepping every FrameDelay ms from the last reset.
    /// </summary>
    internal override pTexture GetTexture()
    {
        if (Frames == null || Frames.Length == 0)
            return null;
        if (AutoAdvance && FrameDelay > 0)
        {
            int frame = (int)((ClockTime - startTime) / FrameDelay);
            // With 5 frames and 100 ms elapsed, frame is 5: looping gives 0 and once gives 4. The
            // double modulo keeps negative time in range, so -20 ms gives -1 and wraps to 4.
            FrameIndex = Loop ? ((frame % Frames.Length) + Frames.Length) % Frames.Length : Math.Max(0, Math.Min(Frames.Length - 1, frame));
        }
        int index = Math.Max(0, Math.Min(Frames.Length - 1, FrameIndex));
        if (index != shownFrame)
        {
            shownFrame = index;
            if (onDrawableChanged != null)
                onDrawableChanged(this, EventArgs.Empty);
        }
        return Frames[index];
    }
}
