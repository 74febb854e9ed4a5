using System;
using System.IO;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.GameModes.Play.Components;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Helpers;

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
    internal static HitObjectManager CurrentHitObjectManager;
    internal static bool PlayfieldPaused;
    /// <summary>
    /// How the play is driven; the intro colours only show in a normal or control play.
    /// </summary>
    internal PlayDriveMode DriveMode = PlayDriveMode.Normal;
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
    /// <summary>
    /// The beatmap's HP drain setting over its middle value (5) scales the drain and the miss penalty.
    /// </summary>
    internal double HealthRate = 1;
    /// <summary>
    /// The play's scoreboard layer, which the match screens show and keep over plays.
    /// </summary>
    internal static ScoreBoard MatchScoreBoard = new ScoreBoard();
    private bool[] held = new bool[2];
    private ScoreCounterView healthBar;
    private KeyCounterOverlay keyCounter;
    private ProgressBar2 progressBar;
    private fenvivik.Helpers.Obfuscated<Mods> modsBeforeReplay;
    private PlayModes modeBeforePlay;
    private OptionsOverlay visualSettings;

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
    internal static void SetPointerOffsets(Vector2 primary, Vector2 secondary)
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
        // A map made for one mode plays in it; a standard map plays in the mode chosen, which comes back when the play ends.
        modeBeforePlay = playMode;
        if (BeatmapManager.GetCurrent() != null)
            playMode = BeatmapManager.GetCurrent().GetEffectivePlayMode();
        // A replay plays in its score's mode and with its mods; the mods chosen before come back when it ends.
        if (InputState.IsReplaying())
        {
            playMode = InputState.ReplayScore.Mode;
            modsBeforeReplay = ModState.CurrentMods;
            ModState.CurrentMods = (fenvivik.Helpers.Obfuscated<Mods>)InputState.ReplayScore.Mods;
        }
        playfield = CreatePlayfield();
        healthBar = new ScoreCounterView(spriteManagerHealth);
        // The song's progress in the style the setting picks: a pie beside the accuracy, or a bar.
        ProgressBarTypes progressStyle = ConfigBindings.ProgressBarStyle.Value;
        // Black borders around the playfield, behind the objects and the HUD, when the setting asks for them.
        if (ConfigBindings.EnableLetterboxing)
            BackgroundSpriteManager.Add<Sprite>(new LetterboxBorders(nameof(ConfigBindings.EnableLetterboxing), 0, new fenvivik.Graphics.Primitives.RectangleF(GameBase.Window.GetXOffset() + 64f, 56f, 512f, 384f)).Borders);
        // The key counters follow the standard mode's buttons, when the setting shows them.
        if (ConfigBindings.EnableKeyOverlay && playMode == PlayModes.Fenvivik)
            keyCounter = new KeyCounterOverlay();
        KeyboardHandler.AddFilter(OnKeyPressed);
        Load();
        playfield.AddHud(spriteManagerScore);
        progressBar = progressStyle == ProgressBarTypes.Off ? null : progressStyle == ProgressBarTypes.Pie ? new PieProgressBar(spriteManagerScore, playfield.Score.AccuracyPosition) : new ProgressBar2(spriteManagerScore, progressStyle);
        // The visual settings open when the pointer moves to the bottom of the screen; in a replay only while it is paused.
        if (BeatmapManager.GetCurrent() != null)
            visualSettings = new OptionsOverlay(GameBase.Instance);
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
            case PlayModes.CatchTheBeat:
                return new ReplayOverlay(this);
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
        CurrentHitObjectManager = objectManager;
        if (beatmap != null)
        {
            objectManager.SetBeatmap(beatmap, (Mods)ModState.CurrentMods);
            objectManager.LoadSection(BeatmapSection.HitObjects, false);
            objectManager.LoadStoryboard();
            objectManager.UpdateVariables();
            if (objectManager.Renderer != null)
            {
                foreach (HitObject2 h in objectManager.HitObjects)
                    objectManager.Renderer.Add(h.Decorations);
            }
        }
        CurrentScore = NewScore(beatmap);
        // A replay is fed from its score's recorded frames; any other play records its own.
        ReplayRecorder.Reset(true);
        ReplayRecorder.IsCapturing = !InputState.IsReplaying();
        InputState.ReplayFrameReady = false;
        InputState.ReplayFrame = 0;
        InputState.replayReader = InputState.IsReplaying() && InputState.ReplayScore.ReplayData != null ? new ReplayReader(new SerializationReader(new MemoryStream(InputState.ReplayScore.ReplayData))) : null;
        // The play runs on the beatmap's own track from its start.
        if (beatmap != null && TimingHelper.Play(beatmap, false, false, true))
            TimingHelper.Seek(0);
        CurrentScore.Mods = (Mods)ModState.CurrentMods;
        Health = MaxHealth;
        HealthRate = beatmap != null ? beatmap.GetScaledHpDrain() / 5 : 1;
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
        string name = (string)ConfigBindings.UserName;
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
            Health -= 20 * HealthRate;
        else if ((result & HitResult.Hit300) > 0)
            Health += 10;
        else if ((result & (HitResult.Hit100 | HitResult.Hit50)) > 0)
            Health += 4;
        Health = Math.Max(0, Math.Min(MaxHealth, Health));
    }

    /// <summary>
    /// A press: by column in mania, centre (0) or rim (1) in taiko, by cursor position otherwise.
    /// </summary>
    internal HitResult Press(int column, Vector2 position)
    {
        if (IsPaused || objectManager == null)
            return HitResult.None;
        if (playMode == PlayModes.FenvivikMania || playMode == PlayModes.Taiko)
            return objectManager.HitColumn(playMode == PlayModes.Taiko ? column & 1 : column, OnJudged);
        return objectManager.HitAt(position, OnJudged);
    }

    /// <summary>
    /// Turns held buttons into presses and releases: a mania column per bound key, the two buttons
    /// (or the keys standing in for them) otherwise; the cursor path is kept for the score.
    /// </summary>
    private void PollInput()
    {
        int count = playMode == PlayModes.FenvivikMania && objectManager.Scoring != null ? Math.Min(objectManager.Scoring.Columns.Count, KeyBindings.PrimaryKeys.Length) : 2;
        if (held.Length < count)
            held = new bool[count];
        for (int column = 0; column < count; column++)
        {
            bool down = playMode == PlayModes.FenvivikMania ? (InputState.IsReplaying() ? ((int)InputState.currentFrame.mouseX >> column & 1) == 1 : InputState.pressedKeys.Contains(KeyBindings.PrimaryKeys[column])) : column == 0 ? InputState.LeftButton : InputState.RightButton;
            if (down && !held[column])
                Press(column, InputState.gamefieldPosition);
            else if (!down && held[column])
                Release(column);
            held[column] = down;
        }
        if (CurrentScore.CursorPath.Count == 0 || CurrentScore.CursorPath[CurrentScore.CursorPath.Count - 1] != InputState.gamefieldPosition)
            CurrentScore.CursorPath.Add(InputState.gamefieldPosition);
    }

    /// <summary>
    /// A release of a mania column, which ends a hold.
    /// </summary>
    internal HitResult Release(int column)
    {
        if (IsPaused || objectManager == null || playMode != PlayModes.FenvivikMania)
            return HitResult.None;
        return objectManager.ReleaseColumn(column, OnJudged);
    }

    /// <summary>
    /// The frame a step of play records for its replay: its time and input, with the catcher's place
    /// in catch and the held mania columns (a bit each) standing for the cursor's X.
    /// </summary>
    private bReplayFrame RecordFrame(bReplayFrame frame)
    {
        int columns = 0;
        for (int column = 0; column < held.Length; column++)
            columns |= held[column] ? 1 << column : 0;
        frame.mouseX = playMode == PlayModes.CatchTheBeat ? ((ReplayOverlay)playfield).CatcherPosition : playMode == PlayModes.FenvivikMania ? columns : frame.mouseX;
        return frame;
    }

    public override void Update()
    {
        // A play takes a step a frame, at the song's time and with the live input, and records it.
        if (!IsPaused && IsPlaying && objectManager != null && !InputState.IsReplaying())
        {
            InputState.currentFrame = new bReplayFrame(TimingHelper.AudioTime, InputState.gamefieldPosition.X, InputState.gamefieldPosition.Y, InputState.buttonState);
            InputState.ReplayFrameReady = true;
            Step();
        }
        // A replay takes a step for each frame it recorded up to the song's time, with that frame's input.
        while (!IsPaused && IsPlaying && objectManager != null && InputState.IsReplaying() && InputState.NextReplayFrame(TimingHelper.AudioTime))
            Step();
        visualSettings?.Update();
        base.Update();
    }

    /// <summary>
    /// One step of play at the current frame's time: input, the playfield, judgements, health, and
    /// the end of the play.
    /// </summary>
    private void Step()
    {
        int now = TimingHelper.CurrentTime;
        PollInput();
        playfield.Update();
        keyCounter?.Update();
        if (ReplayRecorder.IsCapturing)
            ReplayRecorder.Frames.Add(RecordFrame(InputState.currentFrame));
        objectManager.UpdateHitObjects(OnJudged);
        // A slow drain between objects keeps health meaningful on long maps.
        Health = Math.Max(0, Health - Math.Max(0, now - lastUpdateTime) * 0.005 * HealthRate);
        lastUpdateTime = now;
        UpdateHud();
        if (Health <= 0 && !isFailed && (CurrentScore.Mods & (Mods.NoFail | Mods.Autoplay)) == 0)
        {
            isFailed = true;
            OnFailed();
        }
        else if (objectManager.IsFinished())
            Finish(!isFailed);
    }

    /// <summary>
    /// Ends the play, keeps a passed score among the local scores, submits it online and shows the
    /// results.
    /// </summary>
    internal void Finish(bool passed)
    {
        IsPlaying = false;
        CurrentScore.Complete(passed);
        // A replay's score is only shown: its play was kept and posted when it was played.
        if (passed && !InputState.IsReplaying())
        {
            MemoryStream replay = new MemoryStream();
            new SerializationWriter(replay).Write(ReplayRecorder.Frames);
            CurrentScore.ReplayData = replay.ToArray();
            ResourceCache.Add(CurrentScore);
            if (CurrentScore.IsValid() && ConfigBindings.LastBeatmapHash.Value.Length > 0)
                CurrentScore.Submit();
        }
        if (passed)
            GameBase.ChangeMode(FenvivikModes.Rank, false);
    }

    /// <summary>
    /// Empty health ends a solo play unpassed, with the music stopped and the menu to retry or leave.
    /// </summary>
    internal virtual void OnFailed()
    {
        Finish(false);
        TimingHelper.Pause();
        ShowMenu();
    }

    /// <summary>
    /// The pause key pauses a play in progress behind the menu.
    /// </summary>
    internal bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        if (key != KeyBindings.GetKey(InputAction.Pause) || !IsInProgress())
            return false;
        TogglePause();
        ShowMenu();
        return true;
    }

    /// <summary>
    /// The pause or fail menu: its first button resumes (retries after a fail), its second leaves
    /// to song select; closing it otherwise resumes a paused play and leaves a failed one.
    /// </summary>
    private void ShowMenu()
    {
        int choice = 0;
        ConfirmDialog menu = new ConfirmDialog(null, delegate { choice = 1; }, delegate { choice = 2; });
        menu.Closed += delegate
        {
            if (Current != this)
                return;
            if (!isFailed && choice != 2)
                TogglePause();
            else if (isFailed && choice == 1)
                Retry();
            else
                Close();
        };
    }

    /// <summary>
    /// Score, accuracy, combo and the health bar follow the current score.
    /// </summary>
    private void UpdateHud()
    {
        playfield.Score.Update(CurrentScore.TotalScore, CurrentScore.GetAccuracy());
        playfield.Scorer.SetCombo(CurrentScore.CurrentCombo);
        healthBar.Elapsed = Health / MaxHealth;
        healthBar.UpdateLayout();
        progressBar?.SetProgress((float)TimingHelper.CurrentTime / Math.Max(1, TimingHelper.GetLength()));
    }

    /// <summary>
    /// Taiko and mania need no cursor, so it stays hidden there unless shown on purpose.
    /// </summary>
    internal bool HidesCursor()
    {
        return (playMode == PlayModes.Taiko || playMode == PlayModes.FenvivikMania) && !IsCursorShown;
    }

    internal void TogglePause()
    {
        IsPaused = !IsPaused;
        PlayfieldPaused = playfield.IsPaused = IsPaused;
        TimingHelper.TogglePause();
    }

    internal void Retry()
    {
        retryCount++;
        GameBase.ChangeMode(FenvivikModes.Play, true);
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
        objectManager?.Storyboard?.DrawBackground();
        if (objectManager != null && objectManager.Renderer != null)
            objectManager.Renderer.Draw();
        objectManager?.Storyboard?.DrawForeground();
        if (objectManager != null && objectManager.Scoring != null && objectManager.Scoring.backgroundSprites != null)
        {
            objectManager.Scoring.backgroundSprites.Draw();
            objectManager.Scoring.effectSprites.Draw();
            objectManager.Scoring.overlaySprites.Draw();
        }
        if (UiSpriteManager != null)
            UiSpriteManager.Draw();
        spriteManagerHealth?.Draw();
        spriteManagerScore?.Draw();
        keyCounter?.Draw();
        progressBar?.Draw();
        visualSettings?.Draw();
    }

    protected override void Dispose(bool disposing)
    {
        IsPlaying = false;
        Initialized = false;
        InputState.ReplayFrameReady = false;
        if (InputState.IsReplaying())
            ModState.CurrentMods = modsBeforeReplay;
        playMode = modeBeforePlay;
        InputState.SetReplaying(false);
        if (playfield != null)
            playfield.Dispose();
        if (objectManager != null)
            objectManager.Dispose();
        keyCounter?.Dispose();
        KeyboardHandler.RemoveFilter(OnKeyPressed);
        visualSettings?.Dispose();
        if (Current == this)
            Current = null;
        base.Dispose(disposing);
    }

    internal sealed class ScoreBoard : IDisposable
    {
        internal SpriteManager2 Sprites = new SpriteManager2(true);
        /// <summary>
        /// Whether the scoreboard shows.
        /// </summary>
        internal bool IsVisible = true;

        internal void Draw()
        {
            if (IsVisible)
                Sprites.Draw();
        }

        public void Dispose()
        {
            Sprites.Dispose();
        }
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
