using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed class DownloadSprite : CallbackSprite
{
    internal int Index;
    private string url;
    private string localPath;
    private int retryCount;
    private int lastAttempt;
    internal float progress;
    public bool IsDownloaded;
    private pFileWebRequest request;
    private VoidDelegate onLoaded;

    private static List<pFileWebRequest> activeRequests = new List<pFileWebRequest>();

    internal DownloadSprite(string url, string localPath, int index, Vector2 position, float depth)
        : base(null, position, depth, true, Color.White)
    {
        // With no local path given, the path is derived from an MD5 of the URL, so the same URL
        // always maps to the same cache file.
        if (string.IsNullOrEmpty(localPath) && !string.IsNullOrEmpty(url))
            localPath = Path.Combine(LobbyMatchData.GetCacheDirectory(), StringTable.Lookup(1402563714) + CryptoHelper.GetMd5String(url));

        this.localPath = localPath;
        this.url = url;
        Index = index;
        IsSelected = true;

        // A null URL marks the sprite missing up front.
        if (url == null)
            Tooltip = LoadState.Missing;
    }

    public override void Dispose()
    {
        // An in-flight request is aborted and removed under the list lock, because the list is
        // shared static state.
        if (request != null)
        {
            request.Abort();

            lock (activeRequests)
                activeRequests.Remove(request);

            Tooltip = LoadState.None;
        }
    }
}
