/*
 * Downloads one beatmap file into the songs folder and draws its progress row in the download
 * list. The constructor deletes any older copy of the file, builds the request URI and hooks the
 * request's events. If the old copy cannot be deleted, it shows a message and returns without a
 * request, and Start then marks the download Failed. Completion is queued on the game scheduler
 * and passes through FinishedHandlers to DownloadFinished(bool), which sets the status and starts
 * an import. Instances sort by their Retries value.
 */
using System;
using System.Collections.Generic;
using fenvivik_common.Helpers;
using IO = System.IO;

internal sealed partial class FileDownloader : IComparer<FileDownloader>, IComparable<FileDownloader>
{
    string _downloadPath;
    protected pFileWebRequest Request;
    private string _filename;
    protected Sprite PendingItem;
    protected Sprite ActiveItem;
    protected Sprite FinishedItem;
    protected TextSprite Cursor;
    protected TextSprite Anchor;
    internal List<Sprite> Items;
    internal DownloadStatus Parent;
    protected string FileName;
    protected int Retries;
    internal BeatmapEntry SourceInfo;

    private bool conf_buttonZoomedIn;

    /// <summary>
    /// Chains to the main constructor with Artist as the patch id, and MaxCombo as the version when
    /// nonVideo is set, Ranking otherwise. SourceInfo is assigned only after that constructor
    /// returns, so it is still null while the request is built.
    /// </summary>
    public FileDownloader(BeatmapEntry updateFile, bool nonVideo) : this(updateFile.BeatmapId, updateFile.GetFileName(), updateFile.Artist, nonVideo, nonVideo ? updateFile.MaxCombo : updateFile.Ranking)
    {
        SourceInfo = updateFile;
    }

    /// <summary>
    /// Chaining to the private constructor first means FinishedHandlers already holds
    /// DownloadFinished(bool) before any request exists.
    /// </summary>
    public FileDownloader(int fileID, string filename, string patchID = null, bool nonVideo = false, int version = 0)
        : this()
    {
        setFileName(filename);
        Retries = version;
        setPatchId(patchID);

        // Creating the folder first gives the delete check and the saved file a directory that
        // exists.
        IO.Directory.CreateDirectory(getDownloadPath());

        // Only the last path segment is kept, so "x/y.dat" is saved as "y.dat" directly in the
        // download folder.
        FileName = IO.Path.GetFileName(filename);

        string fileSaveName = System.IO.Path.Combine(getDownloadPath(), FileName);
        try
        {
            if (IO.File.Exists(fileSaveName))
                IO.File.Delete(fileSaveName);
        }
        catch (Exception ex)
        {
            NotificationHub.ShowMessage(StringTable.Lookup(1402545176) + ex.Message, Microsoft.Xna.Framework.Graphics.Color.DarkRed, 4000, null);
            // Request stays null here, so a later Start reports Failed instead of downloading.
            return; //some form of IO exception when attempting to delete older version of file (probably still downloading)
        }

        // The format arguments are, in order, the file id, the last beatmap hash and the proxy
        // host, and the base template depends on nonVideo.
        string uri = String.Format((!nonVideo ? LocalisedStrings.PathI : LocalisedStrings.PathIChild) + StringTable.Lookup(1402545205),
            fileID,
            ConfigBindings.LastBeatmapHash,
            ConfigBindings.ProxyHost
            );

        Request = new pFileWebRequest(fileSaveName, uri);

        Request.Started += OnDownloadStarted;
        Request.Finished += DownloadFinished;
        Request.DownloadProgress += DownloadUpdate;
    }

    /// <summary>
    /// Each handler starts as a no-op method of the shared SharedState instance, so calling it
    /// never meets a null delegate, and extra handlers are added with +=.
    /// </summary>
    internal SelectHandler Cache = SharedState.Instance.Handle;
    internal ValueChangedHandler Logger = SharedState.Instance.Handle;
    internal HoverHandler FinishedHandlers = SharedState.Instance.Handle;

    private FileDownloader()
    {
        // After this, invoking FinishedHandlers runs the no-op first and then
        // DownloadFinished(bool).
        FinishedHandlers += new HoverHandler(DownloadFinished);
    }

    /// <summary>
    /// Both comparisons order by Retries, from smaller to larger.
    /// </summary>
    public int Compare(FileDownloader item1, FileDownloader item2)
    {
        return item1.getCurrentVersion().CompareTo(item2.getCurrentVersion());
    }

    public int CompareTo(FileDownloader other)
    {
        return getCurrentVersion().CompareTo(other.getCurrentVersion());
    }

    /// <summary>
    /// Empty starting values of the handler lists.
    /// </summary>
    private sealed partial class SharedState
    {
        public static readonly SharedState Instance = new SharedState();

        internal void Handle()
        {
        }

        internal void Handle(double value)
        {
        }

        internal void Handle(bool value)
        {
        }
    }

    private string patchId;
    private float progress;

    private void setFileName(string filename) => _filename = filename;

    private void setPatchId(string id) => patchId = id;

    /// <summary>
    /// Downloads go to the Songs folder, where the importer finds them.
    /// </summary>
    private string getDownloadPath()
    {
        // The folder is resolved on the first call and cached. The current beatmap folder is used
        // when set, otherwise Songs next to the executable.
        if (_downloadPath == null)
            _downloadPath = BeatmapManager.currentFolder ?? IO.Path.Combine(fenvivik.FenvivikMain.GetExecutableDirectory(), @"Songs");
        return _downloadPath;
    }

    private int getCurrentVersion() => Retries;

    internal void Start()
    {
        if (Request == null)
        {
            Parent = DownloadStatus.Failed;
            return;
        }
        Parent = DownloadStatus.Downloading;
        Request.Perform();
    }

    private void OnDownloadStarted(pWebRequest request) => Parent = DownloadStatus.Downloading;

    private void DownloadUpdate(pWebRequest request, long current, long total)
    {
        // A total of zero or less gives 0, so there is no division by zero. For example, 512 of
        // 2048 bytes gives 0.25.
        progress = total > 0 ? (float)current / total : 0f;
        Logger(progress);
    }

    private void DownloadFinished(pWebRequest request, Exception e)
    {
        // A null exception counts as success. The result is queued on the game scheduler instead
        // of being handled inside the request callback.
        fenvivik.GameBase.Scheduler.Add(() => FinishedHandlers(e == null));
    }

    /// <summary>
    /// A finished download is imported; a failed one tells the user why.
    /// </summary>
    private void DownloadFinished(bool success)
    {
        Parent = success ? DownloadStatus.Completed : DownloadStatus.Failed;
        // Raises the flag that asks the lobby overlay to reorder its list.
        OnlineLobbyOverlay.reorderRequested = true;
        if (success)
        {
            Cache();
            fenvivik.GameModes.Select.BeatmapImportNew.ForceRun(false);
        }
        else
        {
            NotificationHub.Show(StringTable.Lookup(1402545176) + FileName);
            Parent = DownloadStatus.Completed;
        }
    }

    /// <summary>
    /// Places the row at the offset in the download list; true when its sprites were made now.
    /// </summary>
    internal bool UpdatePosition(Microsoft.Xna.Framework.Vector2 offset)
    {
        // Items being null marks the first call, so the sprites are built once and later calls
        // only move and resize them.
        bool created = Items == null;
        if (created)
        {
            ActiveItem = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.PlaySongSelection, global::Anchor.TopLeft, Origin2.TopLeft, offset, 0.7f, true, SkinResources.PrimaryAccentColor, null) { Scale = 1.6f, Size = new Microsoft.Xna.Framework.Vector2(0f, 18f), Opacity = 0.5f };
            Cursor = new TextSprite(string.IsNullOrEmpty(patchId) ? FileName : patchId, 10f, offset, 0.71f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            Items = new List<Sprite> { ActiveItem, Cursor };
        }
        ActiveItem.Velocity = offset;
        Cursor.Velocity = offset + new Microsoft.Xna.Framework.Vector2(2f, 2f);
        // The bar width grows with progress. It is 0 before any update, and 0.25 gives 118 × 0.25
        // = 29.5.
        ActiveItem.Size = new Microsoft.Xna.Framework.Vector2(118f * progress, 18f);
        return created;
    }
}
