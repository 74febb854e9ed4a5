/*
 * Draws audio spectrum bars around a circle. Initialize builds FFT_SIZE thin additive bars, each
 * with a direction from its angle. SetRadius places them around Origin. Update scales each bar's
 * width from spectrumData, Pulse and a frame-rate-scaled decay, and copies the result to the bar
 * mirrored across the vertical axis. Draw renders the bars' own sprite manager before the base
 * draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class CircleVisualizer : SpectrumVisualizer
{
    float level;

    internal Vector2 Origin;
    internal float Spacing;

    public CircleVisualizer()
    {
    }

    SpriteManager2 spriteManager = new SpriteManager2(true) { IsInteractive = false };

    List<Sprite> bars = new List<Sprite>();

    internal float Amplitude = 1;

    internal float Smoothing = 0.7f;
    internal float ArcLength = 8;

    static Microsoft.Xna.Framework.Graphics.Color barColour = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255);
    public override void Initialize()
    {
        base.Initialize();

        isEnabled = true;

        for (int i = 0; i < FFT_SIZE; i++)
        {
            // Bar i sits at π(i/1024·ArcLength - 0.5), so with ArcLength 8 bars 0 to 256 make one
            // full turn starting at the top.
            float angle = (float)Math.PI * (-0.5f + (float)i / FFT_SIZE * ArcLength);
            angles[i] = angle;
            directions[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            // This is only a starting position; SetRadius moves each bar onto the circle.
            Vector2 velocity = new Vector2(0, i);
            Sprite textureDrawable = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529897), fenvivik.Graphics.Skinning.SkinSource.All, (fenvivik.Graphics.TextureAtlas)null), SpriteType.Native, Anchor.CentreLeft, Origin2.Default, velocity)
            {
                Opacity = 0.2f,
                Additive = true,
                Size = new Vector2(0, 1),
                IsStatic = true,
                Tint = barColour
            };

            spriteManager.Add(textureDrawable);
            bars.Add(textureDrawable);
        }
    }

    protected override void Dispose(bool disposing)
    {
        spriteManager.Dispose();
        base.Dispose(disposing);
    }

    public override void Draw()
    {
        spriteManager.Draw();
        base.Draw();
    }

    const int FFT_SIZE = 128 * 8;

    float[] angles = new float[FFT_SIZE];
    Vector2[] directions = new Vector2[FFT_SIZE];
    internal float Pulse = 1;

    /// <summary>
    /// Places each bar on the circle of the given radius around Origin, pointing outwards.
    /// </summary>
    internal void SetRadius(float radius)
    {
        Spacing = radius;
        for (int i = 0; i < bars.Count; i++)
        {
            // Velocity is used as the bar's position here, as it is in the constructor.
            bars[i].Velocity = Origin + directions[i] * radius;
            bars[i].Rotation = angles[i];
        }
    }
    public override void Update()
    {
        base.Update();

        if (GameBase.IsInactive)
            Pulse = 0.5f;
        else Pulse = Pulse*0.97f + 0.03f * (float)Math.Max(0, 1 - Math.Max(0, Math.Pow(GameBase.ElapsedMilliseconds / 16.6666666666666666, 4) - 1));

        // 0.9 per 60 Hz frame, raised to FrameRatio so the decay per second does not depend on the
        // frame rate.
        float avgF = (float)Math.Pow(0.9f, GameBase.FrameRatio);

        for (int i = 0; i < 128; i++)
        {
            Sprite bar1 = bars[i];
            // Angles i and 256 - i add up to π, mirroring each other across the vertical axis.
            Sprite bar2 = bars[256 - i];

            // Uses last update's width: invisible below 0.1, full above 0.3, so 0.2 gives
            // Amplitude·Smoothing·0.5.
            bar1.Opacity = Math.Max(0, Amplitude * Smoothing * Math.Min(1, (bar1.Size.X-0.1f) / 0.2f));
            bar2.Opacity = bar1.Opacity;

            float val = spectrumData[i] * Pulse * 4;

            // A value that is not higher lets the bar decay instead of dropping, and tiny widths
            // are snapped to 0.
            if (val <= bar1.Size.X)
                val = bar1.Size.X * avgF;

            if (val < 0.01f)
                val = 0;

            bar1.Size.X = val;
            bar2.Size.X = bar1.Size.X;
        }
    }
}
