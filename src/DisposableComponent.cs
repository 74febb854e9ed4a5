internal abstract class DisposableComponent : System.IDisposable
{
    protected readonly MultiplayerMode ownerHost;

    internal DisposableComponent(MultiplayerMode host)
    {
        ownerHost = host;
    }

    internal static bool wasEnabled = true;

    /// <summary>
    /// Saves the player's current flag so it can be restored the next time a component uses it.
    /// </summary>
    public virtual void Dispose()
    {
        if (Player.MatchScoreBoard != null)
        {
            wasEnabled = Player.MatchScoreBoard.IsVisible;
        }
    }

    /// <summary>
    /// Per-frame hooks of the match screen; Prepare runs before the screen's update while team mode is on.
    /// </summary>
    internal virtual void Prepare()
    {
    }

    internal virtual void Update()
    {
    }
}
