using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;

/// <summary>
/// Number text drawn with the digit images of a skin font.
/// </summary>
internal class DigitSprite : Sprite
{
    internal string Text;
    internal string FontName;
    internal float Overlap;
    internal SkinSource Source;
    /// <summary>
    /// Every character takes the width of the zero image, so changing numbers do not shift.
    /// </summary>
    internal bool FixedWidth;

    internal DigitSprite(string text, string fontName, float overlap, SpriteType field, Anchor origin, Origin2 clock, Vector2 position, float depth, bool alwaysDraw, Color colour, bool precache = true, SkinSource source = SkinSource.All)
        : base(null, field, origin, clock, position, depth, alwaysDraw, colour, null)
    {
        Text = text;
        FontName = fontName;
        Overlap = overlap;
        Source = source;
        UpdateOriginPosition();
    }

    internal void SetText(string text)
    {
        if (Text == text)
            return;
        Text = text;
        UpdateOriginPosition();
    }

    /// <summary>
    /// The image of one character: the font name, a dash and the character (a blank placeholder
    /// where the skin has no such image).
    /// </summary>
    private pTexture GetCharTexture(char c)
    {
        return TextureLoader.Load(FontName + "-" + c, Source);
    }

    private float Advance(pTexture texture)
    {
        return FixedWidth ? GetCharTexture('0').Width : texture.Width;
    }

    /// <summary>
    /// Size of the whole number in texture pixels, the images placed Overlap pixels into each other.
    /// </summary>
    internal Vector2 MeasureText()
    {
        if (string.IsNullOrEmpty(Text))
            return Vector2.Zero;
        float width = 0f, height = 0f;
        foreach (char c in Text)
        {
            pTexture texture = GetCharTexture(c);
            width += Advance(texture) - Overlap;
            height = System.Math.Max(height, texture.Height);
        }
        return new Vector2(width + Overlap, height);
    }

    protected override Vector2 GetSourceSize()
    {
        return MeasureText();
    }

    internal override void Draw(SpriteManager2 manager)
    {
        if (string.IsNullOrEmpty(Text) || !Visible)
            return;
        float alpha = Opacity * manager.Opacity * manager.Scale * (1f - manager.Alpha);
        if (alpha <= 0f)
            return;
        Vector2 scale = GetDrawScale();
        Vector2 position = FieldToScreen(Velocity + DrawOffset) + manager.ToScreenOffset();
        Vector2 size = MeasureText();
        DrawRectangle = new Rectangle((int)(position.X - OriginPosition.X * scale.X), (int)(position.Y - OriginPosition.Y * scale.Y), (int)(size.X * scale.X), (int)(size.Y * scale.Y));
        Color colour = new Color(Tint.R, Tint.G, Tint.B, (byte)(System.Math.Min(1f, alpha * Tint.A / 255f) * 255));
        float x = 0f;
        foreach (char c in Text)
        {
            pTexture texture = GetCharTexture(c);
            float advance = Advance(texture);
            // A narrower image is centred in its fixed-width cell.
            Vector2 origin = OriginPosition - new Vector2(x + (advance - texture.Width) / 2f, 0f);
            if (texture.TextureGl != null)
                manager.DrawTexture(texture.TextureGl, position, origin, colour, scale, Rotation, null, Additive);
            x += advance - Overlap;
        }
    }
}
