namespace fenvivik.Online
{
    /// <summary>
    /// An invitation to a match, from a user.
    /// </summary>
    internal sealed class Invite
    {
        internal readonly LobbyMatchData From;
        internal readonly int MatchId;
        internal readonly System.DateTime Received = System.DateTime.Now;

        internal Invite(LobbyMatchData from, int matchId)
        {
            From = from;
            MatchId = matchId;
        }
    }
}
