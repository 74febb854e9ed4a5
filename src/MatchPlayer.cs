/// <summary>
/// A user in a match slot: who, in which slot, on which team.
/// </summary>
internal sealed class MatchPlayer
{
    internal LobbyMatchData User;
    internal int Slot;
    internal fenvivik_common.SlotTeams Team;

    internal MatchPlayer(LobbyMatchData user, int slot, fenvivik_common.SlotTeams team)
    {
        User = user;
        Slot = slot;
        Team = team;
    }
}
