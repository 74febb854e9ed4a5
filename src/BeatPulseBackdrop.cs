internal sealed partial class BeatPulseBackdrop : ContainerComponent
{
    [System.Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Delegate slots shared by every instance. Each slot that is used gets filled on first
        /// need by an `x ?? (x = new ...)` expression, so later frames reuse the same delegate
        /// object instead of allocating one per call. Instance is the object the cached delegates
        /// are bound to.
        /// </summary>
        public static System.Predicate<Transformation> SpriteFilter;
        public static fenvivik_common.Helpers.VoidDelegate ResumeHandler;
        public static fenvivik_common.Helpers.VoidDelegate PauseHandler;
        public static fenvivik_common.Helpers.VoidDelegate ReloadHandler;
        public static fenvivik_common.Helpers.VoidDelegate ScaleHandler;
        public static fenvivik_common.Helpers.VoidDelegate SeekHandler;
        public static fenvivik_common.Helpers.VoidDelegate ExitHandler;
        public static System.EventHandler ChangedHandler;
        public static System.EventHandler ClosedHandler;
        public static System.Action RefreshAction;
        public static System.Action ShowAction;
        public static System.Action HideAction;
        public static System.Action ResetAction;
        public static System.Action ApplyAction;
        public static System.EventHandler LoadedHandler;
        public static System.EventHandler UnloadedHandler;
        public static System.Action<Sprite> SpriteAction;
        public static System.Action<Sprite> SpriteResetAction;
        public static System.Predicate<Sprite> SpriteMatch;
        public static System.Action<Sprite> SpriteDisposeAction;
        public static System.EventHandler TickHandler;
        public static System.Predicate<Transformation> FadeFilter;
        public static System.Predicate<Transformation> ShowFilter;
        public static System.Predicate<Transformation> FadeOutFilter;
        public static System.Predicate<Transformation> FadeInFilter;
        public static System.Predicate<Transformation> HideFilter;
        public static readonly DelegateCache Instance = new DelegateCache();

        public DelegateCache()
        {
        }

        // Resumes the menu music if it was left paused.
        internal void HandleResume()
        {
            // TogglePause is called only while the track is paused, so music that is already
            // playing is left alone.
            if (TimingHelper.IsPaused())
                TimingHelper.TogglePause();
        }

        // The flash sprites only carry fades, so each filter clears the running fade.
        internal bool MatchesFlash(Transformation t)
        {
            return t.Type == TransformType.Fade;
        }

        /// <summary>
        /// Update caches this as FadeInFilter for leftFlash. It matches every fade, whatever its
        /// values.
        /// </summary>
        internal bool MatchesLeftFlash(Transformation t)
        {
            return t.Type == TransformType.Fade;
        }

        /// <summary>
        /// Update caches this as HideFilter for rightFlash, with the same fade-only test.
        /// </summary>
        internal bool MatchesRightFlash(Transformation t)
        {
            return t.Type == TransformType.Fade;
        }
    }

    private sealed class ColorState
    {
        public Sprite Sprite;
        public Microsoft.Xna.Framework.Graphics.Color Tint;
        public GlyphSprite Label;
        public Microsoft.Xna.Framework.Graphics.Color TextColor;
        public Microsoft.Xna.Framework.Graphics.Color BorderColor;
        public Microsoft.Xna.Framework.Graphics.Color ShadowColor;
        public string Caption;

        public ColorState()
        {
        }
    }

    private sealed class SceneCounter
    {
        public int Index;
        public BeatPulseBackdrop Owner;

        public SceneCounter()
        {
        }
    }

    private sealed class LabelHolder
    {
        public string Name;

        public LabelHolder()
        {
        }
    }

    private sealed class FlagHolder
    {
        public bool Flag;
        public BeatPulseBackdrop Owner;

        public FlagHolder()
        {
        }
    }

    private sealed class SkinHolder
    {
        public DownloadSprite Skin;

        public SkinHolder()
        {
        }
    }

    private sealed class SceneHolder
    {
        public BeatPulseBackdrop Owner;

        public SceneHolder()
        {
        }
    }

    private sealed class ActionHolder
    {
        public System.Action Callback;

        public ActionHolder()
        {
        }
    }

    private sealed class SpriteHolder
    {
        public Sprite Sprite;

        public SpriteHolder()
        {
        }
    }

    private enum PlaybackState
    {
        Idle,
        Playing,
        Paused
    }

    private BeatPulseBackdrop.PlaybackState playbackState;

    private TextSprite titleText;

    private TextSprite subtitleText;

    private DownloadSprite downloadSprite;

    /// <summary>
    /// InitializeEvents sets this at the end of Initialize, and until then OnKeyPressed ignores
    /// every key.
    /// </summary>
    private bool isReady;

    /// <summary>
    /// Game time of the last one-second tick. Update advances it in steps of exactly 1000 ms
    /// instead of setting it to the current time, so the ticks stay on a fixed grid when an update
    /// arrives late.
    /// </summary>
    private int lastSecondTick;

    /// <summary>
    /// Stepped the same way for the 30-second refresh that re-reads the playing beatmap.
    /// </summary>
    private int lastRefreshTick;

    private readonly System.Collections.Generic.Dictionary<BeatPulseBackdrop.PlaybackState, System.Collections.Generic.List<Sprite>> spritesByState = new System.Collections.Generic.Dictionary<BeatPulseBackdrop.PlaybackState, System.Collections.Generic.List<Sprite>>();

    /// <summary>
    /// Picks the layout and, through the introProgress field initializer, whether an intro can run.
    /// It is read as each instance is constructed, so a change affects only instances created
    /// afterwards.
    /// </summary>
    internal static bool UseNewLayout = true;

    /// <summary>
    /// Static, so the black intro appears for the first menu built under the new layout and every
    /// later instance in the same process skips it.
    /// </summary>
    private static bool hasStarted = false;
    /// <summary>
    /// Resting logo scale. Update divides it by 1.05 to get a factor f, which is 1 at this default
    /// and scales the pulse, glow and visualizer ranges.
    /// </summary>
    private float baseScale = 1.05f;
    private Sprite mainPulse = null;

    private Sprite pulseGlow = null;

    private Sprite flashSprite = null;

    private Sprite auxiliarySprite = null;

    private TextSprite infoText = null;

    private Sprite badgeSprite = null;

    private Sprite iconSprite = null;

    private SpriteManager2 overlayManager = null;

    private SpriteManager2 backgroundManager = null;

    private SpriteManager2 foregroundManager = null;

    private static bool isBackgrounded;

    private DatedBanner banner = null;

    private static bool bannerActive;

    private int clickCount;
    private fenvivik.Graphics.pTexture logoTexture = null;

    private static long bannerExpiry;

    private TextSprite statusText = null;

    private TextSprite updateText = null;

    /// <summary>
    /// Extra logo scale from hovering. It rises by 0.012 per frame-ratio unit up to 0.1 while the
    /// logo is hovered and sinks back to 0 otherwise; at a frame ratio of 1 it takes nine updates
    /// to reach 0.1.
    /// </summary>
    private float scaleBoost;
    private CircleVisualizer circleVisualizer = new CircleVisualizer();

    private AudioVisualizerOverlay visualizerOverlay = new AudioVisualizerOverlay();

    /// <summary>
    /// Beat index from the previous update. A different value on the next update triggers OnBeat.
    /// </summary>
    private int beatIndex;

    /// <summary>
    /// Kiai state on the previous update, kept so Update can catch the moment kiai switches on.
    /// </summary>
    private bool wasHighlighted;

    /// <summary>
    /// Game time of the last kiai flash; 0 means there has been none yet.
    /// </summary>
    private int lastHighlightTime;
    /// <summary>
    /// Rises by 0.05 per update while the loudness target is above it and decays by 0.0007 per
    /// update otherwise, clamped to 0..1.
    /// </summary>
    private float peakLevel = 0.5f;
    /// <summary>
    /// Running average of the loudness target: each update keeps 80% of the old value and adds 20%
    /// of the new one.
    /// </summary>
    private float smoothedLoudness = 0.5f;
    /// <summary>
    /// Intro counter. Below 0 the first-run intro covers the screen; once set to 0 it climbs by 5
    /// per update, and above 100 the background offset follows the mouse. The classic layout starts
    /// at 101, past all of this.
    /// </summary>
    private float introProgress = BeatPulseBackdrop.UseNewLayout ? -1 : 101;

    /// <summary>
    /// Pulse amount that drives logo scale and glow. Each 60 fps frame's worth of time moves it
    /// halfway toward its target.
    /// </summary>
    private float smoothedPulse;

    /// <summary>
    /// Glow strength multiplier. InitializeOverlays sets it to 1, and it is replaced by
    /// smoothedLoudness only while music plays, so it keeps its last value when playback stops.
    /// </summary>
    private float glowIntensity;

    /// <summary>
    /// Instantaneous level: the summed channel level over 65536, times the volume percentage.
    /// </summary>
    private float currentLevel;

    /// <summary>
    /// Slow average of currentLevel, giving each new sample 10% weight. The pulse reacts to how far
    /// currentLevel sits above this average.
    /// </summary>
    private float averageLevel;
    private BeatmapBoundComponent beatmapComponent = null;

    /// <summary>
    /// Beatmap of the track when it was last sampled. Volume ducking in Update applies only while
    /// the playing track's beatmap is this same object, and the value is re-read every 30 seconds.
    /// </summary>
    private fenvivik.GameplayElements.Beatmaps.Beatmap lastBeatmap = null;

    private fenvivik_common.Helpers.VoidDelegate exitCallback;

    private Sprite leftFlash = null;

    private Sprite rightFlash = null;

    private Sprite headerSprite = null;

    private Sprite footerSprite = null;

    private TextSprite footerText = null;

    private Sprite panelSprite;

    private Sprite panelShadow;

    private Sprite panelGlow;

    private Sprite panelIcon;

    private Sprite panelBorder;

    private Sprite panelHighlight;

    private Sprite panelOverlay;

    private Sprite panelBackground;

    private Sprite panelArrow;

    private System.Collections.Generic.List<Sprite> backgroundSprites = new System.Collections.Generic.List<Sprite>();

    private Sprite introBackground;

    private Sprite introSprite;

    private Sprite introLogo;

    private Sprite introOverlay;

    /// <summary>
    /// Everything OnSecondElapsed fades out when the intro ends.
    /// </summary>
    private System.Collections.Generic.List<Sprite> introSprites = new System.Collections.Generic.List<Sprite>();

    internal static string LastSongPath = null;

    internal static string LastSongTitle = null;

    internal static string LastSongArtist = null;

    private static readonly Microsoft.Xna.Framework.Graphics.Color darkColour = new Microsoft.Xna.Framework.Graphics.Color(40, 40, 40);

    private static readonly Microsoft.Xna.Framework.Graphics.Color mediumColour = new Microsoft.Xna.Framework.Graphics.Color(60, 60, 60);

    public static int ResolutionId = 2558;

    /// <summary>
    /// Only clears references. Every sprite, layer and handler is created in Initialize, so Update
    /// and Draw depend on Initialize having run first.
    /// </summary>
    internal BeatPulseBackdrop(fenvivik.Framework.Game game) : base(game)
    {
        this.titleText = null;
        this.subtitleText = null;
        this.downloadSprite = null;
        this.mainPulse = null;
        this.pulseGlow = null;
        this.flashSprite = null;
        this.auxiliarySprite = null;
        this.infoText = null;
        this.badgeSprite = null;
        this.iconSprite = null;
        this.overlayManager = null;
        this.backgroundManager = null;
        this.foregroundManager = null;
        this.banner = null;
        this.logoTexture = null;
        this.statusText = null;
        this.updateText = null;
        this.beatmapComponent = null;
        this.lastBeatmap = null;
        this.headerSprite = null;
        this.footerSprite = null;
        this.footerText = null;
        this.panelSprite = null;
        this.panelShadow = null;
        this.panelGlow = null;
        this.panelIcon = null;
        this.panelBorder = null;
        this.panelHighlight = null;
        this.panelOverlay = null;
        this.panelBackground = null;
        this.panelArrow = null;
        this.introBackground = null;
        this.introSprite = null;
        this.introLogo = null;
        this.introOverlay = null;
        this.leftFlash = null;
        this.rightFlash = null;
        this.exitCallback = null;
    }

    public override void Initialize()
    {
        base.Initialize();

        if (fenvivik.GameBase.ohp)
        {
            Player.CurrentHitObjectManager = null;
        }

        // Each handler added here has a matching removal in Dispose. Removing with a freshly built
        // delegate works because delegates with the same target and method compare equal.
        ConfigBindings.EnableSliderTicks.ValueChanged += new System.EventHandler(this.OnSliderTicksChanged);
        InputState.SetReplaying(false);
        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(this.OnKeyPressed));
        JoystickInputHandler.AddCallback(new JoystickInputHandler.KeyInputCallback(this.OnJoystickKey));
        fenvivik.GameBase.AddGameStateChangedHandler(new fenvivik_common.Helpers.VoidDelegate(this.OnGameStateChanged));

        // Both layers must exist before the layout methods below add sprites to them.
        this.backgroundManager = new SpriteManager2(true)
        {
            ClampToBounds = true
        };
        this.foregroundManager = new SpriteManager2(true);
        // Queues HandleResume through the cached delegate, so a paused track restarts when the
        // scheduler runs it.
        fenvivik.GameBase.Scheduler.Add(BeatPulseBackdrop.DelegateCache.ResumeHandler ?? (BeatPulseBackdrop.DelegateCache.ResumeHandler = new fenvivik_common.Helpers.VoidDelegate(BeatPulseBackdrop.DelegateCache.Instance.HandleResume)), false);

        // The new layout creates the overlay layer, builds the classic sprites and turns them. The
        // classic layout leaves overlayManager null until InitializeOverlays.
        if (BeatPulseBackdrop.UseNewLayout)
        {
            this.LoadNewLayout();
        }
        else
        {
            this.LoadClassicLayout();
        }

        // The order matters. InitializeSprites copies the logo's tint, size and rotation and uses
        // the overlay layer. InitializeFlashes resizes through OnWindowEvent. InitializeEvents
        // sets isReady last, so keys are accepted only once everything exists.
        this.InitializeButtons();
        this.InitializeLabels();
        this.InitializeSprites();
        this.InitializeFlashes();
        this.InitializeOverlays();
        this.InitializeEvents();
        fenvivik.GameBase.NextScreenFlags.fzn = 1f;
    }

    protected override void Dispose(bool disposing)
    {
        if (this.exitCallback != null)
        {
            fenvivik.GameBase.Exiting -= this.exitCallback;
        }

        // Handlers are removed before the layers are disposed, so no key, joystick or state
        // callback reaches this instance while it is being torn down.
        KeyboardHandler.RemoveFilter(new KeyboardHandler.KeyPressFilter(this.OnKeyPressed));
        JoystickInputHandler.RemoveCallback(new JoystickInputHandler.KeyInputCallback(this.OnJoystickKey));
        fenvivik.GameBase.RemoveWindowHandler(new System.EventHandler(this.OnWindowEvent));
        fenvivik.GameBase.RemoveStateChangedHandler(new fenvivik_common.Helpers.VoidDelegate(this.OnGameStateChanged));
        BanchoSession.RemoveConnectionHandler(new fenvivik_common.Helpers.VoidDelegate(this.OnSessionChanged));
        ConfigBindings.EnableSliderTicks.ValueChanged -= new System.EventHandler(this.OnSliderTicksChanged);

        if (this.backgroundManager != null)
        {
            this.backgroundManager.Dispose();
        }

        if (this.foregroundManager != null)
        {
            this.foregroundManager.Dispose();
        }

        if (this.overlayManager != null)
        {
            this.overlayManager.Dispose();
        }

        if (this.banner != null)
        {
            this.banner.Dispose();
        }

        if (this.statusText != null)
        {
            // Undoes the IsStatic flag set in InitializeLabels.
            this.statusText.IsStatic = false;
        }

        if (this.circleVisualizer != null)
        {
            this.circleVisualizer.Dispose();
        }

        if (this.visualizerOverlay != null)
        {
            this.visualizerOverlay.Dispose();
        }

        if (this.beatmapComponent != null)
        {
            this.beatmapComponent.Dispose();
        }

        base.Dispose(disposing);
    }

    public override void Draw()
    {
        // Drawn back to front: the background layer, then the circle visualizer, then the logo and
        // buttons.
        this.backgroundManager.Draw();
        this.circleVisualizer.Draw();
        this.foregroundManager.Draw();
        // The overlay visualizer and the banner wait until the intro has ended, that is, until
        // introProgress is at or above 0.
        if (this.introProgress >= 0f)
        {
            this.visualizerOverlay.Draw();
            if (this.banner != null)
            {
                this.banner.Draw();
            }
        }

        // The overlay layer draws last, so the intro's black cover and logo hide everything else.
        if (this.overlayManager != null)
        {
            this.overlayManager.Draw();
        }

        base.Draw();
    }

    public override void Update()
    {
        // Once the intro counter is past 100 and EnableLowPerformance is on, the background
        // layer's Velocity is set from InputState.mouseDelta's distance from the window centre,
        // divided by the window ratio and by 60. For example, 640 px right of centre at a ratio of
        // 1 gives about 10.7. Otherwise the offset is zero.
        if (this.introProgress > 100f && !fenvivik.GameBase.ohp)
        {
            if (ConfigBindings.EnableLowPerformance)
            {
                float vector2X = InputState.mouseDelta.X - fenvivik.GameBase.Window.Width / 2;
                float vector2Y = InputState.mouseDelta.Y - fenvivik.GameBase.Window.Height / 2;
                this.backgroundManager.Velocity = new Microsoft.Xna.Framework.Vector2(vector2X, vector2Y) / fenvivik.GameBase.Window.GetRatio() / 60f;
            }
            else
            {
                this.backgroundManager.Velocity = Microsoft.Xna.Framework.Vector2.Zero;
            }
        }

        // The intro counter advances by 5 per update once it is at or above 0, but only while the
        // window is shown and game time is past 1000 ms. Starting from 0, it passes 100 after 21
        // updates.
        if (this.introProgress <= 100f && fenvivik.GameBase.oje != hq.Disabled)
        {
            if (this.introProgress >= 0f)
            {
                if (fenvivik.GameBase.IsWindowShown && fenvivik.GameBase.Time > 1000)
                {
                    this.introProgress += 5f;
                }
            }
        }

        // While the window is inactive, the volume drops by 5 per update and stops once it is at
        // 40 or below; from 60 that takes four updates. This applies only while the track's
        // beatmap is still the one stored in lastBeatmap.
        if (!fenvivik.GameBase.IsActive && TimingHelper.CurrentVolume > 40)
        {
            if ((object)this.lastBeatmap == (object)TimingHelper.AudioTrack?.Beatmap)
            {
                TimingHelper.SetVolume(TimingHelper.CurrentVolume - 5, true);
            }
        }

        // Keeps the beat flash exactly over the logo by copying the logo's offset and scale every
        // update.
        this.flashSprite.Velocity = this.mainPulse.Velocity;
        this.flashSprite.Scale = this.mainPulse.Scale;

        // Acts only on the update where kiai switches on. The flash fires only if the last kiai
        // flash is more than 500 ms old and the song is within 500 ms of the active timing point's
        // start, so kiai that begins far from a timing point, as after a seek, does not flash.
        if (this.wasHighlighted != TimingHelper.IsKiaiActive())
        {
            this.wasHighlighted = TimingHelper.IsKiaiActive();

            if (this.wasHighlighted)
            {
                if (this.lastHighlightTime == 0 || fenvivik.GameBase.Time - this.lastHighlightTime > 500)
                {
                    if (System.Math.Abs(TimingHelper.CurrentTime - TimingHelper.GetActiveTimingPoint().time) < 500.0)
                    {
                        this.OnHighlightStarted();
                    }
                }
            }
        }

        // While an exit is queued, the hover boost is held near zero and the logo and glow turn by
        // 0.001 and lose 0.002 opacity per frame-ratio unit. Otherwise hovering the logo, or a
        // negative boost, raises scaleBoost toward 0.1, and anything else lowers it toward 0.
        if (fenvivik.GameBase.QueuedMode == fenvivik.FenvivikModes.Exit)
        {
            this.scaleBoost = (float)(fenvivik.GameBase.FrameRatio * 0.0001);
            this.mainPulse.Rotation += (float)(fenvivik.GameBase.FrameRatio * 0.001);
            this.pulseGlow.Rotation += (float)(fenvivik.GameBase.FrameRatio * 0.001);

            this.mainPulse.Opacity -= (float)(fenvivik.GameBase.FrameRatio * 0.002);
            this.pulseGlow.Opacity -= (float)(fenvivik.GameBase.FrameRatio * 0.002);
        }
        else if (this.mainPulse.IsHovered() || this.scaleBoost < 0f)
        {
            this.scaleBoost = System.Math.Min(this.scaleBoost + (float)(0.012 * fenvivik.GameBase.FrameRatio), 0.1f);
        }
        else
        {
            this.scaleBoost = System.Math.Max(this.scaleBoost - (float)(0.012 * fenvivik.GameBase.FrameRatio), 0f);
        }

        // Sum of the left and right levels, each 0 to 32768. It stays at 32768 while no track is
        // playing.
        int num = 32768;
        float left;
        float right;
        if (TimingHelper.AudioTrack == null || !TimingHelper.AudioTrack.IsPlaying())
        {
            left = 0.5f;
            right = 0.5f;
        }
        else
        {
            try
            {
                // BASS packs the left level in the low word and the right level in the high word.
                // Each side maps to (2·level − 20000)/45536, clamped at 0, then halved: full level
                // 32768 gives 0.5, 21384 gives 0.25, and anything up to 10000 gives 0. A failed
                // read leaves 0.5 per side.
                int num2 = Un4seen.Bass.Bass.BASS_ChannelGetLevel(TimingHelper.AudioTrack.GetChannel());
                int num3 = Un4seen.Bass.Utils.LowWord32(num2);
                int num4 = Un4seen.Bass.Utils.HighWord32(num2);
                num = num3 + num4;
                left = System.Math.Min(1f, System.Math.Max(0f, (2 * num3 - 20000) / 45536f) / 2f);
                right = System.Math.Min(1f, System.Math.Max(0f, (2 * num4 - 20000) / 45536f) / 2f);
            }
            catch
            {
                left = 0.5f;
                right = 0.5f;
            }
        }

        this.UpdateSprites();
        bool flag = false;
        // When the music is paused, the side flashes fade out over 50 ms.
        if (TimingHelper.IsPaused())
        {
            this.leftFlash.FadeOut(50, EasingType.None, 0);
            this.rightFlash.FadeOut(50, EasingType.None, 0);
        }
        else if (TimingHelper.IsPlaying())
        {
            // Flashes fire during kiai, or on the first beat of a bar (BeatCount a multiple of the
            // time signature and above 0), and only when oje equals hq.Full. Every update that
            // meets these conditions replaces the earlier fades, starting from the sprite's
            // current opacity.
            if (TimingHelper.IsKiaiActive() || (TimingHelper.BeatCount % (int)TimingHelper.GetTimeSignature() == 0 && TimingHelper.BeatCount > 0))
            {
                if (fenvivik.GameBase.oje == hq.Full)
                {
                    // The fade length is the beat length but at least 300 ms: 500 ms at 120 BPM,
                    // and 300 ms at 240 BPM, where a beat lasts 250 ms.
                    int num5 = System.Math.Max(300, (int)TimingHelper.BeatLength());
                    // Hovering the logo plays a sample here and sets flag, so the per-beat sample
                    // further down is skipped in the same update.
                    if (this.mainPulse.IsHovered() && fenvivik.GameBase.IsActive)
                    {
                        TimingHelper.PlaySample(StringTable.Lookup(1402529953), TimingHelper.CurrentVolume, fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap);
                        flag = true;
                    }

                    // In kiai the logo flash jumps to 0.5 within 5 ms, then eases to 0 by the end
                    // of the fade length.
                    if (TimingHelper.IsKiaiActive())
                    {
                        this.flashSprite.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.FadeOutFilter ?? (BeatPulseBackdrop.DelegateCache.FadeOutFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesFlash)));
                        this.flashSprite.Transformations.Add(new Transformation(TransformType.Fade, this.flashSprite.Opacity, 0.5f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 5, EasingType.None));
                        this.flashSprite.Transformations.Add(new Transformation(TransformType.Fade, 0.5f, 0f, fenvivik.GameBase.Time + 5, fenvivik.GameBase.Time + num5, EasingType.In));
                    }

                    // Outside kiai both side flashes fire; in kiai they alternate, the left on
                    // even beats and the right on odd ones. Each jumps to its channel's level
                    // within 64 ms and then eases toward 0.
                    if (!TimingHelper.IsKiaiActive() || TimingHelper.BeatCount % 2 == 0)
                    {
                        this.leftFlash.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.FadeInFilter ?? (BeatPulseBackdrop.DelegateCache.FadeInFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesLeftFlash)));
                        this.leftFlash.Transformations.Add(new Transformation(TransformType.Fade, this.leftFlash.Opacity, left, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 64, EasingType.None));
                        this.leftFlash.Transformations.Add(new Transformation(TransformType.Fade, left, 0f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + num5, EasingType.In));
                    }

                    if (!TimingHelper.IsKiaiActive() || TimingHelper.BeatCount % 2 == 1)
                    {
                        this.rightFlash.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.HideFilter ?? (BeatPulseBackdrop.DelegateCache.HideFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesRightFlash)));
                        this.rightFlash.Transformations.Add(new Transformation(TransformType.Fade, this.rightFlash.Opacity, right, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 64, EasingType.None));
                        this.rightFlash.Transformations.Add(new Transformation(TransformType.Fade, right, 0f, fenvivik.GameBase.Time + 64, fenvivik.GameBase.Time + num5, EasingType.In));
                    }
                }
            }
        }

        // Because the tick moves by exactly 1000, an update that comes after a long stall catches
        // up by only one tick, and the rest follow on later updates.
        if (fenvivik.GameBase.Time - this.lastSecondTick >= 1000)
        {
            this.lastSecondTick += 1000;
            this.OnSecondElapsed();
        }

        if (fenvivik.GameBase.Time - this.lastRefreshTick >= 30000)
        {
            this.lastRefreshTick += 30000;
            this.OnPeriodicRefresh();
        }

        if (fenvivik.GameBase.IsWindowShown)
        {
            // Loudness target: 1 in kiai, otherwise 0.6 plus up to 0.4 as the summed level rises
            // from 30000 to 65536. A sum of 47768 gives 0.8, and 30000 or less gives 0.6.
            float num6 = TimingHelper.IsKiaiActive() ? 1f : (0.6f + System.Math.Min(1f, System.Math.Max(0f, (num - 30000) / 35536f)) * 0.4f);
            this.currentLevel = num / 65536f * TimingHelper.CurrentVolume / 100f;
            this.averageLevel = this.averageLevel * 0.9f + 0.1f * this.currentLevel;
            this.smoothedLoudness = this.smoothedLoudness * 0.8f + 0.2f * num6;
            if (num6 > this.peakLevel)
            {
                this.peakLevel = System.Math.Min(1f, this.peakLevel + 0.05f);
            }
            else
            {
                this.peakLevel = System.Math.Max(0f, this.peakLevel - 0.0007f);
            }

            // While the updater reports Updating, its status string is shown; afterwards the text
            // is cleared once.
            if (fenvivik.GameBase.UpdateState == fenvivik_common.Updater.UpdateStates.Updating)
            {
                if (this.updateText != null)
                {
                    this.updateText.SetText(fenvivik_common.Updater.CommonUpdater.GetStatusString(true));
                }
            }
            else if (this.updateText != null && this.updateText.GetText() != null)
            {
                this.updateText.SetText((string)null);
            }
        }

        // num8 becomes the time into the current beat and num9 the beat's length. beatIndex
        // restarts from 0 on every update, so a difference from num7 marks a new beat.
        int num7 = this.beatIndex;
        float num8 = 0f;
        int num9 = 0;
        this.beatIndex = 0;
        // During the intro the logo grows by 0.0008 per frame-ratio unit, from 0.6 to about 0.7
        // after 120 updates at ratio 1.
        if (this.introProgress < 0f)
        {
            if (this.introSprite != null)
            {
                this.introLogo.Scale += (float)(0.0008 * fenvivik.GameBase.FrameRatio);
            }
        }

        // While paused, whole seconds of game time serve as beats, so the logo keeps pulsing
        // without music.
        if (TimingHelper.IsPaused())
        {
            num8 = fenvivik.GameBase.Time % 1000;
            num9 = 1000;
            this.beatIndex = fenvivik.GameBase.Time / 1000;
        }
        else if (BeatmapManager.GetCurrent() != null && !TimingHelper.IsPaused() && TimingHelper.HasTiming() && TimingHelper.BeatTime() > 0.0)
        {
            // With timing data, the phase is taken one 60 fps frame ahead (FrameRatio × 16.67 ms)
            // and measured from the first beat offset. At CurrentTime 10000, FrameRatio 1, offset
            // 500 and beat length 500, that is 9516.67 ms, giving phase 16 and beat index 19. If
            // neither branch applies, phase and length stay 0 and beatIndex stays 0.
            num8 = (int)((TimingHelper.CurrentTime + fenvivik.GameBase.FrameRatio * 16.666666666666668 - TimingHelper.FirstBeatOffset()) % TimingHelper.BeatLength());
            this.beatIndex = (int)((TimingHelper.CurrentTime + fenvivik.GameBase.FrameRatio * 16.666666666666668 - TimingHelper.FirstBeatOffset()) / TimingHelper.BeatLength());
            num9 = (int)TimingHelper.BeatLength();
        }

        // On a new beat, hovering the logo plays a sample unless the bar sample already played in
        // this update. The sample is held back for the first 16 beats while the first timing point
        // is active.
        if (num7 != this.beatIndex)
        {
            if (this.mainPulse.IsHovered() && fenvivik.GameBase.IsActive)
            {
                if (TimingHelper.ActiveTimingPointIndex > 0 || this.beatIndex >= 16)
                {
                    if (!flag)
                    {
                        TimingHelper.PlaySample(StringTable.Lookup(1402529874), TimingHelper.CurrentVolume, fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap);
                    }
                }
            }

            this.OnBeat();
        }

        // f is 1 at the default baseScale. flag2 marks unpaused kiai, which lowers the glow peak,
        // makes the glow additive and raises the visualizer amplitude.
        float f = this.baseScale / 1.05f;
        bool flag2 = TimingHelper.IsKiaiActive() && !TimingHelper.IsPaused();
        if (TimingHelper.IsPlaying())
        {
            this.glowIntensity = this.smoothedLoudness;
        }

        // The pulse target mixes beat phase and loudness jump. num11 is the fraction of the beat
        // that has passed (0.5 with no beat), and num10 drops below 1 as currentLevel rises above
        // averageLevel. At the start of a beat with the level at average, the target is 1 − 0.5 =
        // 0.5; with the level 0.25 above average it is 0.75; late in a beat with no jump it nears
        // 0.
        float num10 = 1f - (this.currentLevel - this.averageLevel) / 0.5f;
        float num11 = (num9 > 0) ? (num8 / num9) : 0.5f;
        
        // num12 = 0.5^FrameRatio keeps the smoothing independent of frame rate: two updates at
        // ratio 1 and one update at ratio 2 both leave a quarter of the gap to the target.
        float num12 = (float)System.Math.Pow(0.5, fenvivik.GameBase.FrameRatio);
        float value = this.smoothedPulse * num12 + (float)FactorialTable.Clamp(1f - (num11 * 0.5f + num10 * 0.5f), 0f, 1f) * (1f - num12);
        num9 = 1;

        this.smoothedPulse = value;
        // The logo scale moves between baseScale + scaleBoost and 0.1·f above that, by the pulse
        // amount. The glow ranges from the logo's scale to 0.15·f beyond it, and its opacity peaks
        // at 0.4 (0.1 in kiai) times glowIntensity.
        this.mainPulse.Scale = FactorialTable.Interpolate(value, this.baseScale + 0.1f * f + this.scaleBoost, this.baseScale + this.scaleBoost, (float)num9);
        this.pulseGlow.Opacity = FactorialTable.Interpolate(value, flag2 ? 0.1f : 0.4f, 0f, (float)num9) * this.glowIntensity;
        this.pulseGlow.Scale = FactorialTable.Interpolate(value, this.mainPulse.Scale, this.mainPulse.Scale + 0.15f * f, (float)num9);
        this.pulseGlow.Additive = flag2;

        // The visualizer centres on the window middle, shifted by the logo offset and against the
        // background offset. Its radius is 159 per unit of logo scale, about 167 at 1.05.
        this.circleVisualizer.Origin = -this.backgroundManager.Velocity + this.mainPulse.Velocity + new Microsoft.Xna.Framework.Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), (float)(fenvivik.GameBase.Window.GetHeight() / 2));
        this.circleVisualizer.SetRadius(this.mainPulse.Scale * 159f);
        this.circleVisualizer.Amplitude = flag2 ? 1f : 0.7f;
        this.circleVisualizer.Pulse = f;
        this.circleVisualizer.Update();

        if (this.introProgress >= 0f)
        {
            this.visualizerOverlay.Update();
        }

        if (this.banner != null)
        {
            this.banner.Update();
        }

        base.Update();
    }

    // The modes the menu buttons lead to, top to bottom; each also has a key in OnKeyPressed.
    private static readonly fenvivik.FenvivikModes[] menuModes = new fenvivik.FenvivikModes[] { fenvivik.FenvivikModes.SelectPlay, fenvivik.FenvivikModes.SelectEdit, fenvivik.FenvivikModes.Lobby, fenvivik.FenvivikModes.OnlineSelection, fenvivik.FenvivikModes.Exit };

    /// <summary>
    /// Game time when the intro began; OnSecondElapsed ends the intro 2000 ms after this.
    /// </summary>
    private int introStartTime;

    private void LoadNewLayout()
    {
        // The overlay layer must exist before InitializeSprites adds the intro sprites to it.
        this.overlayManager = new SpriteManager2(true);
        this.LoadClassicLayout();
        // The logo is turned a quarter so the square placeholder reads as a diamond.
        this.mainPulse.Rotation = this.pulseGlow.Rotation = this.flashSprite.Rotation = (float)System.Math.PI / 4f;
    }

    /// <summary>
    /// A half-clear veil over the background layer, the pulsing logo with its glow and beat flash,
    /// and the two side flashes.
    /// </summary>
    private void LoadClassicLayout()
    {
        // Depths: the veil at 0, the side flashes at 0.3, then glow 0.49, logo 0.5 and flash 0.51,
        // so the glow sits behind the logo and its flash on top.
        this.panelBackground = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0f, true, BeatPulseBackdrop.darkColour, null) { Opacity = 0.5f };
        this.backgroundManager.Add(this.panelBackground);
        this.backgroundSprites.Add(this.panelBackground);

        this.mainPulse = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Centre, Anchor.Centre, Origin2.Game, new Microsoft.Xna.Framework.Vector2(-120f, 0f), 0.5f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 102, 170), null) { Size = new Microsoft.Xna.Framework.Vector2(160f, 160f) };
        // Clicking the logo does the same as choosing play.
        this.mainPulse.IsClickable = true;
        this.mainPulse.AddClickHandler(new System.EventHandler(this.OnLogoClicked));
        this.pulseGlow = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Centre, Anchor.Centre, Origin2.Game, this.mainPulse.Velocity, 0.49f, true, Microsoft.Xna.Framework.Graphics.Color.White, null) { Size = this.mainPulse.Size, Opacity = 0f };
        this.flashSprite = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Centre, Anchor.Centre, Origin2.Game, this.mainPulse.Velocity, 0.51f, true, Microsoft.Xna.Framework.Graphics.Color.White, null) { Size = this.mainPulse.Size, Opacity = 0f };
        this.foregroundManager.Add(this.pulseGlow);
        this.foregroundManager.Add(this.mainPulse);
        this.foregroundManager.Add(this.flashSprite);

        this.leftFlash = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.3f, true, Microsoft.Xna.Framework.Graphics.Color.White, null) { Opacity = 0f };
        this.rightFlash = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopRight, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.3f, true, Microsoft.Xna.Framework.Graphics.Color.White, null) { Opacity = 0f };
        this.backgroundManager.Add(this.leftFlash);
        this.backgroundManager.Add(this.rightFlash);
        // Sizes the veil and side flashes to the window now. It runs again from InitializeFlashes
        // once the backdrop flash exists.
        this.OnWindowEvent(null, null);
    }

    /// <summary>
    /// One button per menu mode, stacked beside the logo; clicking one changes to its mode.
    /// </summary>
    private void InitializeButtons()
    {
        // The stack is centred on the middle: five modes at 50 px spacing give y = −100, −50, 0,
        // 50, 100.
        float y = -(BeatPulseBackdrop.menuModes.Length - 1) * 25f;
        foreach (fenvivik.FenvivikModes mode in BeatPulseBackdrop.menuModes)
        {
            // Copied per iteration, so each click handler captures its own mode.
            fenvivik.FenvivikModes target = mode;
            Sprite button = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Centre, Anchor.CentreLeft, Origin2.Game, new Microsoft.Xna.Framework.Vector2(20f, y), 0.8f, true, BeatPulseBackdrop.mediumColour, target) { Size = new Microsoft.Xna.Framework.Vector2(220f, 40f) };
            button.IsClickable = true;
            button.HoverEffect = new Transformation(BeatPulseBackdrop.mediumColour, new Microsoft.Xna.Framework.Graphics.Color(100, 100, 100), 0, 100);
            button.AddClickHandler(new System.EventHandler(delegate { this.SelectMode(target); }));
            // The label shows the enum name and sits 12 px inside its 220 × 40 button at the same
            // height, one depth step above it.
            TextSprite label = new TextSprite(target.ToString(), 16f, new Microsoft.Xna.Framework.Vector2(32f, y), 0.81f, true, Microsoft.Xna.Framework.Graphics.Color.White) { Field = SpriteType.Centre, Origin = Anchor.CentreLeft };
            this.foregroundManager.Add(button);
            this.foregroundManager.Add(label);
            y += 50f;
        }
    }

    private void InitializeLabels()
    {
        // Status line in the top-right corner; updateText sits 475 px down with a bottom-right
        // origin, and footerText is in the top-left.
        this.statusText = new TextSprite(string.Empty, 12f, new Microsoft.Xna.Framework.Vector2(5f, 5f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White) { Field = SpriteType.TopRight, Origin = Anchor.TopRight };
        this.statusText.IsStatic = true;
        this.updateText = new TextSprite(string.Empty, 12f, new Microsoft.Xna.Framework.Vector2(5f, 475f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.LightGray) { Field = SpriteType.TopRight, Origin = Anchor.BottomRight };
        this.footerText = new TextSprite(string.Empty, 12f, new Microsoft.Xna.Framework.Vector2(5f, 5f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White) { Field = SpriteType.TopLeft, Origin = Anchor.TopLeft };
        this.foregroundManager.Add(this.statusText);
        this.foregroundManager.Add(this.updateText);
        this.foregroundManager.Add(this.footerText);
        // Fills the labels at once instead of waiting for the first one-second tick.
        this.OnGameStateChanged();
    }

    /// <summary>
    /// The first menu of a run starts behind a black intro with the logo growing in its middle;
    /// OnSecondElapsed lifts it after two seconds.
    /// </summary>
    private void InitializeSprites()
    {
        // Later instances and the classic layout skip the intro. A start value of −1 is raised to
        // 0, so the counter ramp and overlay drawing begin at once, while the classic start of 101
        // is left as it is.
        if (BeatPulseBackdrop.hasStarted || !BeatPulseBackdrop.UseNewLayout)
        {
            if (this.introProgress < 0f)
                this.introProgress = 0f;
            return;
        }

        BeatPulseBackdrop.hasStarted = true;
        this.introStartTime = fenvivik.GameBase.Time;
        // Black cover sized to the window at this moment, at depth 0.98 above all menu sprites,
        // with a copy of the logo at 0.99 that starts at scale 0.6.
        this.introBackground = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.98f, true, Microsoft.Xna.Framework.Graphics.Color.Black, null) { Size = new Microsoft.Xna.Framework.Vector2(fenvivik.GameBase.Window.Width, fenvivik.GameBase.Window.Height) };
        this.introLogo = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Centre, Anchor.Centre, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.99f, true, this.mainPulse.Tint, null) { Size = this.mainPulse.Size, Rotation = this.mainPulse.Rotation, Scale = 0.6f };
        // introSprite refers to the same logo; Update checks it before growing the logo.
        this.introSprite = this.introLogo;
        this.introSprites.Add(this.introBackground);
        this.introSprites.Add(this.introLogo);
        this.overlayManager.Add(this.introBackground);
        this.overlayManager.Add(this.introLogo);
        this.introLogo.FadeIn(500, EasingType.None, 0);
    }

    private void InitializeFlashes()
    {
        // Full-window white sprite at depth 0.31, above the side flashes; OnBeat flashes it
        // faintly on every beat.
        this.auxiliarySprite = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Microsoft.Xna.Framework.Vector2.Zero, 0.31f, true, Microsoft.Xna.Framework.Graphics.Color.White, null) { Opacity = 0f };
        this.backgroundManager.Add(this.auxiliarySprite);
        this.OnWindowEvent(null, null);
    }

    private void InitializeOverlays()
    {
        // Only the classic layout gets here without an overlay layer. Setting glowIntensity to 1
        // gives the glow full strength until music starts.
        if (this.overlayManager == null)
            this.overlayManager = new SpriteManager2(true);
        this.glowIntensity = 1f;
    }

    private void InitializeEvents()
    {
        // Both timers start now, so the first one-second and 30-second ticks come 1000 and 30000
        // ms later.
        this.lastSecondTick = fenvivik.GameBase.Time;
        this.lastRefreshTick = fenvivik.GameBase.Time;
        this.lastBeatmap = TimingHelper.AudioTrack?.Beatmap;
        this.isReady = true;
    }

    /// <summary>
    /// Exit asks first; every other mode is changed to straight away.
    /// </summary>
    private void SelectMode(fenvivik.FenvivikModes mode)
    {
        // Nothing happens while any FadeOverlay is open, whether the request came from a click or
        // a key.
        if (FadeOverlay.Open.Count > 0)
            return;
        if (mode == fenvivik.FenvivikModes.Exit)
            new ConfirmDialog(mode.ToString(), delegate { fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Exit, false); }, null);
        else
            fenvivik.GameBase.ChangeMode(mode, false);
    }

    private void OnLogoClicked(object sender, System.EventArgs e)
    {
        this.SelectMode(fenvivik.FenvivikModes.SelectPlay);
    }

    /// <summary>
    /// P, E, M and D pick the first four menu modes; Escape and Q ask to exit. Keys typed into a
    /// focused text box (the chat) are left to it.
    /// </summary>
    private bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Returns false without acting before Initialize finishes, while an overlay or the sidebar
        // is open, or while a text input has focus. Because an open sidebar blocks every key, O
        // can only open the sidebar here.
        if (!this.isReady || FadeOverlay.Open.Count > 0 || SidebarOverlay.IsOpen || InputState.focusedTextInput != null)
            return false;
        switch (key)
        {
            case Microsoft.Xna.Framework.Input.Keys.P:
                this.SelectMode(BeatPulseBackdrop.menuModes[0]);
                return true;
            case Microsoft.Xna.Framework.Input.Keys.E:
                this.SelectMode(BeatPulseBackdrop.menuModes[1]);
                return true;
            case Microsoft.Xna.Framework.Input.Keys.M:
                this.SelectMode(BeatPulseBackdrop.menuModes[2]);
                return true;
            case Microsoft.Xna.Framework.Input.Keys.D:
                this.SelectMode(BeatPulseBackdrop.menuModes[3]);
                return true;
            case Microsoft.Xna.Framework.Input.Keys.O:
                SidebarOverlay.Toggle();
                return true;
            case Microsoft.Xna.Framework.Input.Keys.Escape:
            case Microsoft.Xna.Framework.Input.Keys.Q:
                this.SelectMode(fenvivik.FenvivikModes.Exit);
                return true;
        }
        // Unhandled keys return false.
        return false;
    }

    private void OnJoystickKey(object sender, System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> keys)
    {
        // Each pressed key goes through the keyboard handling; its result is ignored.
        foreach (Microsoft.Xna.Framework.Input.Keys key in keys)
            this.OnKeyPressed(sender, key);
    }

    private void OnGameStateChanged()
    {
        // Shows the localised connection-lost text while the session is not ready, and nothing
        // otherwise; the footer shows LastSongTitle, or nothing when it is null. This runs on
        // state and slider-tick changes and on every one-second and 30-second tick.
        if (this.statusText != null)
            this.statusText.Text = BanchoSession.IsReady ? string.Empty : fenvivik_common.Helpers.LocalisationManager.GetString(fenvivik_common.Helpers.FenvivikString.Lobby_ConnectionLost);
        if (this.footerText != null)
            this.footerText.Text = BeatPulseBackdrop.LastSongTitle ?? string.Empty;
    }

    private void OnSessionChanged()
    {
        this.OnGameStateChanged();
    }

    private void OnSliderTicksChanged(object sender, System.EventArgs e)
    {
        this.OnGameStateChanged();
    }

    // Backdrop, beat flash and side flashes follow the window size.
    private void OnWindowEvent(object sender, System.EventArgs e)
    {
        Microsoft.Xna.Framework.Vector2 size = new Microsoft.Xna.Framework.Vector2(fenvivik.GameBase.Window.Width, fenvivik.GameBase.Window.Height);
        if (this.panelBackground != null)
            this.panelBackground.Size = size;
        if (this.auxiliarySprite != null)
            this.auxiliarySprite.Size = size;
        if (this.leftFlash != null)
        {
            // The side flashes are an eighth of the width and the full height, for example 160 ×
            // 720 in a 1280 × 720 window. rightFlash is set along with leftFlash because both are
            // created together.
            this.leftFlash.Size = new Microsoft.Xna.Framework.Vector2(size.X / 8f, size.Y);
            this.rightFlash.Size = this.leftFlash.Size;
        }
    }

    /// <summary>
    /// Ends the intro two seconds after it began and refreshes the labels.
    /// </summary>
    private void OnSecondElapsed()
    {
        // This is checked only on one-second ticks, so the intro ends on the first tick at least
        // 2000 ms after it began. Setting introProgress to 0 starts the counter ramp and the
        // foreground alpha drop.
        if (this.introProgress < 0f && fenvivik.GameBase.Time - this.introStartTime >= 2000)
        {
            foreach (Sprite s in this.introSprites)
                s.FadeOut(500, EasingType.None, 0);
            this.introProgress = 0f;
        }
        this.OnGameStateChanged();
    }

    private void OnPeriodicRefresh()
    {
        // Re-reads the track's beatmap, so the ducking in Update follows a track change within 30
        // seconds.
        this.lastBeatmap = TimingHelper.AudioTrack?.Beatmap;
        this.OnGameStateChanged();
    }

    // Each beat flashes the whole backdrop faintly.
    private void OnBeat()
    {
        // Clearing first keeps fades from piling up when beats come faster than 300 ms; each beat
        // restarts the flash at 0.06 opacity.
        this.auxiliarySprite.Transformations.Clear();
        this.auxiliarySprite.Transformations.Add(new Transformation(TransformType.Fade, 0.06f, 0f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 300, EasingType.Out));
    }

    private void OnHighlightStarted()
    {
        // Recording the time sets up the 500 ms gap that Update checks. The flash starts at 0.6
        // and eases out over 500 ms, replacing any fade already running.
        this.lastHighlightTime = fenvivik.GameBase.Time;
        this.flashSprite.Transformations.Clear();
        this.flashSprite.Transformations.Add(new Transformation(TransformType.Fade, 0.6f, 0f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 500, EasingType.Out));
    }

    // The glow and beat flash stay on the logo, and the foreground fades in as the intro ends.
    private void UpdateSprites()
    {
        this.pulseGlow.Velocity = this.mainPulse.Velocity;
        this.pulseGlow.Rotation = this.mainPulse.Rotation;
        this.flashSprite.Rotation = this.mainPulse.Rotation;
        // While the intro shows, the layer stays fully opaque; afterwards its alpha drops by 0.05
        // per update and reaches 0 after 20 updates.
        this.foregroundManager.Alpha = this.introProgress < 0f ? 1f : System.Math.Max(0f, this.foregroundManager.Alpha - 0.05f);
    }

    // The main menu is the screen while the game is in Menu mode.
    internal static bool IsActive()
    {
        return fenvivik.GameBase.Mode == fenvivik.FenvivikModes.Menu;
    }
}
