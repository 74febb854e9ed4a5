/*
 * Holds the game's settings as static bindable fields and keeps them in step with a plain "key =
 * value" config file. The static constructor runs Load. Load uses reflection to create each field
 * whose type is a ValueChangedObservable with its default, records it in Registry under the field
 * name, and overlays values read from the file. It then hooks every binding so that any change
 * rewrites the whole file through Save. File keys that match no binding wait in PendingSettings
 * until Register adds a binding of that name, and are written back on every save so they survive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using fenvivik.Helpers;
using fenvivik.GameModes.Play.Components;
using fenvivik.GameModes.Select;
using fenvivik.GameModes.Options;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Online.Social;
using fenvivik.Input;
using fenvivik.Dormelia.Cheats;
using fenvivik_common.Helpers;
using fenvivik_common.Updater;

internal static partial class ConfigBindings
{
    /// <summary>
    /// Maps a config key to its binding object. Load fills it from the fields and Register adds to
    /// it. Save writes one line per entry.
    /// </summary>
    internal static readonly Dictionary<String, Object> Registry = new();

    internal static BindableBool ShowHitErrorMeter;
    internal static Bindable<ProgressBarTypes> ProgressBarStyle;

    internal static Bindable<String> SelectedSkinName;

    internal static BindableBool EnableMusicPreview;
    internal static BindableBool EnableBackgroundDim;
    internal static BindableBool EnableStoryboards;
    internal static BindableBool EnableVideo;
    internal static BindableBool EnableHitSounds;
    internal static BindableBool EnableCursorRipple;
    internal static BindableBool EnableComboBurst;
    internal static BindableBool EnableFollowPoints;
    internal static BindableBool EnableSnakingSliders;
    internal static Bindable<WindowResolutionMode> ResolutionMode;
    internal static BindableBool EnableVsync;
    internal static BindableBool EnableFullscreen;
    internal static BindableBool EnableFpsCounter;
    internal static BindableBool EnableKeyOverlay;
    internal static BindableBool EnableScoreMeter;
    internal static BindableBool EnableLetterboxing;
    internal static BindableBool EnableHudScaling;
    internal static BindableBool EnableSampleOverrides;
    internal static BindableBool EnableUnicodeNames;
    internal static BindableBool EnableCustomCursor;
    internal static BindableBool EnableHighResolutionAudio;
    internal static BindableBool EnableDistanceSnap;
    internal static BindableBool EnableGridSnap;
    internal static BindableBool EnableAutoplayMode;
    internal static BindableBool EnableSpectatorMode;
    internal static BindableBool EnableBreakOverlay;
    internal static BindableBool EnableReplayRecording;
    internal static BindableBool EnableMouseWheel;
    internal static BindableBool EnableTouchInput;
    internal static BindableBool EnableCursorRotation;
    internal static BindableBool EnableParticleEffects;
    internal static BindableBool EnableDebugOverlay;
    internal static BindableBool EnableTooltips;
    internal static BindableBool EnableSliderBallFlip;
    internal static BindableBool EnableHitLighting;
    internal static BindableBool EnableSongPreviewLoop;
    internal static BindableBool EnableUpdateChecks;
    internal static BindableBool EnableAnnouncements;
    internal static BindableBool EnableRankingAnimations;
    internal static BindableBool EnableMenuMusic;
    internal static BindableBool EnableKeyboardNavigation;
    internal static BindableBool EnableSmoothScrolling;
    internal static BindableBool EnableIgnoreBeatmapSkins;
    internal static BindableBool EnableSkinBlending;
    internal static BindableBool EnableIconTransitions;
    internal static BindableBool EnableBlurEffects;
    internal static BindableBool EnableSeekPreview;
    internal static BindableBool EnableConfirmExit;
    internal static BindableBool EnableSoundEffects;
    internal static BindableBool EnableDetailedTimings;
    internal static BindableBool EnableScoreNotifications;
    internal static BindableBool EnableNameTags;
    internal static BindableBool EnableRetryAnimation;
    internal static BindableBool EnableWarnings;
    internal static BindableBool EnableBgVideo;
    internal static BindableBool EnableEnhancedSliders;
    internal static BindableBool EnableCatchUp;
    internal static BindableBool EnableFadeTransitions;
    internal static BindableBool EnableStarRatings;
    internal static BindableBool EnableLowPerformance;
    internal static BindableBool EnableFrameStabilizer;
    internal static BindableBool EnableMultiplayerChat;
    internal static BindableBool EnableSkipIntro;
    internal static BindableBool EnableAutoSave;
    internal static BindableBool EnableLegacyScoring;
    internal static BindableBool EnableCompactMode;
    internal static BindableBool EnableSafeMode;
    internal static BindableBool EnableTouchpadScroll;
    internal static BindableBool EnableDownloadNotifications;
    internal static BindableBool EnableQuickRetry;
    internal static BindableInt MasterVolume;
    internal static BindableBool EnableMusicDucking;
    internal static BindableBool EnableSubtitles;
    internal static BindableBool EnableReplayPlayback;
    internal static BindableBool EnableRawInput;
    internal static BindableInt MusicVolume;
    internal static BindableInt EffectsVolume;
    internal static BindableDouble BackgroundDim;
    internal static BindableDouble CursorScale;
    internal static Bindable<String> UserName;
    internal static Bindable<String> ServerUrl;
    internal static BindableInt WindowWidth;
    internal static BindableInt WindowHeight;
    internal static BindableInt MaxFrameRate;
    internal static BindableInt ScreenOffsetX;
    internal static BindableInt ScreenOffsetY;
    internal static BindableInt ScoreboardLimit;
    internal static BindableInt LeaderboardRows;
    internal static BindableInt CacheSizeMb;
    internal static BindableInt ThreadCount;
    internal static BindableInt AvatarSize;
    internal static BindableBool EnableAvatars;
    internal static BindableBool EnableAutoDownload;
    internal static BindableInt BeatmapSortIndex;
    internal static BindableInt PreviewDelayMs;
    internal static BindableInt ChatHistoryLength;
    internal static BindableBool EnableChatTimestamps;
    internal static BindableInt LastPlayedPage;
    internal static BindableInt ScrollSpeed;
    internal static Bindable<fenvivik_common.ImageFileFormat> ScreenshotFormat;
    internal static BindableInt ScreenshotQuality;
    internal static BindableInt NotificationDuration;
    internal static BindableInt BufferSize;
    internal static BindableInt LatencyOffset;
    internal static Bindable<RankingType> RankingView;
    internal static Bindable<fenvivik_common.ScaleMode> ScaleModeSetting;
    internal static Bindable<ScoreMeterType> ScoreMeterStyle;
    internal static BindableBool EnableLegacyMods;
    internal static BindableBool EnableAutoRetry;
    internal static BindableBool EnableSongSelectPreview;
    internal static BindableBool EnableTabbedMenus;
    internal static BindableBool EnableRotateMenu;
    internal static BindableBool EnableNightMode;
    internal static BindableBool EnableLargeCursor;
    internal static BindableBool EnableSimpleUi;
    internal static Bindable<String> ProfileName;
    internal static Bindable<String> ProfileAvatarUrl;
    internal static Bindable<String> SkinFolder;
    internal static Bindable<String> BeatmapFolder;
    internal static Bindable<String> ReplayFolder;
    internal static Bindable<String> ScreenshotFolder;
    internal static Bindable<String> LogFolder;
    internal static Bindable<String> CacheFolder;
    internal static Bindable<String> LanguageCode;
    internal static Bindable<String> ProxyHost;
    internal static Bindable<String> ProxyUser;
    internal static Bindable<String> ProxyPassKey;
    internal static Bindable<String> ServerRegion;
    internal static Bindable<String> ThemeName;
    internal static Bindable<String> FontName;
    /// <summary>
    /// A plain string rather than a binding, so Load skips it and it is never written to the file.
    /// </summary>
    internal static String CurrentPlayerName;
    internal static Bindable<String> LastBeatmapHash;
    internal static Bindable<UserFilterType> UserFilter;
    internal static Bindable<UserSortMode> UserSortOrder;
    internal static BindableBool EnableFriendsOnly;
    internal static Bindable<ConfineMouseMode> MouseConfineMode;
    internal static Bindable<TreeGroupMode> TreeGroupSetting;
    internal static Bindable<TreeSortMode> TreeSortSetting;
    internal static BindableDouble ZoomLevel;
    internal static BindableBool EnableDrawGrid;
    internal static BindableBool EnableSmoothCursor;
    public static Bindable<ReleaseStream> ReleaseChannel;
    public static BindableBool EnableAutoUpdate;
    public static BindableBool EnablePrereleaseUpdates;
    internal static BindableInt UpdateCheckInterval;
    public static BindableBool EnableUpdateNotifications;
    internal static Bindable<fenvivik.FrameSync> FrameSyncMode;
    internal static BindableBool EnableFrameLimiter;
    internal static BindableDouble ParallaxStrength;
    internal static BindableDouble HudOpacity;
    internal static BindableBool EnableComboColors;
    internal static BindableInt ComboColorCount;
    internal static BindableInt StoryboardDetail;
    internal static BindableBool EnableBackgroundBlur;
    internal static Bindable<String> SkinRootPath;
    internal static Bindable<String> DownloadFolder;
    internal static BindableBool EnableHitCircleNumbers;
    internal static BindableBool EnableSliderTicks;
    internal static Bindable<DebugSelector> DebugSelectorMode;
    internal static BindableBool DebugShowHitboxes;
    internal static BindableBool DebugShowFrameGraph;
    internal static BindableBool DebugLogInput;
    internal static BindableBool DebugShowTimingBars;
    internal static BindableBool DebugDrawBorders;
    internal static BindableBool DebugShowObjectIds;
    internal static BindableBool DebugSkipLoading;
    internal static BindableBool DebugForceLowDetail;
    internal static BindableBool DebugHideHud;
    internal static BindableBool DebugRecordFrames;
    internal static BindableBool DebugLogNetwork;
    internal static BindableBool DebugTraceAudio;
    internal static BindableBool DebugShowBoundingBoxes;
    internal static BindableBool DebugDisableCulling;
    internal static BindableBool DebugShowProfiler;
    internal static BindableBool DebugLogRendering;
    internal static BindableBool DebugShowMemory;
    internal static BindableBool DebugFreezeTime;
    internal static BindableBool DebugShowCursorTrail;
    internal static BindableBool DebugInvertMouse;
    internal static BindableBool DebugSimulateLag;
    internal static Bindable<fenvivik.GameModes.Options.TriangleColorStyle> TriangleColorStyle;
    internal static BindableBool EnableTriangleBackground;
    internal static BindableBool EnableTriangleParallax;
    internal static BindableBool EnableTriangleAnimation;
    internal static BindableBool EnableTriangleGlow;
    internal static BindableBool EnableTrianglePulse;
    internal static BindableBool EnableTriangleShadow;
    internal static BindableBool EnableTriangleFade;
    internal static BindableBool EnableTriangleBorders;
    internal static BindableBool EnableTriangleDebug;
    internal static Bindable<Shade> BackgroundShade;
    internal static Bindable<Shade> ForegroundShade;
    internal static Bindable<CursorTrail> CursorTrailStyle;
    internal static BindableBool EnableCursorSmoothing;
    internal static BindableBool EnableCursorShadow;
    internal static BindableBool EnableCursorTrailFade;
    internal static BindableDouble CursorSizeFactor;
    internal static Bindable<InputPollingRate> PollingRate;
    internal static BindableBool EnableRawMouse;
    internal static string[] SupportedLanguages = ScreenManager.MenuKeys;
    internal static Bindable<FrameProfiler.GameScreen> ActiveLayout;
    /// <summary>
    /// Entries are KeyValuePair&lt;string, string&gt; values stored as objects, so Register and
    /// Save cast them back.
    /// </summary>
    internal static List<Object> PendingSettings = new();

    /// <summary>
    /// Static field initialisers, including Registry, PendingSettings and defaults, run before this
    /// body, so Load can use them. The first access to the class triggers the load.
    /// </summary>
    static ConfigBindings()
    {
        Load();
    }

    /// <summary>
    /// With no base directory this is just "fenvivik.cfg", resolved against the current working
    /// directory.
    /// </summary>
    internal static string ConfigFilename => Path.Combine(ConfigManagerCompact.BaseDirectory ?? string.Empty, @"fenvivik.cfg");

    /// <summary>
    /// Keys come from nameof, so they follow field renames. Each value's runtime type picks the
    /// binding constructor used in Load, which is why BackgroundDim is written as 30d rather than
    /// 30 for its double binding. Fields not listed get a per-type fallback.
    /// </summary>
    static readonly Dictionary<String, Object> defaults = new()
    {
        [nameof(EnableBgVideo)] = true, [nameof(EnableWarnings)] = true, [nameof(EnableHitSounds)] = true,
        [nameof(EnableMusicPreview)] = true, [nameof(EnableStoryboards)] = true, [nameof(EnableVideo)] = true,
        [nameof(EnableMenuMusic)] = true, [nameof(EnableSoundEffects)] = true, [nameof(EnableUpdateChecks)] = true,
        [nameof(EnableCustomCursor)] = true, [nameof(EnableTooltips)] = true, [nameof(EnableMouseWheel)] = true,
        [nameof(MasterVolume)] = 80, [nameof(MusicVolume)] = 80, [nameof(EffectsVolume)] = 80,
        [nameof(ScreenOffsetX)] = 1, [nameof(BackgroundDim)] = 30d, [nameof(CursorScale)] = 1d, [nameof(CursorSizeFactor)] = 1d,
        [nameof(ZoomLevel)] = 1d, [nameof(HudOpacity)] = 1d, [nameof(ParallaxStrength)] = 1d,
        [nameof(LastPlayedPage)] = 1024, [nameof(CacheSizeMb)] = 768, [nameof(ScrollSpeed)] = 1920, [nameof(ThreadCount)] = 1080,
        [nameof(WindowWidth)] = 1024, [nameof(WindowHeight)] = 768, [nameof(MaxFrameRate)] = 240,
        [nameof(ScoreboardLimit)] = 50, [nameof(ScreenshotQuality)] = 90, [nameof(NotificationDuration)] = 5000,
        [nameof(PreviewDelayMs)] = 500, [nameof(ChatHistoryLength)] = 100, [nameof(BufferSize)] = 1024,
        [nameof(ReleaseChannel)] = ReleaseStream.Stable, [nameof(FrameSyncMode)] = fenvivik.FrameSync.Limit120,
        [nameof(ServerUrl)] = @"http://127.0.0.1:13380", [nameof(ServerRegion)] = @"127.0.0.1:13381",
    };

    /// <summary>
    /// Creates every binding with its default, reads the config file over it, and saves again after
    /// each change.
    /// </summary>
    internal static void Load()
    {
        foreach (FieldInfo f in typeof(ConfigBindings).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        {
            // Skips fields that are not bindings, such as Registry, PendingSettings,
            // CurrentPlayerName and SupportedLanguages.
            if (!typeof(fenvivik.Helpers.ValueChangedObservable).IsAssignableFrom(f.FieldType))
                continue;
            Type t = f.FieldType;
            // Fallbacks are false for bool bindings, 0 for int, 0.0 for double and an empty string
            // for string bindings. Every other type, such as an enum binding, gets null and so is
            // built with its parameterless constructor.
            if (!defaults.TryGetValue(f.Name, out object def))
                def = t == typeof(BindableBool) ? false : t == typeof(BindableInt) ? 0 : t == typeof(BindableDouble) ? 0d : t == typeof(Bindable<string>) ? string.Empty : null;
            object b = def == null ? Activator.CreateInstance(t) : Activator.CreateInstance(t, def);
            // Records the binding's starting value as its default, so the default matches whatever
            // the constructor received.
            SetDefault(b, GetValue(b));
            f.SetValue(null, b);
            // Keying by field name makes the names in the file the same as the C# field names.
            Registry[f.Name] = b;
        }
        // A percentage; the polygon dialog also scales its distance bar by this limit.
        BackgroundDim.MaxLimit = 100;
        // Volumes are percentages too, shown as sliders.
        MasterVolume.MinLimit = MusicVolume.MinLimit = EffectsVolume.MinLimit = 0;
        MasterVolume.MaxLimit = MusicVolume.MaxLimit = EffectsVolume.MaxLimit = 100;

        // Loading again (the game start reloads) reads the file afresh, so nothing is kept pending twice.
        PendingSettings.Clear();
        if (File.Exists(ConfigFilename))
            foreach (string line in File.ReadAllLines(ConfigFilename))
            {
                int eq = line.IndexOf('=');
                if (eq < 0 || line.StartsWith(@"#"))
                    continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                // When a known key appears twice, the later line wins. An unknown key is kept as
                // text for a later Register call.
                if (Registry.TryGetValue(key, out object b))
                    SetFromString(b, value);
                else
                    PendingSettings.Add(new KeyValuePair<string, string>(key, value));
            }

        // Handlers are attached only after the file has been read, so applying the file's values
        // does not trigger a save for each line.
        foreach (object b in Registry.Values)
            Watch(b);
        // Runs last, once the bindings hold their loaded values.
        TimingHelper.WatchVolumes();
    }

    /// <summary>
    /// Registers a binding made elsewhere (e.g. a key binding) so that it is read from and saved to
    /// the config file under this name.
    /// </summary>
    internal static void Register(string name, object binding)
    {
        Registry[name] = binding;
        // Replaces any binding already registered under the name. The first pending value with
        // that key is applied before Watch attaches, so applying it does not save. It is then
        // removed from the pending list so it is not written twice.
        int i = PendingSettings.FindIndex(p => ((KeyValuePair<string, string>)p).Key == name);
        if (i >= 0)
        {
            SetFromString(binding, ((KeyValuePair<string, string>)PendingSettings[i]).Value);
            PendingSettings.RemoveAt(i);
        }
        Watch(binding);
    }

    /// <summary>
    /// Every change of any watched binding rewrites the whole file. A binding watched twice would
    /// save twice per change.
    /// </summary>
    static void Watch(object b) => ((fenvivik.Helpers.ValueChangedObservable)b).ValueChanged += (s, e) => Save();

    static readonly object saveLock = new object();

    internal static void Save()
    {
        // The lock keeps changes arriving on different threads from writing the file at the same
        // time. Registry lines come first, then pending lines, all in the "key = value" form that
        // Load reads back.
        lock (saveLock)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> kv in Registry)
                lines.Add(kv.Key + @" = " + ToConfigString(GetValue(kv.Value)));
            foreach (KeyValuePair<string, string> kv in PendingSettings)
                lines.Add(kv.Key + @" = " + kv.Value);
            File.WriteAllLines(ConfigFilename, lines.ToArray());
        }
    }

    /// <summary>
    /// Stores the settings chosen in the Configuration form before the game is (re)started.
    /// </summary>
    internal static void CreateConfigRegistryKey()
    {
        // Writes the config file, the same as any watched change does.
        Save();
    }

    /// <summary>
    /// Looks first for a public Value property declared on the binding's own type. This picks a
    /// property that a derived binding redeclares instead of the inherited one with the same name.
    /// If none is found, it falls back to a normal lookup.
    /// </summary>
    static object GetValue(object b) => b.GetType().GetProperty(@"Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)?.GetValue(b) ?? b.GetType().GetProperty(@"Value").GetValue(b);

    static void SetDefault(object b, object value)
    {
        FieldInfo f = b.GetType().GetField(@"Default");
        // A public Default field declared on the type itself is preferred; otherwise a Default
        // property declared on that type is used. If the type has neither, nothing is set.
        if (f != null && f.DeclaringType == b.GetType()) f.SetValue(b, value);
        else b.GetType().GetProperty(@"Default", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)?.SetValue(b, value);
    }

    /// <summary>
    /// Booleans become "1" or "0", and numbers are formatted with the invariant culture, so 30.5 is
    /// written as "30.5" in every locale. Enums are excluded from the IFormattable branch and are
    /// written by name, and null becomes an empty string.
    /// </summary>
    static string ToConfigString(object v) => v is bool x ? (x ? @"1" : @"0") : v is IFormattable f && !(v is Enum) ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? string.Empty;

    /// <summary>
    /// A value that does not parse for the binding's type leaves the binding unchanged.
    /// </summary>
    internal static void SetFromString(object b, string value)
    {
        // Uses the same Value lookup order as GetValue.
        PropertyInfo p = b.GetType().GetProperty(@"Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly) ?? b.GetType().GetProperty(@"Value");
        Type t = p.PropertyType;
        try
        {
            // Strings are kept as they are. A bool is true only for "1" or for "true" in any case,
            // so "0" or "yes" give false without throwing. Enums parse by name, ignoring case, or
            // by number. Everything else goes through Convert.ChangeType with the invariant
            // culture: for an int binding "80" gives 80, "abc" throws FormatException and
            // "99999999999" throws OverflowException, and both are ignored. Other exception types
            // are not caught.
            object v = t == typeof(string) ? value
                : t == typeof(bool) ? (value == @"1" || value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                : t.IsEnum ? Enum.Parse(t, value, true)
                : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            p.SetValue(b, v);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
        {
        }
    }
}
