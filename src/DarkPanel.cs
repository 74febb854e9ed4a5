/*
 * A text sprite styled as a panel: anchored top-left, with 4 px of padding on every side, a
 * near-black background at alpha 230 and a grey border, and fully transparent until something
 * raises its Opacity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class DarkPanel : TextSprite
{
    internal bool IsSelected;
    private bool isHovered;
    private double fadeStart;
    private bool isFading;
    internal int Width = 200;
    internal int Height = 200;
    private FadeState fadeState = FadeState.FadeIn;
    internal double Duration = 120d;

    internal DarkPanel(string text, float textSize, Vector2 position, Vector2 bounds, float depth, bool alwaysDraw, Color colour, bool shadow = true)
        : base(text, textSize, position, bounds, depth, alwaysDraw, colour, shadow)
    {
        Origin = Anchor.TopLeft;
        Opacity = 0f;
        padding = new Vector4(4f, 4f, 4f, 4f);
        Field = SpriteType.Standard;
        SetBackgroundColour(new Color(10, 10, 10, 230));
        SetBorderColour(new Color(80, 80, 80, 255));
    }

    private static readonly Vector2 margin = new Vector2(10f, 10f);
}
