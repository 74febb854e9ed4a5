/// <summary>
/// An OverlayBase that only hands its sprite manager to the base constructor.
/// </summary>
internal sealed class SpritePanel : OverlayBase
{
    internal SpritePanel(SpriteManager2 spriteManager) : base(spriteManager)
    {
    }
}
