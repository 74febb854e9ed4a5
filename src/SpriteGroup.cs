/// <summary>
/// A colour fade component holding a sprite array and its count.
/// </summary>
internal class SpriteGroup : ColourFadeComponent
{
    protected Sprite[] children;
    protected int count;

    internal SpriteGroup(fenvivik.Framework.Game game, HitObjectManager hitObjectManager) : base(game, hitObjectManager)
    {
    }
}
