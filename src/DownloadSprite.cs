/*
 * A sprite that shows an image from a URL and caches it as a local file. Update runs at most one
 * download at a time and tracks its progress. Once the file exists, Update loads it as the texture
 * and calls the loaded callback. Pending requests are also kept in a list shared by all instances,
 * which is touched only under its lock.
 */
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
        // The cache name ends in the MD5 of the URL, so the same URL always maps to the same file.
        if (string.IsNullOrEmpty(localPath) && !string.IsNullOrEmpty(url))
            localPath = Path.Combine(LobbyMatchData.GetCacheDirectory(), StringTable.Lookup(1402563714) + CryptoHelper.GetMd5String(url));

        this.localPath = localPath;
        this.url = url;
        Index = index;
        IsSelected = true;

        if (url == null)
            Tooltip = LoadState.Missing;
    }

    public override void Dispose()
    {
        if (request != null)
        {
            request.Abort();

            lock (activeRequests)
                activeRequests.Remove(request);

            Tooltip = LoadState.None;
        }
    }

    internal void SetLoadedCallback(VoidDelegate callback)
    {
        onLoaded = callback;
    }

    /// <summary>
    /// Shows the cached file once it is there, downloading it first; a failed download is tried
    /// again five seconds later, three times at most.
    /// </summary>
    internal override void Update()
    {
        base.Update();
        // A pending request makes Update wait, and the request's Finished handler clears it so the
        // next Update looks for the file again.
        if (IsDownloaded || Tooltip == LoadState.Missing || string.IsNullOrEmpty(localPath) || request != null)
            return;
        if (File.Exists(localPath))
        {
            load();
            return;
        }
        // After a failed try, nothing happens until 5000 ms have passed since lastAttempt.
        if (url == null || retryCount > 0 && fenvivik.GameBase.Time - lastAttempt < 5000)
            return;
        // retryCount is 0, 1 and 2 on the three tries; the fourth check, at 3, gives up and marks
        // the sprite missing.
        if (retryCount++ >= 3)
        {
            Tooltip = LoadState.Missing;
            return;
        }
        lastAttempt = fenvivik.GameBase.Time;
        pFileWebRequest r = request = new pFileWebRequest(localPath, url);
        // For example, 512 of 2048 bytes gives 0.25, and an unknown total gives 0.
        r.DownloadProgress += delegate(pWebRequest q, long current, long total) { progress = total > 0 ? (float)current / total : 0f; };
        r.Finished += delegate(pWebRequest q, System.Exception e)
        {
            lock (activeRequests)
                activeRequests.Remove(r);
            request = null;
        };
        lock (activeRequests)
            activeRequests.Add(r);
        r.Perform();
    }

    private void load()
    {
        try
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(localPath))
                SetTexture(TextureLoader.FromBitmap(bitmap));
        }
        catch (System.ArgumentException)
        {
            // Bitmap throws ArgumentException for a file it cannot read as an image, and the
            // sprite is then marked missing rather than retried.
            Tooltip = LoadState.Missing;
            return;
        }
        IsDownloaded = true;
        progress = 1f;
        if (onLoaded != null)
            onLoaded();
    }
}
