/*
 * Turns one pipe-separated listing record into a clickable row for a downloadable beatmap set, and
 * follows that set's download. The constructor reads fixed field positions, checks BeatmapManager
 * for a local copy and, if OnlineLobbyOverlay.downloads already holds a FileDownloader for the
 * same BeatmapId, attaches to it; a click on the row queues a new one. Layout builds the row's
 * sprites on its first call and only moves them on later calls. Three downloader hooks drive the
 * row: Cache resets the progress bar, Logger sets its width and FinishedHandlers ends the
 * download, after which the handlers are removed and DownloadFinished is raised.
 */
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

    internal BeatmapEntry(string data, LinkId source, string args)
    {
        string[] dataSplit = data.Split('|');

        int splitIndex = 0;

        // Fields by position: 0 file name, 1 title, 2 artist, 3 creator, 4 status, 5 rating, 6
        // release date, 7 set id, 8 plays, 9 storyboard flag, 10 friend flag, 11 ranking, 12 max
        // combo, 13 comma-separated tags.
        Filename          = dataSplit[splitIndex++];
        Title             = dataSplit[splitIndex++];
        Artist            = dataSplit[splitIndex++];
        Creator           = dataSplit[splitIndex++];
        string submission = dataSplit[splitIndex++];
        // Status text that matches none of the four looked-up strings becomes Pending.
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

        // A rating that fails to parse leaves UserRating at 0 instead of throwing.
        float.TryParse(dataSplit[splitIndex++], System.Globalization.NumberStyles.Any, GameBase.NumberFormat, out UserRating);
        try
        {
            // An unreadable date falls back to the current local time rather than failing the row.
            ReleaseDate = Convert.ToDateTime(dataSplit[splitIndex++]);
        }
        catch
        {
            ReleaseDate = DateTime.Now;
        }
        // These integer fields use int.Parse, so a malformed number here throws out of the
        // constructor.
        BeatmapId     = int.Parse(dataSplit[splitIndex++]);
        Plays         = int.Parse(dataSplit[splitIndex++]);
        // Both flags compare against the same string-table entry that marks a Ranked status.
        HasStoryboard = dataSplit[splitIndex++] == StringTable.Lookup(1402498734);
        FromFriend    = dataSplit[splitIndex++] == StringTable.Lookup(1402498734);
        Ranking       = int.Parse(dataSplit[splitIndex++]);
        // Field 12 is read only when the storyboard flag is set and the field is non-empty;
        // otherwise MaxCombo stays 0.
        if (HasStoryboard && dataSplit[splitIndex].Length > 0)
            MaxCombo = int.Parse(dataSplit[splitIndex++]);
        // Reset to 13 whether or not field 12 was consumed, so tags come from field 13 when the
        // record has one; with 13 fields or fewer, Tags stays null.
        splitIndex = 13;
        if (splitIndex < dataSplit.Length)
            Tags = dataSplit[splitIndex++].Split(',');

        // Only multiplayer sources carry an id in args; for other sources SourceId stays 0.
        if (source == LinkId.Multi)
            SourceId = int.Parse(args);


        HasLocalCopy = BeatmapManager.FromBeatmapId(BeatmapId) != null;

        // Looks for a download already queued for this set, so a row rebuilt while that download
        // runs picks up its progress and completion.
        FileDownloader match = OnlineLobbyOverlay.downloads.Find(CheckDownloader);
        if (match != null)
        {
            IsDownloading = true;
            Downloader    = match;
            Downloader.Cache            += OnDownloadProgress;
            Downloader.FinishedHandlers += OnDownloadProgress;
            Downloader.Logger           += CheckDownloader;
        }
    }

    /// <summary>
    /// For listings with no link source; SourceId stays 0.
    /// </summary>
    internal BeatmapEntry(string data) : this(data, LinkId.None, string.Empty)
    {
    }

    /// <summary>
    /// Position given to the last Layout call; later calls move every sprite by the difference from
    /// it.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 layoutPosition;

    /// <summary>
    /// The set's file name as saved: the listed name with characters a path can't hold removed.
    /// </summary>
    internal string GetFileName()
    {
        return fenvivik_common.Helpers.GeneralHelper.WindowsFilenameStrip(Filename);
    }

    /// <summary>
    /// Places the row at position; true the first time, when its sprites are made and still need
    /// adding to a manager.
    /// </summary>
    internal bool Layout(Microsoft.Xna.Framework.Vector2 position)
    {
        if (Sprites != null)
        {
            // E.g. laid out at (0,100) and then at (0,130): each sprite's Velocity gains (0,30).
            foreach (Sprite s in Sprites)
                s.Velocity += position - layoutPosition;
            layoutPosition = position;
            return false;
        }
        layoutPosition = position;
        Sprites = new List<Sprite>();
        // Depths stack the row: background 0.5, progress bar 0.51, status strip 0.52, text 0.53,
        // thumbnail 0.535, and the dimming overlay at 0.54 above them all.
        Background = rowSprite(position, new Microsoft.Xna.Framework.Vector2(600f, 28f), 0.5f, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 160));
        Background.IsClickable = true;
        Background.AddClickHandler(new EventHandler(onClick));
        Background.AddHoverHandler(new EventHandler((o, e) => Background.Tint = new Microsoft.Xna.Framework.Graphics.Color(40, 40, 40, 200)));
        Background.AddHoverLostHandler(new EventHandler((o, e) => Background.Tint = new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 160)));
        // The progress bar starts at zero width; CheckDownloader(double) widens it up to the full
        // 600.
        Highlight = rowSprite(position, new Microsoft.Xna.Framework.Vector2(0f, 28f), 0.51f, new Microsoft.Xna.Framework.Graphics.Color(60, 160, 60, 160));
        StatusIcon = rowSprite(position, new Microsoft.Xna.Framework.Vector2(4f, 28f), 0.52f, statusColour());
        TitleText = new TextSprite(Title, 12f, position + new Microsoft.Xna.Framework.Vector2(120f, 0f), 0.53f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        ArtistText = new TextSprite(Artist, 10f, position + new Microsoft.Xna.Framework.Vector2(120f, 14f), 0.53f, true, Microsoft.Xna.Framework.Graphics.Color.LightGray);
        CreatorText = new TextSprite(Creator, 10f, position + new Microsoft.Xna.Framework.Vector2(400f, 14f), 0.53f, true, Microsoft.Xna.Framework.Graphics.Color.LightGray);
        Overlay = rowSprite(position, new Microsoft.Xna.Framework.Vector2(600f, 28f), 0.54f, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 120));
        // The set's image from the server, at the row's right end once fetched.
        Thumbnail = new DownloadSprite(BuildInfo.GetApiEndpoint() + "web/thumb/" + BeatmapId, null, 0, position + new Microsoft.Xna.Framework.Vector2(562f, 0f), 0.535f) { ExactSize = true, Size = new Microsoft.Xna.Framework.Vector2(37f, 28f) };
        // rowSprite has already put its own sprites in Sprites; the text and thumbnail are added
        // here, so a caller that receives true can hand the whole list to a manager.
        Sprites.AddRange(new Sprite[] { TitleText, ArtistText, CreatorText, Overlay, Thumbnail });
        // Applies the current download and local-copy state, so a row laid out after its set
        // arrived starts dimmed.
        updateState();
        return true;
    }

    /// <summary>
    /// Adds to Sprites as it builds, so it can only run after Layout has created the list.
    /// </summary>
    private Sprite rowSprite(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 size, float depth, Microsoft.Xna.Framework.Graphics.Color colour)
    {
        Sprite sprite = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, true, colour, null) { Size = size, Scale = 1.6f };
        Sprites.Add(sprite);
        return sprite;
    }

    private Microsoft.Xna.Framework.Graphics.Color statusColour()
    {
        // Ranked and Approved share one colour; Pending and any other status are grey.
        switch (SubmissionStatus)
        {
            case SubmissionStatus.Ranked:
            case SubmissionStatus.Approved:
                return Microsoft.Xna.Framework.Graphics.Color.YellowGreen;
            case SubmissionStatus.Qualified:
                return Microsoft.Xna.Framework.Graphics.Color.SkyBlue;
            case SubmissionStatus.Loved:
                return Microsoft.Xna.Framework.Graphics.Color.Pink;
            default:
                return Microsoft.Xna.Framework.Graphics.Color.Gray;
        }
    }

    /// <summary>
    /// Rows of sets already here are dimmed; a finished download dims its row too.
    /// </summary>
    private void updateState()
    {
        // The null checks let a download finish before the row has ever been laid out.
        if (Overlay != null)
            Overlay.Visible = HasLocalCopy;
        // When nothing is downloading, the bar is cleared, both after a finished download and on
        // first layout.
        if (Highlight != null && !IsDownloading)
            Highlight.Size = new Microsoft.Xna.Framework.Vector2(0f, 28f);
    }

    /// <summary>
    /// A click on a set not here yet queues its download.
    /// </summary>
    private void onClick(object sender, EventArgs e)
    {
        // A click on a set already here, or on one still downloading, does nothing, so one row
        // does not queue two downloads.
        if (HasLocalCopy || IsDownloading)
            return;
        Downloader = new FileDownloader(this, false);
        IsDownloading = true;
        Downloader.Cache += OnDownloadProgress;
        Downloader.FinishedHandlers += OnDownloadProgress;
        Downloader.Logger += CheckDownloader;
        // The shared list is changed under its own lock; OnlineLobbyOverlay.reorderRequested is
        // set after the add.
        lock (OnlineLobbyOverlay.downloads)
            OnlineLobbyOverlay.downloads.Add(Downloader);
        OnlineLobbyOverlay.reorderRequested = true;
    }

    private bool CheckDownloader(FileDownloader download)
    {
        // Matches on set id alone, so any row showing the same set attaches to the same download;
        // a download without SourceInfo never matches.
        return download.SourceInfo != null && download.SourceInfo.BeatmapId == BeatmapId;
    }

    /// <summary>
    /// Download progress as a fraction (0..1), shown as the width of the row's bar.
    /// </summary>
    private void CheckDownloader(double progress)
    {
        // Clamped to 0..1 before scaling, so 0.5 gives 300, 1.4 gives 600 and -0.2 gives 0.
        if (Highlight != null)
            Highlight.Size = new Microsoft.Xna.Framework.Vector2(600f * (float)Math.Min(1, Math.Max(0, progress)), 28f);
    }

    /// <summary>
    /// Hooked to Cache: marks the row as downloading and shows an empty bar.
    /// </summary>
    private void OnDownloadProgress()
    {
        IsDownloading = true;
        CheckDownloader(0);
    }

    private void OnDownloadProgress(bool success)
    {
        IsDownloading = false;
        // The OR keeps a local copy that was known before a failed download.
        HasLocalCopy |= success;
        // Handlers come off before updateState and the event, so the finished download makes no
        // further calls into this row.
        detach();
        updateState();
        // Raised last, once state and sprites match the outcome; with no subscriber nothing
        // happens.
        DownloadFinished?.Invoke(this, EventArgs.Empty);
    }

    private void detach()
    {
        // A second call finds Downloader null and returns, so both a finished download and Dispose
        // can call it.
        if (Downloader == null)
            return;
        Downloader.Cache -= OnDownloadProgress;
        Downloader.FinishedHandlers -= OnDownloadProgress;
        Downloader.Logger -= CheckDownloader;
        Downloader = null;
    }

    /// <summary>
    /// The download outlives the list, so the row stops listening to it.
    /// </summary>
    internal void Dispose()
    {
        detach();
    }
}
