/*
 * A player slot display built with no mods, whose score label starts empty.
 */
using fenvivik_common;

internal sealed class MultiplayerMatch2 : PlayerSlotDisplay
{
    internal MultiplayerMatch2(int slot, LobbyMatchData match, MatchScoringTypes scoringType, PlayModes playMode, SlotTeams team)
        : base(slot, match, scoringType, playMode, team, Mods.None)
    {
        ScoreLabel.SetText(string.Empty);
    }
}
