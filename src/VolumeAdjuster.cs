/*
 * Shows playback progress on one bar and lets a second, sky-blue bar set a seek target. Update
 * then changes the playback rate so the time runs toward the target, and restores rate 1 on
 * arrival; while no target is set, the second bar follows the first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal sealed partial class VolumeAdjuster : fenvivik.Framework.GameComponent
{
    private ProgressIndicator trans;
    private ProgressIndicator trans2;
    /// <summary>
    /// The seek target in TimingHelper.CurrentTime's units; null while none is pending.
    /// </summary>
    private int? time_desired;
    private readonly SpriteManager2 pp = new SpriteManager2(true);

    public VolumeAdjuster(fenvivik.Framework.Game game)
        : base(game)
    {
        Initialize();

        trans = new ProgressIndicator(pp, 0, 1, 0, new Vector2(320, 130), GameBase.Window.GetWidth() - 640);
        trans.Update(true);

        trans2 = new ProgressIndicator(pp, 0, 1, 0, new Vector2(320, 130), GameBase.Window.GetWidth() - 640);
        trans2.ChangedHandler += new ProgressIndicator.VisibilityHandler(trans2_OnTransform);

        trans2.MainSprite.Tint = Color.SkyBlue;
        trans2.MainSprite.Additive = true;
    }

    protected override void Dispose(bool c)
    {
        pp.Dispose();
        trans.Dispose();
        base.Dispose(c);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Update()
    {
        base.Update();

        // Progress is the current time as a fraction of the length.
        trans.Update((float)TimingHelper.CurrentTime / TimingHelper.GetLength(), true, false);

        if (time_desired.HasValue)
        {
            int time_desiredCopy = time_desired.Value;
            // The rate grows with distance: forward 0.8 + diff/2000 capped at 10, so 4000 gives
            // 2.8; backward -0.2 - diff/2000 floored at -10, so 4000 gives -2.2.
            int diff = Math.Abs(time_desiredCopy - TimingHelper.CurrentTime);

            // Within 100 counts as arrived; while testing and paused the target is kept and the
            // rate left as it is.
            if (diff < 100)
            {
                if (TimingHelper.IsTesting() && Player.IsPaused)
                    return;

                TimingHelper.UpdateRate(1f);
                time_desired = null;
            }
            else if (time_desiredCopy > TimingHelper.CurrentTime)
                TimingHelper.UpdateRate(Math.Min(10, 0.8f + (diff / 2000f)));
            else
                TimingHelper.UpdateRate(Math.Max(-10, -0.2f - (diff / 2000f)));
        }
        else
            trans2.Update(trans.Value, true, false);
    }

    /// <summary>
    /// Dragging the second bar sets the seek target at its fraction of the track.
    /// </summary>
    private void trans2_OnTransform(bool released)
    {
        // A bar value of 0.25 on a length of 200000 sets the target to 50000.
        time_desired = (int)(trans2.Value * TimingHelper.GetLength());
    }
}
