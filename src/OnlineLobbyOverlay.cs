internal sealed partial class OnlineLobbyOverlay : fenvivik.Framework.GameComponent
{
    /// <summary>
    /// Entry in focus; while it is set, the panel is forced visible and counted as having content.
    /// </summary>
    internal static BeatmapEntry currentScreen;

    private static System.Collections.Generic.List<Sprite> sprites;

    /// <summary>
    /// Set when a playing preview pauses the main track.
    /// </summary>
    internal static bool refreshRequested;

    /// <summary>
    /// When set, the next Update lays the download rows out again, starts waiting downloads and
    /// removes finished ones; each removal sets it again for the following frame.
    /// </summary>
    internal static bool reorderRequested;

    private bool forceVisible;

    private Sprite background;

    private Sprite accentBar;

    private int itemCount;

    private bool isEmpty;

    private bool hasContent;

    internal bool skipAnimations;

    /// <summary>
    /// Static so that StopPreview can end it from anywhere; null while no preview is playing.
    /// </summary>
    private static BeatmapBoundComponent previewAudio;

    private fenvivik_common.Helpers.pWebRequest infoRequest;

    private fenvivik_common.Helpers.pWebRequest downloadRequest;

    private Sprite hoverSprite;

    /// <summary>
    /// Holds the download rows, in a 120 by 250 area placed at (120, 70).
    /// </summary>
    private readonly SlidingPanel panel = new SlidingPanel(new Microsoft.Xna.Framework.Rectangle(120, 70, 120, 250), Microsoft.Xna.Framework.Vector2.Zero, true, 0f, MatrixElement.M13);

    private readonly SpriteManager2 spriteManager = new SpriteManager2(true);

    public OnlineLobbyOverlay(fenvivik.Framework.Game game) : base(game)
    {
    }

    /// <summary>
    /// Entries waiting to be focused; Update shows at most one per frame.
    /// </summary>
    private static readonly System.Collections.Generic.Queue<BeatmapEntry> pendingEntries = new System.Collections.Generic.Queue<BeatmapEntry>();

    internal static System.Collections.Generic.List<FileDownloader> downloads = new System.Collections.Generic.List<FileDownloader>();

    public override void Initialize()
    {
        // A dark background strip at (2, 50), 120 by 270 at scale 1.6, with a two-unit-wide accent
        // bar beside it.
        background = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.PlaySongSelection, Anchor.TopLeft, Origin2.TopLeft, new Microsoft.Xna.Framework.Vector2(2f, 50f), 0.68f, true, new Microsoft.Xna.Framework.Graphics.Color((byte)18, (byte)18, (byte)18, (byte)255), null)
        {
            Scale = 1.6f,
            Size = new Microsoft.Xna.Framework.Vector2(120f, 270f)
        };
        accentBar = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.PlaySongSelection, Anchor.TopLeft, Origin2.TopLeft, new Microsoft.Xna.Framework.Vector2(4f, 50f), 0.69f, true, SkinResources.PrimaryAccentColor, null)
        {
            Scale = 1.6f,
            Size = new Microsoft.Xna.Framework.Vector2(2f, 270f)
        };
        spriteManager.Add((Drawable2)background);
        spriteManager.Add((Drawable2)accentBar);
        TextSprite title = new TextSprite(StringTable.Lookup(1402544906), 14f, new Microsoft.Xna.Framework.Vector2(2f, 50f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.YellowGreen);
        title.Field = SpriteType.PlaySongSelection;
        title.MeasureText(true);
        TextSprite
        titleText = title;
        spriteManager.Add((Drawable2)titleText);
        TextSprite subtitle = new TextSprite(StringTable.Lookup(1402544953), 12f, new Microsoft.Xna.Framework.Vector2(-38f, 58f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        subtitle.Field = SpriteType.PlaySongSelection;
        subtitle.MeasureText(true);
        spriteManager.Add((Drawable2)subtitle);
        spriteManager.IsLazy = false;
        base.Initialize();
    }

    public override void Update()
    {
        panel.Update();
        // While a preview plays and previews are not blocked, it follows the main clock divided by
        // 100, and the main track is paused once with refreshRequested set. When it stops or
        // becomes blocked it is ended, which unpauses the track.
        if (previewAudio != null)
        {
            if (previewAudio.IsPlaying() && !IsPreviewBlocked())
            {
                previewAudio.UpdateTime(TimingHelper.CurrentTime / 100f);
                if (!TimingHelper.IsPaused())
                {
                    refreshRequested = true;
                    TimingHelper.Pause();
                }
            }
            else
            {
                StopPreview();
            }
        }
        // Only one queued entry is taken per frame.
        if (pendingEntries.Count > 0)
        {
            this.Show(pendingEntries.Dequeue());
        }
        // During unpaused play with input not blocked, the panel is collapsed on every frame.
        if (fenvivik.GameBase.Mode == fenvivik.FenvivikModes.Play && !Player.IsPaused && !InputState.IsInputBlocked())
        {
            Collapse();
        }
        if (downloads.Count > 0 || currentScreen != null)
        {
            hasContent = true;
        }
        else if (fenvivik.GameBase.Mode == fenvivik.FenvivikModes.OnlineSelection)
        {
            hasContent = false;
        }
        forceVisible = fenvivik.GameBase.Mode == fenvivik.FenvivikModes.OnlineSelection || currentScreen != null;
        isEmpty = downloads.Count == 0 && !forceVisible;
        // The panel is shown when there is something to list or it is forced visible, and
        // additionally it is either forced, or not in play with the cursor over the background or
        // past the window's right edge; otherwise it is hidden.
        if (!isEmpty && (forceVisible || !Player.IsPlaying && (background.DrawRectangle.Contains(Input2.GetMouseClientPoint()) || Input2.GetMousePosition().X > fenvivik.GameBase.Window.Width)))
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
        if (reorderRequested)
        {
            FileDownloader download;
            int index;
            int offset = 0;
            // At most two downloads run at once; waiting ones start in list order until two are
            // downloading.
            int activeCount = downloads.FindAll(IsDownloading).Count;
            reorderRequested = false;
            for (index = 0; index < downloads.Count; index++)
            {
                download = downloads[index];
                if (download.Parent == DownloadStatus.Waiting && activeCount < 2)
                {
                    download.Start();
                    activeCount++;
                }
                else if (download.Parent == DownloadStatus.Completed)
                {
                    if (download.Items != null)
                    {
                        // Each row sprite of a finished download fades out within 300 ms when
                        // animations are skipped, or when retry animation is off during play.
                        // Otherwise the sprite moves to the overlay sprite manager and slides out
                        // while fading over 2.5 seconds.
                        foreach (Sprite sprite in download.Items)
                        {
                            if (skipAnimations || Player.IsPlaying && !ConfigBindings.EnableRetryAnimation.Value)
                            {
                                sprite.FadeOut(300, EasingType.None, 0);
                            }
                            else
                            {
                                panel.FrontBuffer.Remove((Drawable2)sprite);
                                fenvivik.GameBase.SpriteManagerOverlay.Add((Drawable2)sprite);
                                sprite.Field = SpriteType.PlaySongSelection;
                                sprite.Velocity = new Microsoft.Xna.Framework.Vector2(2f, sprite.Velocity.Y + 50f + 20f);
                                sprite.FadeOut(2500, EasingType.None, 0);
                                sprite.MoveTo(new Microsoft.Xna.Framework.Vector2(120f, sprite.Velocity.Y), 800, EasingType.Out);
                            }
                            sprite.IsStatic = false;
                        }
                    }
                    // The index steps back so that the next item, which now sits at this position,
                    // is not skipped, and another layout pass is requested.
                    downloads.RemoveAt(index--);
                    reorderRequested = true;
                    continue;
                }
                // Rows are stacked 20 units apart, so the third remaining row is placed at 40.
                // When UpdatePosition returns true, the row's sprites join the panel and it is
                // shown instantly.
                if (download.UpdatePosition(new Microsoft.Xna.Framework.Vector2(0f, (float)offset)))
                {
                    panel.FrontBuffer.Add<Sprite>((System.Collections.Generic.IEnumerable<Sprite>)download.Items);
                    this.Show(true);
                }
                offset += 20;
            }
            // Content height is 20 units per remaining row; for example, three rows give 60.
            panel.SetContentSize(new Microsoft.Xna.Framework.Vector2(120f, (float)offset));
        }
        base.Update();
    }

    private static bool IsDownloading(FileDownloader download) => download.Parent == DownloadStatus.Downloading;

    /// <summary>
    /// Previews are silent during play and while a beatmap is being imported.
    /// </summary>
    private static bool IsPreviewBlocked() => fenvivik.GameBase.Mode == fenvivik.FenvivikModes.Play || fenvivik.GameBase.Mode == fenvivik.FenvivikModes.BeatmapImport;

    /// <summary>
    /// Ends the preview and lets the main track play again.
    /// </summary>
    internal static void StopPreview()
    {
        if (previewAudio == null)
            return;
        previewAudio.Dispose();
        previewAudio = null;
        if (TimingHelper.IsPaused())
            TimingHelper.TogglePause();
    }

    /// <summary>
    /// Shows the panel with the entry as the one in focus.
    /// </summary>
    internal void Show(BeatmapEntry entry)
    {
        currentScreen = entry;
        Show(true);
    }

    internal void Show() => Show(false);

    /// <summary>
    /// Fades the panel in; instant skips the fade.
    /// </summary>
    internal void Show(bool instant)
    {
        // A panel that is already fully opaque is left alone unless instant is set, in which case
        // the alpha is applied again.
        if (panel.FrontBuffer.Opacity >= 1f && !instant)
            return;
        panel.SetAlpha(1f);
        spriteManager.Opacity = 1f;
        foreach (Sprite sprite in new[] { background, accentBar })
            sprite.FadeIn(instant ? 0 : 200);
    }

    internal void Hide()
    {
        // An overlay that is already transparent is left as it is.
        if (spriteManager.Opacity <= 0f)
            return;
        panel.SetAlpha(0f);
        spriteManager.Opacity = 0f;
    }

    /// <summary>
    /// Folds the panel away at once, dropping the entry in focus.
    /// </summary>
    private void Collapse()
    {
        currentScreen = null;
        Hide();
    }

    internal void Draw()
    {
        // The sprite manager draws before the sliding panel.
        spriteManager.Draw();
        panel.Draw();
    }
}
