/*
 * Holds a lobby match with a clone made at construction, a change flag, a static browser sprite
 * and a static list of instances shared by the class.
 */
using System.Collections.Generic;

internal sealed class SnapshotSprite : ComponentHost
{
    internal LobbyMatchData original;
    internal LobbyMatchData copy;
    private bool isChanged;
    private static WebBrowserSprite browser;

    public SnapshotSprite(LobbyMatchData match) : base(false)
    {
        original = match;
        copy = match.Clone() as LobbyMatchData;
    }

    internal static List<SnapshotSprite> allInstances = new List<SnapshotSprite>();
}
