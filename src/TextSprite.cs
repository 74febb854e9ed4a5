/*
 * A sprite whose texture is text rendered with System.Drawing. Setters record style changes and
 * mark the sprite dirty. GetTexture re-renders only when the sprite is dirty, or when there is
 * text but no texture, and disposes the old texture. Sizes are in field units at 1.6 texture
 * pixels per unit, for both the font size and measurement. Character boxes, line starts and part
 * sizes are measured on a 1x1 scratch surface with the same font, wrap width and wrap setting as
 * drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;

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
    private int displayWidth = GameBase.Window.Width;
    internal bool isEnabled = true;

    internal TextSprite(string text, float size, Vector2 position, Vector2 maxSize, float depth, bool alwaysDraw, Color colour, bool shadow = true)
        : base(null, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, alwaysDraw, colour)
    {
        SetText(text);
        IsSelected = true;
        SetBorderColour(Color.White);
        // A shadow is set only when one is asked for and the colour is not pure black.
        SetShadow((colour.R != 0 || colour.G != 0 || colour.B != 0) & shadow);
        SetTextSize(size);
        Alignment = DrawLayer.Left;
        this.maxSize = maxSize;
        isDefaultSized = true;

        // Small text is pixel-snapped: size 12 at ratio 1 gives 12, which is snapped, while size
        // 13 at ratio 1.25 gives 16.25, which is not.
        if (size * GameBase.Window.GetRatio() <= 15f)
            PixelSnap = true;

        Cacheable = false;
        isCentered = true;
    }

    protected TextSprite(string text, SpriteType type, Anchor anchor, Origin2 clock, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : base(null, type, anchor, clock, position)
    {
        // In this constructor, opacity is derived from the colour's alpha, so a colour alpha of 128
        // gives about 0.5.
        Depth = depth;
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
        // Opacity is shown as a percentage to one decimal place, so 0.3333 gives 33.3.
        return StringTable.Lookup(1402563699) + GetText() + StringTable.Lookup(1402501388) + Velocity.X + StringTable.Lookup(1402473702) + Velocity.Y + StringTable.Lookup(1402563686) + textSize + StringTable.Lookup(1402563611) + Math.Round(Opacity * 100f, 1) + StringTable.Lookup(1402523636);
    }

    internal string Text
    {
        get { return text; }
        set { SetText(value); }
    }

    internal void SetText(string value)
    {
        // The same text returns early, so there is no redraw and no change event.
        if (text == value)
            return;
        text = value;
        // Only the first text is kept here; later texts leave it alone unless it is set directly.
        if (ConstructionString == null)
            ConstructionString = value;
        isDirty = true;
        if (onTextChanged != null)
            onTextChanged(this, EventArgs.Empty);
    }

    internal string GetText()
    {
        return text;
    }

    internal void SetTextSize(float size) => Change(ref textSize, size);
    internal void SetBold(bool bold) => Change(ref font, bold ? FontFace.Bold : FontFace.Default);
    internal void SetFont(FontFace face) => Change(ref font, face);
    internal void SetShadow(bool shadow) => Change(ref hasBorder, shadow);
    internal void SetBorderColour(Color colour) => Change(ref borderColour, colour);

    internal void SetBackgroundColour(Color colour)
    {
        backgroundColour = colour;
        // Setting a colour also turns the background on, and SetBackgroundEnabled(false) turns it
        // off again.
        hasBackground = true;
        isDirty = true;
    }

    private bool wrapText = true;
    private bool highlighted;
    private TextStyle textStyle = TextStyle.Normal;
    private Color textColour = Color.White;
    internal object ConstructionString;

    internal void Align(DrawLayer alignment) => Change(ref Alignment, alignment);

    internal void Align(bool centre)
    {
        Align(centre ? DrawLayer.Centre : DrawLayer.Left);
    }

    internal void SetWrap(bool wrap) => Change(ref wrapText, wrap);
    internal void SetTextStyle(TextStyle style) => Change(ref textStyle, style);
    internal void SetTextColour(Color colour) => Change(ref textColour, colour);

    internal void SetHighlighted(bool highlighted)
    {
        if (this.highlighted == highlighted)
            return;
        this.highlighted = highlighted;
        isDirty = true;
    }

    /// <summary>
    /// Marks the text as changed (to be drawn again) or as up to date.
    /// </summary>
    internal void SetEdited(bool edited)
    {
        // Passing false after a change stops the next GetTexture from re-rendering.
        isDirty = edited;
    }

    internal void SetBackgroundEnabled(bool enabled) => Change(ref hasBackground, enabled);

    internal void UpdateLayout()
    {
        // Renders now rather than on the next GetTexture.
        isDirty = true;
        GetTexture();
    }

    internal bool TextBold
    {
        get { return font == FontFace.Bold; }
        set { SetBold(value); }
    }

    internal string GetDisplayName()
    {
        return GetText();
    }

    internal Vector2 GetDisplaySize()
    {
        return MeasureText() * Scale;
    }

    private int WrapWidth()
    {
        // The pixel width at which text wraps: a maxSize.X of 82 gives 131, and without wrapping
        // or a width it is 8192.
        return wrapText && maxSize.X > 0 ? (int)(maxSize.X * 1.6f) : 8192;
    }

    private void Change<T>(ref T field, T value)
    {
        // Marks the sprite dirty even when the value is unchanged, unlike SetText and
        // SetHighlighted.
        field = value;
        isDirty = true;
    }

    /// <summary>
    /// Runs measure with the text's font on a one-pixel surface.
    /// </summary>
    private T Measure<T>(Func<System.Drawing.Graphics, System.Drawing.Font, T> measure)
    {
        // The font, bitmap and graphics are disposed after measure returns, so measure must not
        // keep the graphics or the font.
        using (System.Drawing.Font drawFont = CreateFont())
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            return measure(g, drawFont);
    }

    private System.Drawing.Font CreateFont()
    {
        // Highlighting also draws bold. The pixel size is textSize times 1.6 and at least 1, so 12
        // gives 19.2.
        System.Drawing.FontStyle style = font == FontFace.Bold || highlighted ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular;
        return new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, Math.Max(1f, textSize * 1.6f), style, System.Drawing.GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Box of each character of the text as drawn, in field units; characters without a glyph box
    /// (spaces, line breaks) are empty.
    /// </summary>
    internal System.Drawing.RectangleF[] GetCharacterBoxes()
    {
        string value = text ?? string.Empty;
        System.Drawing.RectangleF[] rects = new System.Drawing.RectangleF[value.Length];
        return Measure((g, drawFont) =>
        {
            System.Drawing.RectangleF box = new System.Drawing.RectangleF(0, 0, WrapWidth(), 8192);
            // GDI+ accepts at most 32 measurable ranges per StringFormat, so characters are
            // measured 32 at a time; 70 characters take chunks of 32, 32 and 6.
            for (int start = 0; start < value.Length; start += 32)
            {
                int count = Math.Min(32, value.Length - start);
                System.Drawing.CharacterRange[] ranges = new System.Drawing.CharacterRange[count];
                for (int i = 0; i < count; i++)
                    ranges[i] = new System.Drawing.CharacterRange(start + i, 1);
                System.Drawing.StringFormat format = new System.Drawing.StringFormat(wrapText ? 0 : System.Drawing.StringFormatFlags.NoWrap);
                format.SetMeasurableCharacterRanges(ranges);
                System.Drawing.Region[] regions = g.MeasureCharacterRanges(value, drawFont, box, format);
                for (int i = 0; i < count; i++)
                {
                    System.Drawing.RectangleF r = regions[i].GetBounds(g);
                    // Pixel boxes are divided by 1.6 to get field units.
                    rects[start + i] = new System.Drawing.RectangleF(r.X / 1.6f, r.Y / 1.6f, r.Width / 1.6f, r.Height / 1.6f);
                    regions[i].Dispose();
                }
            }
            return rects;
        });
    }

    /// <summary>
    /// Index of the first character of each drawn line, from the character boxes of GetCharacterBoxes.
    /// </summary>
    internal System.Collections.Generic.List<int> GetLineStarts(System.Drawing.RectangleF[] rects)
    {
        // The first line always starts at index 0, even for empty text.
        System.Collections.Generic.List<int> starts = new System.Collections.Generic.List<int> { 0 };
        float lineTop = rects.Length > 0 ? rects[0].Y : 0f;
        for (int i = 1; i < rects.Length; i++)
        {
            // A box starts a new line only when its top is more than half a unit below the current
            // line's top, and empty boxes are skipped.
            if (rects[i].IsEmpty || rects[i].Y <= lineTop + 0.5f)
                continue;
            starts.Add(i);
            lineTop = rects[i].Y;
        }
        return starts;
    }

    /// <summary>
    /// Size in field units of the part of the text from start, length characters long.
    /// </summary>
    internal Vector2 MeasurePart(int start, int length)
    {
        // start and length must lie within the text, or Substring throws.
        string part = (text ?? string.Empty).Substring(start, length);
        if (part.Length == 0)
            return Vector2.Zero;
        return Measure((g, drawFont) =>
        {
            // GenericTypographic leaves out the padding that MeasureString adds by default.
            System.Drawing.SizeF size = g.MeasureString(part, drawFont, WrapWidth(), System.Drawing.StringFormat.GenericTypographic);
            return new Vector2(size.Width, size.Height) / 1.6f;
        });
    }

    /// <summary>
    /// Size of the rendered text in field units (texture pixels / 1.6).
    /// </summary>
    internal Vector2 MeasureText(bool refresh = false)
    {
        // Getting the texture may render it first, so measuring dirty text costs a render; a
        // 160x32 texture gives 100x20.
        pTexture texture = GetTexture();
        return texture == null ? Vector2.Zero : new Vector2(texture.Width, texture.Height) / 1.6f;
    }

    internal override pTexture GetTexture()
    {
        if (isDirty || (Texture == null && !string.IsNullOrEmpty(text)))
        {
            isDirty = false;
            pTexture old = Texture;
            // Empty text yields no texture, so MeasureText then returns zero.
            Texture = string.IsNullOrEmpty(text) ? null : RenderText();
            // The old texture is disposed only after the new one has been assigned.
            if (old != null)
                old.Dispose();
            UpdateOriginPosition();
        }
        return Texture;
    }

    /// <summary>
    /// Draws the text in white with System.Drawing (the sprite's tint colours it), with an
    /// optional shadow and background, wrapped at maxSize.X when set.
    /// </summary>
    private pTexture RenderText()
    {
        return Measure((mg, drawFont) =>
        {
            int wrap = WrapWidth();
            System.Drawing.SizeF measured = mg.MeasureString(text, drawFont, wrap);
            // Two pixels of room are added after rounding up, with 1 as the minimum, so a measured
            // width of 97.3 becomes 100.
            int width = Math.Max(1, (int)Math.Ceiling(measured.Width) + 2), height = Math.Max(1, (int)Math.Ceiling(measured.Height) + 2);
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.TextRenderingHint = textStyle == TextStyle.Small ? System.Drawing.Text.TextRenderingHint.AntiAliasGridFit : System.Drawing.Text.TextRenderingHint.AntiAlias;
                // Without a background, the bitmap starts transparent.
                g.Clear(hasBackground ? System.Drawing.Color.FromArgb(backgroundColour.A, backgroundColour.R, backgroundColour.G, backgroundColour.B) : System.Drawing.Color.Transparent);
                // Centre and Right alignments map to Center and Far, and every other alignment
                // draws from the near edge.
                System.Drawing.StringFormat format = new System.Drawing.StringFormat(wrapText ? 0 : System.Drawing.StringFormatFlags.NoWrap) { Alignment = Alignment == DrawLayer.Centre ? System.Drawing.StringAlignment.Center : Alignment == DrawLayer.Right ? System.Drawing.StringAlignment.Far : System.Drawing.StringAlignment.Near };
                System.Drawing.RectangleF box = new System.Drawing.RectangleF(0, 0, width, height);
                // The shadow is the text in half-transparent black, drawn first and one pixel
                // right and down so that the text covers it.
                if (hasBorder)
                    g.DrawString(text, drawFont, new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 0, 0, 0)), new System.Drawing.RectangleF(1, 1, width, height), format);
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(textColour.A, textColour.R, textColour.G, textColour.B)))
                    g.DrawString(text, drawFont, brush, box, format);
                return TextureLoader.FromBitmap(bitmap);
            }
        });
    }
}
