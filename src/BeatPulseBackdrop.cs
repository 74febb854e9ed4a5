internal sealed partial class BeatPulseBackdrop : ContainerComponent
{
    [System.Serializable]
    private sealed partial class DelegateCache
    {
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

    private bool isReady;

    private int lastSecondTick;

    private int lastRefreshTick;

    private readonly System.Collections.Generic.Dictionary<BeatPulseBackdrop.PlaybackState, System.Collections.Generic.List<Sprite>> spritesByState = new System.Collections.Generic.Dictionary<BeatPulseBackdrop.PlaybackState, System.Collections.Generic.List<Sprite>>();

    internal static bool UseNewLayout = true;

    private static bool hasStarted = false;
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

    private float scaleBoost;
    private CircleVisualizer circleVisualizer = new CircleVisualizer();

    private AudioVisualizerOverlay visualizerOverlay = new AudioVisualizerOverlay();

    private int beatIndex;

    private bool wasHighlighted;

    private int lastHighlightTime;
    private float peakLevel = 0.5f;
    private float smoothedLoudness = 0.5f;
    private float introProgress = BeatPulseBackdrop.UseNewLayout ? -1 : 101;

    private float smoothedPulse;

    private float glowIntensity;

    private float currentLevel;

    private float averageLevel;
    private BeatmapBoundComponent beatmapComponent = null;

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

    private System.Collections.Generic.List<Sprite> introSprites = new System.Collections.Generic.List<Sprite>();

    internal static string LastSongPath = null;

    internal static string LastSongTitle = null;

    internal static string LastSongArtist = null;

    private static readonly Microsoft.Xna.Framework.Graphics.Color darkColour = new Microsoft.Xna.Framework.Graphics.Color(40, 40, 40);

    private static readonly Microsoft.Xna.Framework.Graphics.Color mediumColour = new Microsoft.Xna.Framework.Graphics.Color(60, 60, 60);

    public static int ResolutionId = 2558;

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

    /// <summary>
    /// Each handler attached here has a matching detach in Dispose; add a new subscription in both
    /// places or it outlives this component.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (fenvivik.GameBase.ohp)
        {
            Player.ery = null;
        }

        ConfigBindings.EnableSliderTicks.ValueChanged += new System.EventHandler(this.OnSliderTicksChanged);
        InputState.ldm(false);
        KeyboardHandler.dgd(new KeyboardHandler.KeyPressFilter(this.OnKeyPressed));
        JoystickInputHandler.kwc(new JoystickInputHandler.KeyInputCallback(this.OnJoystickKey));
        fenvivik.GameBase.olm(new fenvivik_common.Helpers.VoidDelegate(this.OnGameStateChanged));

        // The background manager clamps its drawing to bounds because Update moves it each frame
        // by a velocity taken from the mouse position.
        this.backgroundManager = new SpriteManager2(true)
        {
            ClampToBounds = true
        };
        this.foregroundManager = new SpriteManager2(true);
        // The resume handler is created once and cached in DelegateCache, so every instance adds
        // the same delegate instance.
        fenvivik.GameBase.ojr.Add(BeatPulseBackdrop.DelegateCache.ResumeHandler ?? (BeatPulseBackdrop.DelegateCache.ResumeHandler = new fenvivik_common.Helpers.VoidDelegate(BeatPulseBackdrop.DelegateCache.Instance.HandleResume)), false);

        if (BeatPulseBackdrop.UseNewLayout)
        {
            this.LoadNewLayout();
        }
        else
        {
            this.LoadClassicLayout();
        }

        // These run after the layout has loaded, so the sprites that the layout creates exist
        // before buttons, labels and flashes are set up.
        this.InitializeButtons();
        this.InitializeLabels();
        this.InitializeSprites();
        this.InitializeFlashes();
        this.InitializeOverlays();
        this.InitializeEvents();
        fenvivik.GameBase.ohx.fzn = 1f;
    }

    /// <summary>
    /// Each unsubscribe builds a new delegate from the same instance method; that removes the
    /// earlier one because delegates to the same method and target compare equal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.exitCallback != null)
        {
            fenvivik.GameBase.ole -= this.exitCallback;
        }

        KeyboardHandler.dge(new KeyboardHandler.KeyPressFilter(this.OnKeyPressed));
        JoystickInputHandler.kwd(new JoystickInputHandler.KeyInputCallback(this.OnJoystickKey));
        fenvivik.GameBase.oli(new System.EventHandler(this.OnWindowEvent));
        fenvivik.GameBase.oln(new fenvivik_common.Helpers.VoidDelegate(this.OnGameStateChanged));
        BanchoSession.gqk(new fenvivik_common.Helpers.VoidDelegate(this.OnSessionChanged));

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

    /// <summary>
    /// Drawing order sets the layering: the background, then the circle visualizer, then the
    /// foreground, the intro-gated overlay and banner, and finally the overlay manager on top.
    /// </summary>
    public override void Draw()
    {
        this.backgroundManager.qwb();
        this.circleVisualizer.Draw();
        this.foregroundManager.qwb();
        if (this.introProgress >= 0f)
        {
            this.visualizerOverlay.Draw();
            if (this.banner != null)
            {
                this.banner.Draw();
            }
        }

        if (this.overlayManager != null)
        {
            this.overlayManager.qwb();
        }

        base.Draw();
    }

    /// <summary>
    /// Update assumes mainPulse, pulseGlow, flashSprite and both flash sprites already exist, so
    /// the layout loaded in Initialize has to create them.
    /// </summary>
    public override void Update()
    {
        if (this.introProgress > 100f && !fenvivik.GameBase.ohp)
        {
            if (ConfigBindings.EnableLowPerformance)
            {
                // The mouse offset from the screen centre becomes a parallax velocity. It is
                // divided by the scale factor and by 60 so the drift stays small.
                float vector2X = InputState.mouseDelta.X - fenvivik.GameBase.oiy.dfp / 2;
                float vector2Y = InputState.mouseDelta.Y - fenvivik.GameBase.oiy.dfq / 2;
                this.backgroundManager.Velocity = new Microsoft.Xna.Framework.Vector2(vector2X, vector2Y) / fenvivik.GameBase.oiy.qoj() / 60f;
            }
            else
            {
                this.backgroundManager.Velocity = Microsoft.Xna.Framework.Vector2.Zero;
            }
        }

        // introProgress below 0 means the intro is still running, and above 100 means it has
        // finished; the 5-per-frame step only runs in between.
        if (this.introProgress <= 100f && fenvivik.GameBase.oje != hq.Disabled)
        {
            if (this.introProgress >= 0f)
            {
                if (fenvivik.GameBase.ogp && fenvivik.GameBase.ogz > 1000)
                {
                    this.introProgress += 5f;
                }
            }
        }

        if (!fenvivik.GameBase.ogf.IsActive && TimingHelper.ieb > 40)
        {
            // The volume eases down by 5 per frame while the window is inactive, and stops once it
            // reaches 40. This only happens while the same beatmap is still playing.
            if ((object)this.lastBeatmap == (object)TimingHelper.idd?.Beatmap)
            {
                TimingHelper.ier(TimingHelper.ieb - 5, true);
            }
        }

        this.flashSprite.Velocity = this.mainPulse.Velocity;
        this.flashSprite.Scale = this.mainPulse.Scale;

        if (this.wasHighlighted != TimingHelper.qzy())
        {
            this.wasHighlighted = TimingHelper.qzy();

            if (this.wasHighlighted)
            {
                if (this.lastHighlightTime == 0 || fenvivik.GameBase.ogz - this.lastHighlightTime > 500)
                {
                    if (System.Math.Abs(TimingHelper.ico - TimingHelper.qzu().kki) < 500.0)
                    {
                        this.OnHighlightStarted();
                    }
                }
            }
        }

        if (fenvivik.GameBase.ojf == fenvivik.FenvivikModes.Exit)
        {
            // On exit the logo spins and fades according to the frame delta, and the scale boost
            // is set outright rather than eased.
            this.scaleBoost = (float)(fenvivik.GameBase.oge * 0.0001);
            this.mainPulse.Rotation += (float)(fenvivik.GameBase.oge * 0.001);
            this.pulseGlow.Rotation += (float)(fenvivik.GameBase.oge * 0.001);

            this.mainPulse.Opacity -= (float)(fenvivik.GameBase.oge * 0.002);
            this.pulseGlow.Opacity -= (float)(fenvivik.GameBase.oge * 0.002);
        }
        else if (this.mainPulse.__n1bdc83b54f5a7244f8952a99() || this.scaleBoost < 0f)
        {
            // The scale boost eases toward 0.1 by 0.012 per delta unit while hovered, or while it
            // is still negative, and otherwise eases back to 0.
            this.scaleBoost = System.Math.Min(this.scaleBoost + (float)(0.012 * fenvivik.GameBase.oge), 0.1f);
        }
        else
        {
            this.scaleBoost = System.Math.Max(this.scaleBoost - (float)(0.012 * fenvivik.GameBase.oge), 0f);
        }

        // The default of 32768 is half of the 65536 combined two-channel peak, so loudness reads
        // as mid-level when nothing is playing.
        int num = 32768;
        float left;
        float right;
        if (TimingHelper.idd == null || TimingHelper.idd.__ne0754f509bc14780a4e024f9())
        {
            left = 0.5f;
            right = 0.5f;
        }
        else
        {
            try
            {
                // BASS packs the left level into the low word and the right into the high word,
                // each in the range 0 to 32768.
                int num2 = Un4seen.Bass.Bass.BASS_ChannelGetLevel(TimingHelper.idd.gbm());
                int num3 = Un4seen.Bass.Utils.LowWord32(num2);
                int num4 = Un4seen.Bass.Utils.HighWord32(num2);
                num = num3 + num4;
                // This maps a channel level to a flash opacity from 0 to 0.5. For example, 32768
                // gives (65536-20000)/45536/2 = 0.5, and anything at or below 10000 gives 0.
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
        if (TimingHelper.ies())
        {
            this.leftFlash.nib(50, EasingType.None, 0);
            this.rightFlash.nib(50, EasingType.None, 0);
        }
        else if (TimingHelper.iel)
        {
            if (TimingHelper.qzy() || (TimingHelper.iej % (int)TimingHelper.qzj() == 0 && TimingHelper.iej > 0))
            {
                if (fenvivik.GameBase.oje == hq.Full)
                {
                    // The flash fade-out lasts at least 300 ms, even when the beat length is
                    // shorter.
                    int num5 = System.Math.Max(300, (int)TimingHelper.qzv());
                    if (this.mainPulse.__n1bdc83b54f5a7244f8952a99() && fenvivik.GameBase.ogf.IsActive)
                    {
                        // Setting flag records that this beat already played the hover sound, so
                        // the beat handler further down does not play a second one.
                        TimingHelper.ier(StringTable.Lookup(1402529953), TimingHelper.ieb, fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap);
                        flag = true;
                    }

                    if (TimingHelper.qzy())
                    {
                        this.flashSprite.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.FadeOutFilter ?? (BeatPulseBackdrop.DelegateCache.FadeOutFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesFlash)));
                        this.flashSprite.Transformations.Add(new Transformation(TransformType.Fade, this.flashSprite.Opacity, 0.5f, fenvivik.GameBase.ogz, fenvivik.GameBase.ogz + 5, EasingType.None));
                        this.flashSprite.Transformations.Add(new Transformation(TransformType.Fade, 0.5f, 0f, fenvivik.GameBase.ogz + 5, fenvivik.GameBase.ogz + num5, EasingType.In));
                    }

                    // While highlighted, the left flash fires only on even beats and the right
                    // flash only on odd beats, so the two alternate; otherwise both fire together.
                    if (!TimingHelper.qzy() || TimingHelper.iej % 2 == 0)
                    {
                        this.leftFlash.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.FadeInFilter ?? (BeatPulseBackdrop.DelegateCache.FadeInFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesLeftFlash)));
                        this.leftFlash.Transformations.Add(new Transformation(TransformType.Fade, this.leftFlash.Opacity, left, fenvivik.GameBase.ogz, fenvivik.GameBase.ogz + 64, EasingType.None));
                        this.leftFlash.Transformations.Add(new Transformation(TransformType.Fade, left, 0f, fenvivik.GameBase.ogz, fenvivik.GameBase.ogz + num5, EasingType.In));
                    }

                    if (!TimingHelper.qzy() || TimingHelper.iej % 2 == 1)
                    {
                        this.rightFlash.Transformations.RemoveAll(BeatPulseBackdrop.DelegateCache.HideFilter ?? (BeatPulseBackdrop.DelegateCache.HideFilter = new System.Predicate<Transformation>(BeatPulseBackdrop.DelegateCache.Instance.MatchesRightFlash)));
                        this.rightFlash.Transformations.Add(new Transformation(TransformType.Fade, this.rightFlash.Opacity, right, fenvivik.GameBase.ogz, fenvivik.GameBase.ogz + 64, EasingType.None));
                        this.rightFlash.Transformations.Add(new Transformation(TransformType.Fade, right, 0f, fenvivik.GameBase.ogz + 64, fenvivik.GameBase.ogz + num5, EasingType.In));
                    }
                }
            }
        }

        // The tick timestamps advance by fixed steps instead of being reset to now, so a slow
        // frame still keeps a steady 1 s and 30 s cadence.
        if (fenvivik.GameBase.ogz - this.lastSecondTick >= 1000)
        {
            this.lastSecondTick += 1000;
            this.OnSecondElapsed();
        }

        if (fenvivik.GameBase.ogz - this.lastRefreshTick >= 30000)
        {
            this.lastRefreshTick += 30000;
            this.OnPeriodicRefresh();
        }

        if (fenvivik.GameBase.ogp)
        {
            // Loudness maps onto 0.6 to 1.0 across the combined levels 30000 to 65536, and is
            // pinned at 1 while highlighted.
            float num6 = TimingHelper.qzy() ? 1f : (0.6f + System.Math.Min(1f, System.Math.Max(0f, (num - 30000) / 35536f)) * 0.4f);
            // The current level is the combined peak scaled by the volume percentage. It is
            // smoothed with a 0.1 weight, and loudness is smoothed with a 0.2 weight.
            this.currentLevel = num / 65536f * TimingHelper.ieb / 100f;
            this.averageLevel = this.averageLevel * 0.9f + 0.1f * this.currentLevel;
            this.smoothedLoudness = this.smoothedLoudness * 0.8f + 0.2f * num6;
            if (num6 > this.peakLevel)
            {
                // The peak rises quickly, by 0.05 per frame, and decays slowly, by 0.0007 per
                // frame, and it stays within 0 to 1.
                this.peakLevel = System.Math.Min(1f, this.peakLevel + 0.05f);
            }
            else
            {
                this.peakLevel = System.Math.Max(0f, this.peakLevel - 0.0007f);
            }

            if (fenvivik.GameBase.olc == fenvivik_common.Updater.UpdateStates.Updating)
            {
                if (this.updateText != null)
                {
                    this.updateText.__n7afbaa3b12fb82fa972bfbd4(fenvivik_common.Updater.CommonUpdater.GetStatusString(true));
                }
            }
            else if (this.updateText != null && this.updateText.__n7afbaa3b12fb82fa972bfbd4() != null)
            {
                this.updateText.__n7afbaa3b12fb82fa972bfbd4((string)null);
            }
        }

        int num7 = this.beatIndex;
        float num8 = 0f;
        int num9 = 0;
        this.beatIndex = 0;
        if (this.introProgress < 0f)
        {
            if (this.introSprite != null)
            {
                this.introLogo.Scale += (float)(0.0008 * fenvivik.GameBase.oge);
            }
        }

        if (TimingHelper.ies())
        {
            // Without timing points there is a fixed 1000 ms pseudo-beat driven by the game clock.
            num8 = fenvivik.GameBase.ogz % 1000;
            num9 = 1000;
            this.beatIndex = fenvivik.GameBase.ogz / 1000;
        }
        else if (BeatmapManager.qun() != null && !TimingHelper.ies() && TimingHelper.rad() && TimingHelper.qzn() > 0.0)
        {
            // Adding delta × 16.67 ms (one 60 fps frame per unit) looks slightly ahead of the
            // audio clock, so the pulse does not lag behind the beat.
            num8 = (int)((TimingHelper.ico + fenvivik.GameBase.oge * 16.666666666666668 - TimingHelper.qzz()) % TimingHelper.qzv());
            this.beatIndex = (int)((TimingHelper.ico + fenvivik.GameBase.oge * 16.666666666666668 - TimingHelper.qzz()) / TimingHelper.qzv());
            num9 = (int)TimingHelper.qzv();
        }

        if (num7 != this.beatIndex)
        {
            if (this.mainPulse.__n1bdc83b54f5a7244f8952a99() && fenvivik.GameBase.ogf.IsActive)
            {
                // The beat sound is skipped during the first 16 beats unless the other condition
                // is positive; flag prevents it from doubling with the sound played earlier in
                // this frame.
                if (TimingHelper.iem > 0 || this.beatIndex >= 16)
                {
                    if (!flag)
                    {
                        TimingHelper.ier(StringTable.Lookup(1402529874), TimingHelper.ieb, fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap);
                    }
                }
            }

            this.OnBeat();
        }

        float f = this.baseScale / 1.05f;
        bool flag2 = TimingHelper.qzy() && !TimingHelper.ies();
        if (TimingHelper.iel)
        {
            this.glowIntensity = this.smoothedLoudness;
        }

        // The pulse target mixes the beat phase with how much louder the current level is than the
        // average. A level 0.5 above the average drives this term to 0.
        float num10 = 1f - (this.currentLevel - this.averageLevel) / 0.5f;
        float num11 = (num9 > 0) ? (num8 / num9) : 0.5f;
        
        // The blend factor is 0.5 raised to the power of the delta, so smoothing halves the gap
        // per delta unit whatever the frame rate.
        float num12 = (float)System.Math.Pow(0.5, fenvivik.GameBase.oge);
        float value = this.smoothedPulse * num12 + (float)FactorialTable.ctj(1f - (num11 * 0.5f + num10 * 0.5f), 0f, 1f) * (1f - num12);
        num9 = 1;

        this.smoothedPulse = value;
        this.mainPulse.Scale = FactorialTable.cti(value, this.baseScale + 0.1f * f + this.scaleBoost, this.baseScale + this.scaleBoost, (float)num9);
        this.pulseGlow.Opacity = FactorialTable.cti(value, flag2 ? 0.1f : 0.4f, 0f, (float)num9) * this.glowIntensity;
        this.pulseGlow.Scale = FactorialTable.cti(value, this.mainPulse.Scale, this.mainPulse.Scale + 0.15f * f, (float)num9);
        this.pulseGlow.gzh = flag2;

        // The visualizer follows the logo's drift, minus the parallax offset, around the screen
        // centre.
        this.circleVisualizer.Origin = -this.backgroundManager.Velocity + this.mainPulse.Velocity + new Microsoft.Xna.Framework.Vector2((float)(fenvivik.GameBase.oiy.dfs() / 2), (float)(fenvivik.GameBase.oiy.dft() / 2));
        // 159 relates the visualizer radius to the logo scale.
        this.circleVisualizer.buu(this.mainPulse.Scale * 159f);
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
}
