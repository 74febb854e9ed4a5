/*
 * Shows one beatmap as a selectable list panel: a 400×52 background sprite with a title and a
 * detail line, all built lazily by GetSprites from shared white-pixel textures. Its colour starts
 * from a base colour chosen at construction (cyan, or slate when the beatmap has no stream),
 * darkened for beatmaps not yet downloaded. UpdatePosition places the sprites relative to Origin
 * and sets their colours from the selection and hover flags, so it must run again after those
 * flags or the tint change. Dispose drops the sprites, and GetSprites then rebuilds them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common;
using OpenTK;

internal partial class HitObjectDrawable
{
    public static Color DefaultTint;
    public static Color HoverTint;
    public static Color FadeTint;
    internal Beatmap SourceBeatmap;
    internal bool IsNewCombo;
    private float fadeAmount;
    private bool notDownloaded;
    private bool isHovering;
    private bool isPressed;
    internal HitObjectDrawable PreviousObject;
    internal HitObjectDrawable ParentObject;
    public bool IsComboStart;
    public bool IsSelectedObject;
    private int hoverStartTime;
    private int hoverEndTime;
    private Color baseColour;
    protected List<Drawable2> Components;

    internal Sprite Circle;
    internal TextSprite NumberText;
    internal TextSprite ShadowText;
    private TextSprite detailText;
    internal Sprite Overlay;
    private PlayModes? modeOverride;
    protected static pTexture HitCircleTexture;
    protected static pTexture OverlayTexture;
    internal Sprite Glow;
    private DownloadSprite downloadIcon;
    private DownloadSprite previewIcon;
    public int TotalCount;
    internal float Progress;
    internal static bool TexturesLoaded;
    protected ComboProvider Controller;
    internal Color TintColor;
    internal int StackIndex = -1;
    private double lastUpdateTime = -1;
    internal List<Sprite> sprites = new List<Sprite>();

    /// <summary>
    /// Base position of the panel; UpdatePosition adds its offset to this.
    /// </summary>
    internal Vector2d Origin = CreateOrigin();
    internal HitObjectDrawable(Beatmap beatmap = null, HitObjectDrawable parent = null, PlayModes? mode = null)
    {
        ParentObject = parent;
        if (mode.HasValue)
            modeOverride = mode;

        // Circle is still null at this point, so only baseColour is set.
        SetBackgroundColour(ComboColorCyan);

        SourceBeatmap = beatmap;
        if (beatmap != null)
        {
            if (!beatmap.hasStream)
                SetBackgroundColour(ComboColorSlate);

            // A beatmap that is not downloaded gets a tint darkened by half (see CalculateTint).
            notDownloaded = !beatmap.isDownloaded;
        }
        // Computed once here; only ApplyColour(Color) recomputes it.
        TintColor = CalculateTint();
    }

    internal static readonly int ComboColorCount = 10;
    internal static Color ComboColorGreen = new Color(163, 240, 44, 255);
    internal static Color ComboColorNavy = new Color(35, 50, 143, 255);
    internal static Color ComboColorBlue = new Color(35, 90, 193, 255);
    internal static Color ComboColorOrange = new Color(233, 104, 0, 240);
    internal static Color ComboColorPink = new Color(235, 73, 153, 240);
    internal static Color ComboColorCyan = new Color(0, 150, 236, 240);
    /// <summary>
    /// Static fields initialize in textual order, so this line must stay below ComboColorCyan or it
    /// would darken a default colour.
    /// </summary>
    internal static Color ComboColorCyanDim = ColorUtil.Darken(ComboColorCyan, 0.3f);
    internal static Color ComboColorWhiteFade = new Color(255, 255, 255, 220);

    internal static Color ComboColorSlate = new Color(Color.MediumSlateBlue.R, Color.MediumSlateBlue.G, Color.MediumSlateBlue.B, 240);

    /// <summary>
    /// Shared static transformation: scale 1 to 1.1 over 300 ms with ease-out.
    /// </summary>
    private static Transformation hoverScale = new Transformation(TransformType.Scale, 1f, 1.1f, 0, 300, EasingType.Out);

    internal const float PanelWidth = 400f;
    internal const float PanelHeight = 52f;

    private static Vector2d CreateOrigin() => Vector2d.Zero;

    /// <summary>
    /// Loads the textures all panels share, once.
    /// </summary>
    internal static void Initialize()
    {
        // The guard makes repeated calls, such as the one in every GetSprites build, cheap.
        if (TexturesLoaded)
            return;
        HitCircleTexture = fenvivik.GameBase.WhitePixel;
        OverlayTexture = fenvivik.GameBase.WhitePixel;
        TexturesLoaded = true;
    }

    protected void SetBackgroundColour(Color colour)
    {
        baseColour = colour;
        // Sets the raw colour only; UpdatePosition later replaces it with TintColor or the
        // selection or hover tint.
        if (Circle != null)
            Circle.Tint = colour;
    }

    /// <summary>
    /// Beatmaps that are not downloaded yet show darker.
    /// </summary>
    private Color CalculateTint() => notDownloaded ? ColorUtil.Darken(baseColour, 0.5f) : baseColour;

    /// <summary>
    /// Only stores the provider in Controller; the colours are left unchanged.
    /// </summary>
    internal void ApplyColour(ComboProvider provider) => Controller = provider;

    internal void ApplyColour(Color colour)
    {
        SetBackgroundColour(colour);
        TintColor = CalculateTint();
    }

    /// <summary>
    /// Builds the panel's sprites (background, title, detail line) on first use.
    /// </summary>
    internal List<Sprite> GetSprites()
    {
        // A non-null Circle marks the sprites as built; Dispose resets it.
        if (Circle != null)
            return sprites;
        Initialize();
        Circle = new Sprite(HitCircleTexture, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, true, TintColor, this);
        Circle.Size = new Microsoft.Xna.Framework.Vector2(PanelWidth, PanelHeight);
        Circle.IsClickable = true;
        NumberText = new TextSprite(SourceBeatmap != null ? SourceBeatmap.GetDisplayTitle() : string.Empty, 14f, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Vector2.Zero, 0.51f, true, Color.White, true);
        // Detail line reads artist, " // ", creator and the difficulty name in brackets, or is
        // empty without a beatmap.
        detailText = new TextSprite(SourceBeatmap != null ? SourceBeatmap.GetDisplayArtist() + " // " + SourceBeatmap.creator + " [" + SourceBeatmap.difficultyName + "]" : string.Empty, 10f, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Vector2.Zero, 0.51f, true, Color.White, true);
        sprites.Add(Circle);
        sprites.Add(NumberText);
        sprites.Add(detailText);
        // Places the new sprites at Origin with no offset.
        UpdatePosition(Vector2d.Zero);
        return sprites;
    }

    /// <summary>
    /// Places the sprites at Origin moved by offset; the selected panel sticks out to the left.
    /// </summary>
    internal void UpdatePosition(Vector2d offset)
    {
        if (Circle == null)
            return;
        // Example: Origin (0, 100), offset (20, 0) and selected puts the background at (-10, 100),
        // the title at (-2, 106) and the detail at (-2, 130).
        float x = (float)(Origin.X + offset.X) - (IsSelectedObject ? 30f : 0f);
        float y = (float)(Origin.Y + offset.Y);
        Circle.Velocity = new Microsoft.Xna.Framework.Vector2(x, y);
        NumberText.Velocity = new Microsoft.Xna.Framework.Vector2(x + 8f, y + 6f);
        detailText.Velocity = new Microsoft.Xna.Framework.Vector2(x + 8f, y + 30f);
        // Selection wins over hover, and hover wins over the stored tint.
        Circle.Tint = IsSelectedObject ? Color.White : (isHovering ? ColorUtil.Darken(Color.White, 0.2f) : TintColor);
        NumberText.SetTextColour(IsSelectedObject ? Color.Black : Color.White);
        detailText.SetTextColour(IsSelectedObject ? Color.Black : Color.White);
    }

    internal void SetVisible(bool visible)
    {
        foreach (Sprite s in sprites)
            s.Visible = visible;
    }

    internal void Dispose()
    {
        foreach (Sprite s in sprites)
            s.Dispose();
        sprites.Clear();
        // Clearing Circle lets the next GetSprites rebuild the sprites.
        Circle = null;
    }
}
