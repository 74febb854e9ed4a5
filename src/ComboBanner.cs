/*
 * Shows a small frame-timing panel in the top right corner: a title, the profiler's average frame
 * time coloured by its size, and the update and draw rates. The constructor builds the sprites,
 * registers OnFrame with the profiler and a handler on ConfigBindings.EnableCursorRotation that
 * reruns UpdateLayout, and places everything once. OnFrame refreshes the text at most every 250
 * ms, Draw renders only while visible, and Dispose removes both registrations before releasing the
 * sprite manager.
 */
using System.Collections.Generic;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class ComboBanner : ComponentHost
{
    private TextSprite titleText;
    private TextSprite valueText;
    private TextSprite subText;
    private Color red = new Color(255, 36, 0);
    private Color orange = new Color(255, 149, 24);
    private Color yellow = new Color(255, 204, 34);
    private Color green = new Color(172, 220, 25);
    private List<Sprite> sprites = new List<Sprite>();
    private double lastUpdate;
    private bool visible;
    /// <summary>
    /// Set when the title equals one string-table entry; the side strip is then yellow instead of
    /// green.
    /// </summary>
    private bool isSpecial;
    private Dictionary<object, float> targetValues = new Dictionary<object, float>();
    private Dictionary<object, float> currentValues = new Dictionary<object, float>();
    private SpriteManager2 spriteManager = new SpriteManager2(true) { IsTransparent = true };
    private double startTime;
    private Sprite background;
    private Sprite glow;
    private pTexture texture = TextureLoader.Load(StringTable.Lookup(1402554180), SkinSource.Fenvivik, null);
    private FrameProfiler profiler;
    private bool active;
    private string text;
    /// <summary>
    /// Vertical position of the panel's top edge, so several banners can be stacked.
    /// </summary>
    private readonly float offset;
    private double displayValue;

    internal ComboBanner(FrameProfiler profiler, string text, float offset = 0f) : base(true)
    {
        this.text = text;
        isSpecial = text == StringTable.Lookup(1402496649);
        this.offset = offset;
        // The sprites must exist before UpdateLayout runs and before the profiler can call
        // OnFrame.
        Initialise();
        this.profiler = profiler;
        profiler.Add(OnFrame);
        ConfigBindings.EnableCursorRotation.ValueChanged += OnCursorRotationChanged;
        UpdateLayout();
    }

    // A title, the average frame time coloured by how long it is, and the update and draw rates.
    private void Initialise()
    {
        background = new Sprite(texture, SpriteType.TopLeft, Anchor.TopRight, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.98f, true, new Color(0, 0, 0, 160), null) { ExactSize = true };
        // A 3 px wide strip at the panel's right edge, drawn just above the background.
        glow = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopRight, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.981f, true, isSpecial ? yellow : green, null) { Size = new Microsoft.Xna.Framework.Vector2(3f, 30f), ExactSize = true };
        titleText = new TextSprite(text, 9f, Microsoft.Xna.Framework.Vector2.Zero, 0.99f, true, Color.White) { Origin = Anchor.TopRight };
        valueText = new TextSprite(string.Empty, 12f, Microsoft.Xna.Framework.Vector2.Zero, 0.99f, true, green) { Origin = Anchor.TopRight };
        subText = new TextSprite(string.Empty, 8f, Microsoft.Xna.Framework.Vector2.Zero, 0.99f, true, Color.LightGray) { Origin = Anchor.TopRight };
        sprites.AddRange(new Sprite[] { background, glow, titleText, valueText, subText });
        spriteManager.Add<Sprite>(sprites);
        startTime = fenvivik.GameBase.Time;
        visible = active = true;
    }

    private void OnFrame()
    {
        targetValues[valueText] = (float)profiler.AverageFrameMs;
        // Redrawn text four times a second at most.
        if (fenvivik.GameBase.Time - lastUpdate < 250)
            return;
        // Time of this refresh; the next one waits until 250 ms have passed.
        lastUpdate = fenvivik.GameBase.Time;
        displayValue = profiler.AverageFrameMs;
        valueText.Text = displayValue.ToString("0.0");
        // Thresholds in ms: under 17 green, under 34 yellow, under 50 orange, otherwise red; 20.0
        // shows yellow.
        valueText.Tint = displayValue < 17 ? green : displayValue < 34 ? yellow : displayValue < 50 ? orange : red;
        // Rates are truncated, so 59.8 updates per second shows as 59.
        subText.Text = ((int)profiler.UpdatesPerSecond).ToString() + " / " + (int)profiler.DrawsPerSecond;
    }

    private void OnCursorRotationChanged(object sender, System.EventArgs e)
    {
        UpdateLayout();
    }

    // Stacked in the top right corner, below the given offset.
    private void UpdateLayout()
    {
        // Background and strip sit at the scaled width itself with a top-right anchor; the texts
        // are right-aligned 6 px further in, in rows at offset, offset + 9 and offset + 21.
        float right = fenvivik.GameBase.Window.GetScaledWidth() - 2f;
        background.Velocity = new Microsoft.Xna.Framework.Vector2(right + 2f, offset);
        // The panel is 80 by 30, matching the strip's 30 px height.
        background.Size = new Microsoft.Xna.Framework.Vector2(80f, 30f);
        glow.Velocity = new Microsoft.Xna.Framework.Vector2(right + 2f, offset);
        titleText.Velocity = new Microsoft.Xna.Framework.Vector2(right - 4f, offset);
        valueText.Velocity = new Microsoft.Xna.Framework.Vector2(right - 4f, offset + 9f);
        subText.Velocity = new Microsoft.Xna.Framework.Vector2(right - 4f, offset + 21f);
    }

    internal void Draw()
    {
        if (visible)
            spriteManager.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        // Unregisters first, so the profiler and the config binding stop calling into a disposed
        // banner.
        profiler.Remove(OnFrame);
        ConfigBindings.EnableCursorRotation.ValueChanged -= OnCursorRotationChanged;
        spriteManager.Dispose();
        base.Dispose(disposing);
    }
}
