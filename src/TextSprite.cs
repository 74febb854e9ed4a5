using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal partial class TextSprite : CallbackSprite
{
    internal bool isDefaultSized;
    internal DrawLayer Alignment;
    private EventHandler onTextChanged;
    internal Vector2 maxSize;
    public Vector4 padding;
    public Vector2 offset;
    private bool hasBorder;
    private bool hasBackground;
    private Color borderColour;
    private Color backgroundColour;
    private Color shadowColour;
    internal bool isCentered;
    internal FontFace font;
    private string text;
    private float textSize;
    public bool isLocked;
    private bool isDirty;
    private TextLayout layout;
    public int lineCount = 1;
    private int displayWidth = GameBase.Display.Width;
    internal bool isEnabled = true;

    internal TextSprite(string text, float size, Vector2 position, Vector2 maxSize, float depth, bool alwaysDraw, Color colour, bool shadow = true)
        : base(null, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, alwaysDraw, colour)
    {
        SetText(text);
        IsSelected = true;
        SetBorderColour(Color.White);
        // A shadow is only applied to coloured text; pure black never gets one, whatever the
        // shadow argument says.
        SetShadow((colour.R != 0 || colour.G != 0 || colour.B != 0) & shadow);
        SetTextSize(size);
        Alignment = DrawLayer.Left;
        this.maxSize = maxSize;
        isDefaultSized = true;

        // Small text is pixel-snapped: at ratio 1, a size of 15 or less.
        if (size * GameBase.Display.GetRatio() <= 15f)
            PixelSnap = true;

        Cacheable = false;
        isCentered = true;
    }

    protected TextSprite(string text, SpriteType type, Anchor anchor, Origin2 clock, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : base(null, type, anchor, clock, position)
    {
        // In this constructor, depth is stored in Alpha and opacity is derived from the colour's
        // alpha, so a colour alpha of 128 gives about 0.5.
        Alpha = depth;
        IsStatic = alwaysDraw;
        Tint = colour;
        Opacity = Tint.A / 255f;
    }

    public TextSprite(string text, float size, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(text, size, position, Vector2.Zero, depth, alwaysDraw, colour, true)
    {
    }

    public override string ToString()
    {
        return StringTable.Lookup(1402563699) + GetText() + StringTable.Lookup(1402501388) + Velocity.X + StringTable.Lookup(1402473702) + Velocity.Y + StringTable.Lookup(1402563686) + textSize + StringTable.Lookup(1402563611) + Math.Round(Opacity * 100f, 1) + StringTable.Lookup(1402523636);
    }
}
