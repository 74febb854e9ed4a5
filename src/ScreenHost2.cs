/// <summary>
/// A sprite group built from a game and a hit object manager, adding nothing of its own.
/// </summary>
internal sealed class ScreenHost2 : SpriteGroup
{
    internal ScreenHost2(fenvivik.Framework.Game game, HitObjectManager hitObjectManager) : base(game, hitObjectManager)
    {
    }
}
