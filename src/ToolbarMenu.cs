/*
 * A three-button menu for one score. The first two buttons open the score's results or play its
 * replay, and Cancel has no handler of its own.
 */
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class ToolbarMenu : FadeOverlay
{
    private Score score;

    internal ToolbarMenu(Score score) : base(LocalisationManager.GetString(FenvivikString.ScoreMenu_Title), false)
    {
        this.score = score;
        AddButton(LocalisationManager.GetString(FenvivikString.ScoreMenu_Primary), Color.YellowGreen, OnPrimaryOption, true, false, true);
        AddButton(LocalisationManager.GetString(FenvivikString.ScoreMenu_Secondary), Color.LightBlue, OnSecondaryOption, true, false, true);
        AddButton(LocalisationManager.GetString(FenvivikString.General_Cancel), Color.Gray, null, true, false, true);
    }

    // Primary shows the score's results screen; secondary plays its replay.
    private void OnPrimaryOption(object sender, System.EventArgs e)
    {
        // The score is made current first, and the mode switch comes last.
        Player.CurrentScore = score;
        fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Rank);
    }

    private void OnSecondaryOption(object sender, System.EventArgs e)
    {
        // The replay score and the replaying flag are both set before switching to play mode.
        InputState.ReplayScore = score;
        InputState.SetReplaying(true);
        fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Play);
    }
}
