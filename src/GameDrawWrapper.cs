/*
 * Player screen that draws the current player's overlay on top of the base drawing, when a player
 * exists, and resets multiplayer mode before disposing.
 */
using fenvivik.Framework;

internal sealed class GameDrawWrapper : PlayerScreenBase
{
    internal GameDrawWrapper(Game game)
        : base(game)
    {
    }

    public override void Draw()
    {
        base.Draw();
        Player.Current?.DrawOverlay();
    }

    protected override void Dispose(bool disposing)
    {
        MultiplayerMode.Reset();
        base.Dispose(disposing);
    }
}
