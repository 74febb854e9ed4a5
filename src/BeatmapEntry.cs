using System;
using System.Collections.Generic;
using fenvivik;
using fenvivik_common;

internal sealed partial class BeatmapEntry
{
    internal readonly string Title;
    internal readonly string Creator;
    private readonly DateTime ReleaseDate;
    private readonly float UserRating;
    internal readonly int BeatmapId;
    private readonly SubmissionStatus SubmissionStatus;
    internal readonly int Plays;
    internal readonly int SourceId;
    internal readonly string Artist;
    private Sprite Thumbnail;
    private bool IsDownloading;
    internal bool HasLocalCopy;
    internal string Filename;
    internal bool HasStoryboard;
    private TextSprite TitleText;
    private TextSprite ArtistText;
    private TextSprite CreatorText;
    private Sprite Background;
    private Sprite Highlight;
    private FileDownloader Downloader;
    private Sprite StatusIcon;
    private DownloadSprite DownloadIcon;
    internal List<Sprite> Sprites;
    private Sprite Overlay;
    internal int MaxCombo;
    internal int Ranking;
    private bool FromFriend;
    internal int Position;
    internal string[] Tags;
    private EventHandler DownloadFinished;

    /// <summary>
    /// Parses one '|'-separated server line; fields are read by position, so the order here must
    /// match the sender's order.
    /// </summary>
    internal BeatmapEntry(string data, LinkId source, string args)
    {
        string[] dataSplit = data.Split('|');

        int splitIndex = 0;

        Filename          = dataSplit[splitIndex++];
        Title             = dataSplit[splitIndex++];
        Artist            = dataSplit[splitIndex++];
        Creator           = dataSplit[splitIndex++];
        string submission = dataSplit[splitIndex++];
        // Any status text not matched below falls back to Pending rather than failing.
        if (submission == StringTable.Lookup(1402498734))
            SubmissionStatus = SubmissionStatus.Ranked;
        else if (submission == StringTable.Lookup(1402473655))
            SubmissionStatus = SubmissionStatus.Approved;
        else if (submission == StringTable.Lookup(1402481822))
            SubmissionStatus = SubmissionStatus.Qualified;
        else if (submission == StringTable.Lookup(1402507528))
            SubmissionStatus = SubmissionStatus.Loved;
        else
            SubmissionStatus = SubmissionStatus.Pending;

        // A bad rating leaves UserRating at zero, since TryParse writes zero on failure.
        float.TryParse(dataSplit[splitIndex++], System.Globalization.NumberStyles.Any, GameBase.NumberFormat, out UserRating);
        // An unparsable date falls back to the current local time instead of rejecting the entry.
        try
        {
            ReleaseDate = Convert.ToDateTime(dataSplit[splitIndex++]);
        }
        catch
        {
            ReleaseDate = DateTime.Now;
        }
        // These int.Parse calls throw on a missing or malformed field, so a short line aborts
        // construction.
        BeatmapId     = int.Parse(dataSplit[splitIndex++]);
        Plays         = int.Parse(dataSplit[splitIndex++]);
        HasStoryboard = dataSplit[splitIndex++] == StringTable.Lookup(1402498734);
        FromFriend    = dataSplit[splitIndex++] == StringTable.Lookup(1402498734);
        Ranking       = int.Parse(dataSplit[splitIndex++]);
        // The combo field is read only for entries with a storyboard flag set, and only when
        // non-empty.
        if (HasStoryboard && dataSplit[splitIndex].Length > 0)
            MaxCombo = int.Parse(dataSplit[splitIndex++]);
        // Tags always sit at field 13, whatever was consumed before; a line with 13 or fewer
        // fields leaves Tags null.
        splitIndex = 13;
        if (splitIndex < dataSplit.Length)
            Tags = dataSplit[splitIndex++].Split(',');

        // For multiplayer links args must hold an integer, or int.Parse throws.
        if (source == LinkId.Multi)
            SourceId = int.Parse(args);


        HasLocalCopy = BeatmapManager.FromBeatmapId(BeatmapId) != null;

        // Reattaches to a download already in progress so a rebuilt entry keeps showing its
        // progress.
        FileDownloader match = OnlineLobbyOverlay.ActiveDownloads.Find(CheckDownloader);
        if (match != null)
        {
            IsDownloading = true;
            Downloader    = match;
            Downloader.Cache            += OnDownloadProgress;
            Downloader.FinishedHandlers += OnDownloadProgress;
            Downloader.Logger           += CheckDownloader;
        }
    }

    internal BeatmapEntry(string data) : this(data, LinkId.None, string.Empty)
    {
    }
}
