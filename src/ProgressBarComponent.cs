/*
 * Shows a thin bar of how far the current song has played and, while the menu is idle, picks and
 * plays the next song. All state is static, so the bar sprites, visibility and song history are
 * shared. The constructor builds the sprites and the key filter, and Toggle only fades sprites
 * that already exist. Update drives both jobs. It starts a song when menu audio has stopped and
 * the retry time has passed. Then, while visible, it adds the sprites to the overlay once and
 * sizes the fill from the song position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;

internal sealed partial class ProgressBarComponent : fenvivik.Framework.GameComponent
{
    public static Sprite ProgressBar;
    public static Sprite ProgressFill;
    private static bool initialized;

    /// <summary>
    /// backStack holds the folder of each song played, and each new song clears forwardStack.
    /// </summary>
    private static readonly Stack<string> backStack = new Stack<string>();
    private static readonly Stack<string> forwardStack = new Stack<string>();
    private static List<Beatmap> beatmaps = new List<Beatmap>();
    internal static readonly SpriteManager2 OverlayTweenA = new SpriteManager2(true);
    internal static readonly SpriteManager2 OverlayTweenB = new SpriteManager2(true);
    private static bool firstRun = true;

    internal ProgressBarComponent(fenvivik.Framework.Game game) : base(game)
    {
        OverlayTweenA.Reset();
        OverlayTweenA.IsTransparent = true;
        OverlayTweenB.Reset();
        OverlayTweenB.IsTransparent = true;

        // Starts transparent; nothing shows until Toggle fades it in.
        ProgressBar = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopLeft, Origin2.Default, new Vector2(-75f, 21f), 0.96f, true, new Color(40, 40, 40), StringTable.Lookup(1402473541));
        ProgressBar.Scale = 1.6f;
        ProgressBar.Size = new Vector2(150f, 3f);
        ProgressBar.HoverEffect = new Transformation(new Color(40, 40, 40), new Color(60, 60, 60), 0, 100);
        ProgressBar.IsClickable = true;
        ProgressBar.HoverText = StringTable.Lookup(1402529818);
        // Clicking the bar pauses or resumes the song.
        ProgressBar.OnClick += onProgressBarClick;
        ProgressBar.IsStatic = false;
        ProgressBar.Opacity = 0f;

        ProgressFill = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopLeft, Origin2.Default, new Vector2(-75f, 21f), 0.97f, true, Color.White, StringTable.Lookup(1402473541));
        ProgressFill.Scale = 1.6f;
        ProgressFill.Size = new Vector2(0f, 3f);
        ProgressFill.IsStatic = false;
        ProgressFill.Opacity = 0f;

        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(onKeyPressed));
    }

    public override void Update()
    {
        // nextTry limits attempts to one per 1000 of GameBase.Time, even when no song qualifies.
        if (GameBase.Mode == FenvivikModes.Menu && TimingHelper.Status == AudioStatus.Stopped && GameBase.Time >= nextTry)
            PlayNext();
        if (!isVisible())
            return;

        // A stop marks the bar for refresh, so the next song starts with an empty fill.
        if (TimingHelper.Status == AudioStatus.Stopped)
            initialized = false;

        if (!initialized)
            refresh();

        // The fill width is the played fraction of 150, so 30000 of 120000 gives 37.5. Only the
        // low end is clamped, and a zero length skips the division.
        if (TimingHelper.GetLength() > 0)
            ProgressFill.Size = new Vector2(Math.Max(0f, (float)TimingHelper.CurrentTime / TimingHelper.GetLength()) * 150f, 3f);

        base.Update();
    }

    private static bool visible;

    /// <summary>
    /// Shows or hides the bar, at once or with a 200 ms fade.
    /// </summary>
    internal static void Toggle(bool show, bool instant)
    {
        // The flag is stored even when the sprites are not built yet.
        visible = show;
        if (ProgressBar == null)
            return;
        int duration = instant ? 0 : 200;
        foreach (Sprite s in new Sprite[] { ProgressBar, ProgressFill })
        {
            if (show)
                s.FadeIn(duration, EasingType.None, 0);
            else
                s.FadeOut(duration, EasingType.None, 0);
        }
    }

    private static bool isVisible()
    {
        return visible && ProgressBar != null;
    }

    // Puts the bar and fill in the overlay layer and starts the fill from the current position.
    private static void refresh()
    {
        initialized = true;
        // The Contains check keeps the sprites from being added to the overlay twice across
        // refreshes.
        if (!OverlayTweenA.Items.Contains(ProgressBar))
        {
            OverlayTweenA.Add(ProgressBar);
            OverlayTweenA.Add(ProgressFill);
        }
        ProgressFill.Size = new Vector2(0f, 3f);
    }

    private static void onProgressBarClick(object sender, EventArgs e)
    {
        TimingHelper.TogglePause();
    }

    private static bool onKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Only the media play/pause key is taken, and only while the bar shows. It returns true
        // only when it acted.
        if (key != Microsoft.Xna.Framework.Input.Keys.MediaPlayPause || !isVisible())
            return false;
        TimingHelper.TogglePause();
        return true;
    }

    /// <summary>
    /// Plays a song of the library that was not played last; the first song of a run starts at its preview point.
    /// </summary>
    private static int nextTry;

    /// <summary>
    /// A song qualifies if it has a stream and an audio path and comes from a folder other than the
    /// last song's. The exception is when every loaded beatmap shares one folder, which allows a
    /// repeat.
    /// </summary>
    internal static void PlayNext()
    {
        if (BeatmapManager.loadedBeatmaps == null)
            return;
        lock (BeatmapManager.loadedBeatmaps)
            beatmaps = BeatmapManager.loadedBeatmaps.FindAll(b => b.hasStream && !string.IsNullOrEmpty(b.audioPath) && (b.folderName != BeatPulseBackdrop.LastSongPath || BeatmapManager.loadedBeatmaps.TrueForAll(o => o.folderName == b.folderName)));
        // Set before the empty check, so an empty library is retried after 1000.
        nextTry = GameBase.Time + 1000;
        if (beatmaps.Count == 0)
            return;
        Beatmap next = beatmaps[new Random().Next(beatmaps.Count)];
        BeatmapManager.SetCurrent(next);
        // If Play fails, the history and firstRun stay unchanged and Update tries again later.
        if (!TimingHelper.Play(next, firstRun, false, true))
            return;
        firstRun = false;
        backStack.Push(next.folderName);
        forwardStack.Clear();
        BeatPulseBackdrop.LastSongPath = next.folderName;
        BeatPulseBackdrop.LastSongTitle = next.GetDisplayTitle();
        BeatPulseBackdrop.LastSongArtist = next.GetDisplayArtist();
        fenvivik_common.Helpers.Logger.Log("Now playing: " + next.GetDisplayArtist() + " - " + next.GetDisplayTitle() + " (" + TimingHelper.GetLength() + " ms)", fenvivik_common.Helpers.LoggingTarget.Runtime, fenvivik_common.Helpers.LogLevel.Important);
        Toggle(true, false);
    }

    // The game loop draws the bar above the screen.
    internal static void Draw()
    {
        OverlayTweenA.Draw();
        OverlayTweenB.Draw();
    }
}
