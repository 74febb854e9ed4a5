using Microsoft.Xna.Framework;

internal sealed class BottomPanel : OverlayBase
{
    internal BottomPanel(SpriteManager2 spriteManager)
        : base(spriteManager)
    {
        // Widescreen skins shift the x offset from 53 to 56.
        Vector2 position = new Vector2(SkinResources.IsWidescreen() ? 56 : 53, 211f);
        // Velocity, Offset and both sprites share one position vector.
        backgroundSprite.Velocity = overlaySprite.Velocity = backgroundSprite.Offset = position;
        backgroundSprite.OriginPosition = overlaySprite.OriginPosition = Vector2.Zero;

        if (SkinResources.IsWidescreen())
            backgroundSprite.FlipHorizontal = true;

        // Both sprites are scaled to 0.8.
        backgroundSprite.Scale = overlaySprite.Scale = 0.8f;
        backgroundSprite.Origin = Anchor.BottomCentre;
    }
}
