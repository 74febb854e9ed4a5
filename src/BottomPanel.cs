/*
 * Places the base overlay's title and subtitle at (56, 211) on widescreen or (53, 211) otherwise,
 * at 0.8 scale with a zero origin position, and flips the title horizontally on widescreen.
 */
using Microsoft.Xna.Framework;

internal sealed class BottomPanel : OverlayBase
{
    internal BottomPanel(SpriteManager2 spriteManager)
        : base(spriteManager)
    {
        Vector2 position = new Vector2(SkinResources.IsWidescreen() ? 56 : 53, 211f);
        titleLabel.Velocity = subtitleLabel.Velocity = titleLabel.Offset = position;
        titleLabel.OriginPosition = subtitleLabel.OriginPosition = Vector2.Zero;

        if (SkinResources.IsWidescreen())
            titleLabel.FlipHorizontal = true;

        titleLabel.Scale = subtitleLabel.Scale = 0.8f;
        titleLabel.Origin = Anchor.BottomCentre;
    }
}
