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
}
