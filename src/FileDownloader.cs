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
    internal be Parent;
    protected string FileName;
    protected int Retries;
    internal BeatmapEntry SourceInfo;

    private bool conf_buttonZoomedIn;

    /// <summary>
    /// Values are passed through to the general constructor: the beatmap artist becomes the patch
    /// id, and the version is MaxCombo for non-video downloads or Ranking otherwise.
    /// </summary>
    public FileDownloader(BeatmapEntry updateFile, bool nonVideo) : this(updateFile.BeatmapId, updateFile.GetFileName(), updateFile.Artist, nonVideo, nonVideo ? updateFile.MaxCombo : updateFile.Ranking)
    {
        SourceInfo = updateFile;
    }

    public FileDownloader(int fileID, string filename, string patchID = null, bool nonVideo = false, int version = 0)
        : this()
    {
        // File name and patch id are set before the directory is created, since the download path
        // may depend on them.
        setFileName(filename);
        Retries = version;
        setPatchId(patchID);

        IO.Directory.CreateDirectory(getDownloadPath());

        FileName = IO.Path.GetFileName(filename);

        string fileSaveName = System.IO.Path.Combine(getDownloadPath(), FileName);
        // An existing copy is removed first so the request writes a fresh file. If deletion fails,
        // the constructor returns early and Request stays null, so callers must check it before
        // use.
        try
        {
            if (IO.File.Exists(fileSaveName))
                IO.File.Delete(fileSaveName);
        }
        catch (Exception ex)
        {
            NotificationHub.ShowMessage(StringTable.Lookup(1402545176) + ex.Message, Microsoft.Xna.Framework.Graphics.Color.DarkRed, 4000, null);
            return; //some form of IO exception when attempting to delete older version of file (probably still downloading)
        }

        // Only the path prefix differs between video and non-video downloads; the remaining format
        // arguments are the same.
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

    internal SelectHandler Cache = SharedState.Instance.Handle;
    internal ValueChangedHandler Logger = SharedState.Instance.Handle;
    internal HoverHandler FinishedHandlers = SharedState.Instance.Handle;

    /// <summary>
    /// Every public constructor chains here, so DownloadFinished is always added to
    /// FinishedHandlers once per instance.
    /// </summary>
    private FileDownloader()
    {
        FinishedHandlers += new HoverHandler(DownloadFinished);
    }

    /// <summary>
    /// Ordering relies only on getCurrentVersion, so downloads with equal versions compare as
    /// equal.
    /// </summary>
    public int Compare(FileDownloader item1, FileDownloader item2)
    {
        return item1.getCurrentVersion().CompareTo(item2.getCurrentVersion());
    }

    public int CompareTo(FileDownloader other)
    {
        return getCurrentVersion().CompareTo(other.getCurrentVersion());
    }

    private sealed partial class SharedState
    {
        public static readonly SharedState Instance = new SharedState();
    }
}
