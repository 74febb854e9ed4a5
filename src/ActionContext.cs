/// <summary>
/// Bundles a lobby match, a chat channel, a player and an optional message, which defaults to an
/// empty string, into one object whose fields are set only by its constructor.
/// </summary>
internal sealed class ActionContext
{
    private LobbyMatchData match;

    private ChatChannel channel;

    private MatchPlayer player;

    private string message;

    public ActionContext(LobbyMatchData match, ChatChannel channel, MatchPlayer player, string message = "")
    {
        this.match = match;
        this.player = player;
        this.channel = channel;
        this.message = message;
    }
}
