using System;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common;

/// <summary>
/// The Play mode's screen: loads the current beatmap into the mode's manager, runs and judges its
/// objects on the audio clock, keeps score, combo and health, and goes to the results when done.
/// </summary>
internal partial class Player : ContainerComponent
{
    internal static Player Current;
    internal static Score CurrentScore;
    internal static bool IsPlaying;
    internal static bool IsPaused;
    internal static bool IsAutoPaused;
    internal static bool Initialized;
    internal static bool isFailed;
    internal static bool StoryboardForced;
    internal static int retryCount;
    /// <summary>
    /// The manager of the play in progress; the editor and backdrop clear it.
    /// </summary>
    internal static HitObjectManager ery;
    internal static bool eoj;
    internal static bool eom;
    internal static bool eon;
    internal static Vector2 PrimaryOffset;
    internal static Vector2 SecondaryOffset;
    private static PlayModes playMode;
    private static SpriteManager2 resultsOverlay;

    /// <summary>
    /// The layer the results screens draw on top of everything.
    /// </summary>
    internal static SpriteManager2 ResultsOverlay
    {
        get { return resultsOverlay ?? (resultsOverlay = new SpriteManager2(true)); }
    }

    internal SpriteManager2 UiSpriteManager;
    internal SpriteManager2 OverlaySpriteManager;
    internal SpriteManager2 BackgroundSpriteManager;
    protected SpriteManager2 spriteManagerInterface, spriteManagerOverlay, spriteManagerScore, spriteManagerHealth, spriteManagerFlashlight, spriteManagerWidescreen;
    internal event Func<HitObjectManager> BeatmapSourceRequested;
    internal GameplayModeBase playfield;
    protected HitObjectManager objectManager;
    protected readonly PlayLoader loader = new PlayLoader();
    protected ScoreLayers scoreManager;
    protected bool IsCursorShown;
    private bool hitsoundsOff;
    /// <summary>
    /// Health runs 0..200; it drains with time and misses and refills with hits. Empty fails the play.
    /// </summary>
    internal double Health = 200;
    internal const double MaxHealth = 200;
    private int lastUpdateTime;

    internal static PlayModes GetCurrentMode()
    {
        return playMode;
    }

    internal static void SetPlayMode(PlayModes mode)
    {
        playMode = mode;
    }

    /// <summary>
    /// Keeps the offsets of the two pointer sources from the mouse.
    /// </summary>
    internal static void eug(Vector2 primary, Vector2 secondary)
    {
        PrimaryOffset = primary;
        SecondaryOffset = secondary;
    }

    public override void Initialize()
    {
        Current = this;
        spriteManagerInterface = UiSpriteManager = new SpriteManager2(true);
        spriteManagerOverlay = OverlaySpriteManager = new SpriteManager2(true);
        BackgroundSpriteManager = new SpriteManager2(true);
        spriteManagerScore = new SpriteManager2(true);
        spriteManagerHealth = new SpriteManager2(true);
        spriteManagerFlashlight = new SpriteManager2(true);
        spriteManagerWidescreen = new SpriteManager2(true);
        scoreManager = new ScoreLayers { HudSprites = spriteManagerScore, BackgroundSprites = BackgroundSpriteManager, ForegroundSprites = spriteManagerOverlay };
        playfield = CreatePlayfield();
        Load();
        base.Initialize();
    }

    /// <summary>
    /// The drawing layer of the mode being played.
    /// </summary>
    private GameplayModeBase CreatePlayfield()
    {
        switch (playMode)
        {
            case PlayModes.Taiko:
                return new ReplayListScreen(this);
            case PlayModes.FenvivikMania:
                return new ExtendedModeBase(this);
            default:
                return new ReplayPreview(this);
        }
    }

    /// <summary>
    /// Builds the objects of the current beatmap and starts a fresh score; also the retry path.
    /// </summary>
    private void Load()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = BeatmapManager.GetCurrent();
        objectManager = BeatmapSourceRequested != null ? BeatmapSourceRequested() : playfield.ClockTracker;
        playfield.ClockTracker = objectManager;
        ery = objectManager;
        if (beatmap != null)
        {
            objectManager.SetBeatmap(beatmap, (Mods)ModState.CurrentMods);
            objectManager.LoadSection(BeatmapSection.HitObjects, false);
            objectManager.UpdateVariables();
        }
        CurrentScore = NewScore(beatmap);
        CurrentScore.Mods = (Mods)ModState.CurrentMods;
        Health = MaxHealth;
        isFailed = false;
        IsPaused = false;
        IsPlaying = true;
        Initialized = true;
        loader.IsLoaded = true;
        loader.IsActive = true;
        lastUpdateTime = TimingHelper.CurrentTime;
    }

    private static Score NewScore(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
    {
        string name = (string)ConfigBindings.Username;
        switch (playMode)
        {
            case PlayModes.Taiko:
                return new FenvivikBeatmapData(beatmap, name);
            case PlayModes.CatchTheBeat:
                return new TaikoBeatmapEntry(beatmap, name);
            case PlayModes.FenvivikMania:
                return new ManiaBeatmap(beatmap, name);
            default:
                return new Score(beatmap, name) { Mode = PlayModes.Fenvivik };
        }
    }

    /// <summary>
    /// Counts a judgement into the score and health.
    /// </summary>
    internal void OnJudged(HitResult result, string message, HitObject2 hitObject)
    {
        if (CurrentScore == null)
            return;
        CurrentScore.AddHit(result, 1);
        if (hitObject != null)
            CurrentScore.HitOffsets.Add(TimingHelper.CurrentTime - hitObject.StartTime);
        if ((result & HitResult.Miss) > 0)
            Health -= 20;
        else if ((result & HitResult.Hit300) > 0)
            Health += 10;
        else if ((result & (HitResult.Hit100 | HitResult.Hit50)) > 0)
            Health += 4;
        Health = Math.Max(0, Math.Min(MaxHealth, Health));
    }

    /// <summary>
    /// A press: by column in taiko and mania, by cursor position otherwise.
    /// </summary>
    internal HitResult Press(int column, Vector2 position)
    {
        if (IsPaused || objectManager == null)
            return HitResult.None;
        if (playMode == PlayModes.FenvivikMania || playMode == PlayModes.Taiko)
            return objectManager.HitColumn(playMode == PlayModes.Taiko ? 0 : column, OnJudged);
        return objectManager.HitAt(position, OnJudged);
    }

    public override void Update()
    {
        if (!IsPaused && IsPlaying && objectManager != null)
        {
            int now = TimingHelper.CurrentTime;
            objectManager.UpdateHitObjects(OnJudged);
            // A slow drain between objects keeps health meaningful on long maps.
            Health = Math.Max(0, Health - Math.Max(0, now - lastUpdateTime) * 0.005);
            lastUpdateTime = now;
            if (Health <= 0 && (CurrentScore.Mods & (Mods.NoFail | Mods.Autoplay)) == 0)
            {
                isFailed = true;
                Finish(false);
            }
            else if (objectManager.IsFinished())
                Finish(true);
        }
        base.Update();
    }

    /// <summary>
    /// Ends the play, keeps a passed score among the local scores and shows the results.
    /// </summary>
    internal void Finish(bool passed)
    {
        IsPlaying = false;
        CurrentScore.Complete(passed);
        if (passed)
        {
            ResourceCache.Add(CurrentScore);
            GameBase.ChangeMode(FenvivikModes.Rank, false);
        }
    }

    internal void TogglePause()
    {
        IsPaused = !IsPaused;
        eoj = IsPaused;
        TimingHelper.TogglePause();
    }

    internal void Retry()
    {
        retryCount++;
        Load();
    }

    internal bool IsInProgress()
    {
        return IsPlaying && !IsPaused;
    }

    protected void ToggleCursor()
    {
        IsCursorShown = !IsCursorShown;
    }

    protected bool hitsoundsDisabled()
    {
        return hitsoundsOff;
    }

    protected void setHitsoundsDisabled(bool disabled)
    {
        hitsoundsOff = disabled;
    }

    protected void Close()
    {
        GameBase.ChangeMode(FenvivikModes.SelectPlay, false);
    }

    internal void DrawOverlay()
    {
        if (OverlaySpriteManager != null)
            OverlaySpriteManager.Draw();
    }

    public override void Draw()
    {
        base.Draw();
        if (BackgroundSpriteManager != null)
            BackgroundSpriteManager.Draw();
        if (objectManager != null && objectManager.Renderer != null)
            objectManager.Renderer.Draw();
        if (UiSpriteManager != null)
            UiSpriteManager.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        IsPlaying = false;
        Initialized = false;
        if (playfield != null)
            playfield.Dispose();
        if (objectManager != null)
            objectManager.Dispose();
        if (Current == this)
            Current = null;
        base.Dispose(disposing);
    }

    protected sealed class PlayLoader
    {
        internal bool IsActive;
        internal bool IsLoaded;
    }

    protected sealed class ScoreLayers
    {
        internal SpriteManager2 HudSprites;
        internal SpriteManager2 BackgroundSprites;
        internal SpriteManager2 ForegroundSprites;
    }
}
