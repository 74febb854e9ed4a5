/*
 * A player screen that draws the results overlay after the base draw. Disposal resets multiplayer
 * and disposes the base only outside RankingVs mode; in that mode neither happens.
 */
using System.Collections.Generic;
using fenvivik;
using fenvivik.Framework;

internal class ResultsScreen4 : PlayerScreenBase
{
    private List<Sprite> sprites;

    internal ResultsScreen4(Game game) : base(game)
    {
    }

    public override void Draw()
    {
        base.Draw();
        Player.ResultsOverlay.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        if (GameBase.Mode != FenvivikModes.RankingVs)
        {
            MultiplayerMode.Reset();
            base.Dispose(disposing);
        }
    }
}
