/*
 * A PanelBase that passes the game and hit object manager straight to the base, with a static
 * delegate slot.
 */
using System;

internal sealed class ScreenHost : PanelBase
{
    public ScreenHost(fenvivik.Framework.Game game, HitObjectManager manager)
        : base(game, manager)
    {
    }

    [Serializable]
    private sealed class ScreenCache
    {
        public static Action<Sprite> SpriteCallback;
        public static readonly ScreenCache Instance = new ScreenCache();
    }
}
