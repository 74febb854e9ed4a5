using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal sealed partial class ComboTickPool : ComponentHost
{
    private FrameProfiler profiler;
    private int sampleIndex;
    /// <summary>
    /// There are three thresholds, and they map one to one onto the three colours.
    /// </summary>
    private Sprite[] markers = new Sprite[2];
    private byte[] samples = new byte[400];
    private List<Sprite> activeSprites = new List<Sprite>();
    private List<Sprite> spritePool = new List<Sprite>();
    private int[] thresholds = new int[3];

    private static Vector2 origin = new Vector2(0f, 0f);
    private static Color[] colours = { Color.Green, Color.Yellow, Color.Red };

    internal ComboTickPool(FrameProfiler profiler) : base(true)
    {
        // Sprites are loaded now and again on every resize, so sizes follow the window.
        LoadSprites();
        GameBase.AddResizeHandler(LoadSprites);
        this.profiler = profiler;
    }

    /// <summary>
    /// The threshold lines of the frame-time graph at 8, 16 and 33 ms, laid out across the window's bottom.
    /// </summary>
    private void LoadSprites()
    {
        float height = fenvivik.GameBase.Window.GetHeight();
        thresholds[0] = 8;
        thresholds[1] = 16;
        thresholds[2] = 33;
        for (int i = 0; i < markers.Length; i++)
        {
            if (markers[i] == null)
            {
                markers[i] = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.TopLeft, Anchor.BottomLeft, Origin2.Audio, origin, 1f, true, colours[i], null);
                host.Add(markers[i]);
            }
            markers[i].Size = new Vector2(samples.Length, 1f);
            markers[i].Velocity = new Vector2(0f, height - thresholds[i + 1]);
        }
    }

    /// <summary>
    /// Puts the last frame's time in the graph's next column, a bar as high as the threshold lines are for
    /// that time, coloured by the thresholds it reaches, and draws the graph.
    /// </summary>
    internal void Draw()
    {
        samples[sampleIndex] = (byte)System.Math.Min(255, System.Math.Max(0, profiler.LastFrameMs));
        if (activeSprites.Count <= sampleIndex)
        {
            activeSprites.Add(new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.TopLeft, Anchor.BottomLeft, Origin2.Audio, origin, 0.99f, true, Color.White, null));
            host.Add(activeSprites[sampleIndex]);
        }
        Sprite bar = activeSprites[sampleIndex];
        int ms = samples[sampleIndex];
        // Positions are in field units and sizes in pixels, as for the threshold lines.
        bar.Velocity = new Vector2(sampleIndex / fenvivik.GameBase.Window.GetRatio(), fenvivik.GameBase.Window.GetHeight());
        bar.Size = new Vector2(1f, ms * fenvivik.GameBase.Window.GetRatio());
        bar.Tint = colours[ms < thresholds[1] ? 0 : ms < thresholds[2] ? 1 : 2];
        sampleIndex = (sampleIndex + 1) % samples.Length;
        host.Draw();
    }
}
