/*
 * A room screen for the tournament client. Initialize loads the beatmaps and exits the process if
 * either of two settings is off. It then waits up to about 10 s for the server session, builds
 * both teams' panels, the scene switcher and the bottom bar, and enters the Idle state. setState
 * records the state and switch time and shows that state's scene. OnLoaded marks the screen ready
 * and records when.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Helpers;
using fenvivik_common.Helpers;

internal sealed partial class StartupScreen : ContainerComponent
{
    /// <summary>
    /// Static, so the time of the last state change is visible without an instance.
    /// </summary>
    internal static double LastSwitchTime;
    internal VoidDelegate OnLoaded;
    internal Vector2 OverlayPosition;
    internal TeamSelectOverlay Background;
    internal TeamSelectOverlay Foreground;
    RoomState roomState;
    SkinButtonLoader buttonLoader;
    internal BottomBar SpriteLoader;
    SampleCollection samples;
    internal MatchInfoPanel BackgroundDrawer;
    TextBox2 primaryInput;
    TextBox2 secondaryInput;
    TextSprite titleText;
    GlyphSprite iconGlyph;
    Sprite logoSprite;
    TextSprite statusText;
    float scrollPosition;
    bool isStarting;
    bool isReady;
    double startTime;
    bool hasStarted;

    /// <summary>
    /// Delays and timeouts in ms from the tournament config file, each with the default given.
    /// </summary>
    int startDelay = Config.GetValue<int>(StringTable.Lookup(1402534490), 3000);
    int fadeDuration = Config.GetValue<int>(StringTable.Lookup(1402534468), 1000);
    int longTimeout = Config.GetValue<int>(StringTable.Lookup(1402534509), 20000);
    int shortTimeout = Config.GetValue<int>(StringTable.Lookup(1402534421), 15000);

    SpriteManager2 spriteManager = new SpriteManager2(true);

    public StartupScreen(GameBase game)
        : base(game)
    {
    }

    /// <summary>
    /// Static, so it is built once, before any instance's field initialisers read the values above.
    /// </summary>
    internal static pConfigManager Config = new pConfigManager(configFilename(), false);

    protected override void Dispose(bool disposing)
    {
        // Sound samples are stopped only when the whole game is exiting.
        if (GameBase.Mode == FenvivikModes.Exit)
            samples.StopAll();

        spriteManager.Dispose();
        base.Dispose(disposing);
    }

    public override void Initialize()
    {
        BeatmapManager.Initialize(false);
        BeatmapManager.ProcessQueue();

        // Both settings must be on; otherwise a message is shown and the process ends.
        if (!(bool)ConfigBindings.EnableBgVideo || !(bool)ConfigBindings.EnableWarnings)
        {
            TopMostMessageBox.Show(LocalisationManager.GetString(FenvivikString.StartupScreen_SettingsRequired));
            FenvivikMain.KillCurrentProcess();
            return;
        }

        int timeout = 10000;
        // Blocks this thread in 50 ms steps until the session is ready: at most 199 sleeps, about
        // 9.95 s, since the loop stops when the counter reaches 0.
        while (!BanchoSession.IsReady && (timeout -= 50) > 0)
            Thread.Sleep(50);

        // Must run before setState, which uses the button loader created here.
        initializeComponents();

        samples = new SampleCollection(this, spriteManager);
        BackgroundDrawer = new MatchInfoPanel(this, spriteManager, 1.01f);

        base.Initialize();

        OnLoaded += onLoaded;
        setState(RoomState.Idle);
    }

    public override void Draw()
    {
        base.Draw();
        spriteManager.Draw();
        BackgroundDrawer.Draw();
        SpriteLoader.Draw();
    }

    public override void Update()
    {
    }

    /// <summary>
    /// The tournament client's config file; its presence turns the tournament client on.
    /// </summary>
    internal static string GetTourneyFlagPath() => System.IO.Path.Combine(ConfigManagerCompact.BaseDirectory ?? string.Empty, @"tournament.cfg");

    /// <summary>
    /// The screen's config file is the same file whose presence turns the tournament client on.
    /// </summary>
    static string configFilename() => GetTourneyFlagPath();

    /// <summary>
    /// The tournament skin: a folder next to the config file.
    /// </summary>
    internal static string GetSkinFolder() => System.IO.Path.Combine(ConfigManagerCompact.BaseDirectory ?? string.Empty, @"tournament");

    /// <summary>
    /// The scene shown for each room state, by RoomState order.
    /// </summary>
    static readonly string[] stateScenes = { StringTable.Lookup(1402534239), StringTable.Lookup(1402534222), StringTable.Lookup(1402534264), StringTable.Lookup(1402534242), StringTable.Lookup(1402534151) };

    /// <summary>
    /// The scenes, both teams' panels and the bottom bar; the match list starts under the
    /// clients' area.
    /// </summary>
    void initializeComponents()
    {
        float ratio = GameBase.Window.GetRatio();
        Rectangle content = ScreenLayout.GetContentRectangle();
        // The overlay starts at the bottom of the content area, in game units.
        OverlayPosition = new Vector2(0f, content.Bottom / ratio);
        buttonLoader = new SkinButtonLoader(this, spriteManager, 0.1f);
        // Red's panel is at a quarter of the content width and Blue's at three quarters, both at
        // the content's bottom edge.
        Background = new TeamSelectOverlay(spriteManager, new Vector2(content.Width / 4f, content.Bottom) / ratio, fenvivik_common.SlotTeams.Red);
        Foreground = new TeamSelectOverlay(spriteManager, new Vector2(content.Width * 3 / 4f, content.Bottom) / ratio, fenvivik_common.SlotTeams.Blue);
        SpriteLoader = new BottomBar(this, spriteManager, 1.02f);
    }

    void onLoaded()
    {
        isReady = true;
        startTime = GameBase.Time;
    }

    /// <summary>
    /// Switches the room to state and shows that state's scene.
    /// </summary>
    void setState(RoomState state)
    {
        roomState = state;
        LastSwitchTime = GameBase.Time;
        isStarting = state == RoomState.WaitingForClients;
        hasStarted |= state == RoomState.Playing;
        // Indexes stateScenes by the state's numeric value, so RoomState values must run 0 to 4 in
        // the array's order.
        buttonLoader.SwitchTo(stateScenes[(int)state]);
    }
}
