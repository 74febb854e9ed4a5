/*
 * A replay view for a multiplayer mode. While it exists, user input is off and a freshly reset
 * score counts as passed, and a team winner banner is built at the start. Dispose restores the
 * cursor tint, input and override, resets the banner's sprites and clears its slot before the base
 * disposal.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class ReplayMode : DisposableComponent
{
    private int currentBreak;
    private List<BreakPeriod> breaks;
    private TeamWinnerBanner winnerBanner;
    private List<int> skipTimes;
    private int lastFrameTime;
    private Score currentScore;
    private readonly Score score = new Score();
    private int countdown = -3;

    internal ReplayMode(MultiplayerMode mode) : base(mode)
    {
        InputState.AllowInput = false;
        score.Reset();
        score.Passed = true;
        winnerBanner = new TeamWinnerBanner(0, null, Microsoft.Xna.Framework.Vector2.Zero, false, fenvivik_common.SlotTeams.Red);
    }

    public override void Dispose()
    {
        InputState.cursorSprite.Tint = Color.White;
        InputState.AllowInput = true;
        InputState.SetOverride(false);
        ClearSprites();
        winnerBanner.SetSlot(null);
        base.Dispose();
    }

    private void ClearSprites()
    {
        winnerBanner.Container.Reset(false);
    }
}
