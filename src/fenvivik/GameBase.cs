/*
 * Drives the game from static state that other code reads directly. Prepare runs first; the
 * constructor then sets Instance, and Run builds the GL control, the window, the sprite managers
 * and the components before looping DoEvents and Frame until the window closes. Frame updates the
 * clock, updates, draws, swaps and sleeps to the frame cap. ChangeMode only queues a mode. Update
 * applies it through SwitchMode, which disposes the old screen and makes a new one with
 * CreateScreen. Every handler list is run from a snapshot, so a handler may register or remove
 * handlers while it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using fenvivik.Framework;
using fenvivik.GameModes.Select;
using fenvivik.Graphics;
using fenvivik.Graphics.OpenGl;
using fenvivik.Helpers;
using fenvivik.Helpers.Forms;
using fenvivik_common.Helpers;
using fenvivik_common.Updater;

namespace fenvivik
{
    /// <summary>
    /// Owns the window, the loop, the clock and the current mode with its screen.
    /// </summary>
    public partial class GameBase : fenvivik.Framework.Game
    {
        /// <summary>
        /// Set by the constructor; the static members reach the running game through it.
        /// </summary>
        internal static GameBase Instance;
        internal static fenvivik.Framework.Game Game => Instance;
        private readonly string startArg;

        // Clock: Time is milliseconds since the loop started, FrameRatio the frame's length over 60Hz.
        private static readonly Stopwatch clock = new Stopwatch();
        /// <summary>
        /// The stopwatch's milliseconds at the start of the frame, truncated: 1050.9 gives 1050.
        /// </summary>
        internal static int Time;
        internal static double ElapsedMilliseconds;
        /// <summary>
        /// A 33.3 ms frame gives 2.0; the value starts at 1 before the first frame.
        /// </summary>
        internal static double FrameRatio = 1;
        /// <summary>
        /// Starts at 0, so the first frame's length is measured from the moment the clock starts in
        /// Run.
        /// </summary>
        internal static double PreviousFrameTime;
        /// <summary>
        /// Frame sets this to the frame's length in milliseconds, not to a rate.
        /// </summary>
        internal static double DrawLastHz;
        /// <summary>
        /// Frame only ever adds to this value.
        /// </summary>
        internal static int IdleTime;
        internal static Stopwatch DurationTimer = Stopwatch.StartNew();
        internal static DateTime SessionClock = DateTime.Now;
        internal static long GetTimerFrequency() => Stopwatch.Frequency;

        /// <summary>
        /// Both schedulers are bound to Run's thread. Scheduler is run at the start of each Update,
        /// and ModeChangeHandlers is run inside SwitchMode.
        /// </summary>
        internal static Scheduler Scheduler = new Scheduler();
        internal static Scheduler ModeChangeHandlers = new Scheduler();
        /// <summary>
        /// AddResolutionHandler also registers into this list, so resize and resolution handlers
        /// run together from OnResize.
        /// </summary>
        private static readonly List<VoidDelegate> resizeHandlers = new List<VoidDelegate>();
        private static readonly List<VoidDelegate> skinChangedHandlers = new List<VoidDelegate>();
        private static readonly List<VoidDelegate> updateHandlers = new List<VoidDelegate>();
        private static readonly List<VoidDelegate> stateChangedHandlers = new List<VoidDelegate>();
        /// <summary>
        /// Run with Instance as the sender whenever the window is activated or deactivated.
        /// </summary>
        private static readonly List<EventHandler> windowHandlers = new List<EventHandler>();
        internal static event EventHandler SettingChanged;
        internal static event VoidDelegate Exiting;

        // Modes: a change is queued and made at the start of the next update on the game thread.
        internal static FenvivikModes Mode = FenvivikModes.Unknown;
        /// <summary>
        /// Differs from Mode only between a ChangeMode call and the SwitchMode that applies it.
        /// </summary>
        internal static FenvivikModes QueuedMode = FenvivikModes.Unknown;
        internal static FenvivikModes NextMode => QueuedMode;
        internal static FenvivikModes CurrentMode => Mode;
        /// <summary>
        /// SwitchMode stores the outgoing Mode here.
        /// </summary>
        internal static FenvivikModes LastMode = FenvivikModes.Unknown;
        /// <summary>
        /// Run queues this mode with force at startup.
        /// </summary>
        internal static FenvivikModes StartupMode = FenvivikModes.Menu;
        /// <summary>
        /// The screen that CreateScreen made for Mode, first GameStartup. Update and Draw reach it
        /// directly rather than through Components.
        /// </summary>
        internal static fenvivik.Framework.GameComponent InactiveMode;
        /// <summary>
        /// Inactive while a switch is in progress, and Active once the new screen is initialized.
        /// </summary>
        internal static ModeState State = ModeState.Inactive;
        internal static FadeState FadeState = FadeState.None;
        internal static double FadeLevel;
        /// <summary>
        /// Ored together across ChangeMode calls, so a forced request is not lost to a later
        /// unforced one before the switch runs.
        /// </summary>
        private static bool forceModeChange;
        /// <summary>
        /// The Time at or after which Update applies the queued mode.
        /// </summary>
        private static int modeChangeTime;

        internal static bool Tournament;
        internal static bool TournamentManager;
        internal static bool TournamentDrawings;
        internal static int TournamentClientId;
        internal static string TournamentClientName;
        internal static bool AlternateStart;
        internal static UpdateStates UpdateState;
        internal static bool UpdatePending;
        internal static bool QuitForUpdate;

        // Window and resolution.
        internal static GameWindow Form;
        internal static FenvivikGlControl GlControl;
        /// <summary>
        /// Starts at 1024x768. OnResize sets it to the GL control's client size, each side held to
        /// at least 1.
        /// </summary>
        internal static WindowMetrics Window = new WindowMetrics(1024, 768);
        internal static System.Drawing.Size GameSize => new System.Drawing.Size(Window.Width, Window.Height);
        internal static System.Drawing.Size ClientSize;
        internal static int ViewportOffsetY;
        internal static int GetBottomOffset() => 0;
        internal static bool IsActive;
        internal static bool IsInactive => !IsActive;
        internal static bool IsMinimized;
        internal static bool IsHidden;
        internal static bool IsHeadless;
        internal static bool MinimalMode;
        internal static bool IsLargeLayout;
        internal static bool Paused;
        internal static bool HasPendingDialog;
        internal static bool ShowPerformanceInfo;
        internal static bool DisableHitsounds;
        internal static bool BackgroundLoading;
        internal static bool NewGraphicsAvailable;
        internal static bool IsSupporter;
        internal static int ExternalPause;
        internal static ReplayModes ReplayMode;
        internal static OnlineState OnlineStatus;
        internal static LobbyMatchData User = new LobbyMatchData(0);
        internal static readonly ConnectionIndicator OnlineIndicator = new ConnectionIndicator();
        internal static GameStatus Status;
        /// <summary>
        /// Set when the form starts closing; the loop ends at its next check.
        /// </summary>
        private static bool exitRequested;

        /// <summary>
        /// Invariant, so numbers such as the rank always print as "1234" whatever the user's
        /// culture is.
        /// </summary>
        internal static NumberFormatInfo NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
        /// <summary>
        /// Prepare captures the user's culture here before it switches the thread to the invariant
        /// culture.
        /// </summary>
        internal static CultureInfo nativeCultureInfo = CultureInfo.CurrentCulture;

        // Drawing: the sprite managers drawn each frame around the current screen.
        internal static pTexture WhitePixel;
        /// <summary>
        /// Drawn by Draw: this manager right after the background, and the overlay and top managers
        /// near the end.
        /// </summary>
        internal static SpriteManager2 SpriteManager;
        internal static SpriteManager2 OverlaySpriteManager;
        internal static SpriteManager2 SpriteManagerOverlay => OverlaySpriteManager;
        internal static SpriteManager2 TopSpriteManager;
        internal static BackgroundLayer Background;
        internal static EditMenuControl EditMenu;
        internal static hq oje;
        internal static double ojd;
        internal static int EditorSeekTime;
        internal static bool EditorSeekPending;
        internal static bool ohp;
        internal static bool IsWindowShown;
        internal static bool CursorShown;
        internal static Rectangle GameArea => new Rectangle(0, ViewportOffsetY, Window.Width, Window.Height);
        internal static PrimitiveBatch PrimitiveBatch = new PrimitiveBatch();
        internal static LineManager LineManager = new LineManager();
        internal static ModeButtonsOverlay ModeButtons;
        internal static BeatmapImportNew BeatmapImporter;
        internal static ProgressBarComponent ProgressBar;
        internal static OnlineLobbyOverlay DownloadOverlay;
        internal static readonly ScreenFlags NextScreenFlags = new ScreenFlags();
        /// <summary>
        /// The most recently opened overlay, or null when none are open.
        /// </summary>
        internal static FadeOverlay TopDialog => FadeOverlay.Open.Count > 0 ? FadeOverlay.Open[FadeOverlay.Open.Count - 1] : null;
        internal readonly HeldValues ohg = new HeldValues();
        internal readonly HeldValues ohh = new HeldValues();
        internal static readonly RankingDisplay OnlineRanking = new RankingDisplay();
        internal static readonly StrainTracker StrainCalculator = new StrainTracker();
        internal static readonly AudioClockSource AudioClock = new AudioClockSource();
        private static ComboBanner fpsDisplay;
        private static ComboTickPool frameGraph;
        private static CursorTrail3 cursorTrail;

        /// <summary>
        /// Readies what is used before the window exists; the flags ask for a run without a window
        /// or graphics.
        /// </summary>
        internal static void Prepare(bool headless, bool minimal)
        {
            IsHeadless = headless;
            MinimalMode = minimal;
            nativeCultureInfo = CultureInfo.CurrentCulture;
            // Number and date parsing and formatting on this thread no longer follow the user's
            // culture, so "1.5" reads the same everywhere.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ConfigBindings.Load();
        }

        public GameBase(string startArg)
        {
            Instance = this;
            this.startArg = startArg;
            // WhitePixel wraps a 1x1 texture whose four bytes are all 255.
            PixelTexture pixel = new PixelTexture(1, 1);
            pixel.SetData(new byte[] { 255, 255, 255, 255 });
            WhitePixel = new pTexture(pixel);
        }

        /// <summary>
        /// Opens the window and runs frames until it is closed.
        /// </summary>
        public override void Run()
        {
            // Work queued on either scheduler runs on the thread that runs the game loop.
            Scheduler.SetOwnerThread();
            ModeChangeHandlers.SetOwnerThread();
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            GlControl = new FenvivikGlControl(GraphicsMode.Default, 2, 0, GraphicsContextFlags.Default);
            Form = new GameWindow(GlControl) { ClientSize = new System.Drawing.Size(Window.Width, Window.Height), StartPosition = FormStartPosition.CenterScreen };
            // The loop checks this after each DoEvents, so no frame is drawn once closing has
            // begun.
            Form.FormClosing += (s, e) => exitRequested = true;
            Form.Activated += (s, e) => { IsActive = true; RunWindowHandlers(); };
            Form.Deactivate += (s, e) => { IsActive = false; RunWindowHandlers(); };
            Form.Resize += (s, e) => OnResize();
            Form.KeyPreview = true;
            Form.Show();
            // A window that is shown starts active, also where no window manager tells it so.
            IsActive = true;
            // Lets the show and activation messages be handled before the GL setup.
            Application.DoEvents();
            Input2.HookWindowEvents();

            // The context exists once Show has created the control's handle, and it must be
            // current before GL state is set.
            GlControl.MakeCurrent();
            GlControl.InitialiseGlState();
            // Called once so that Window and the viewport match the real client size before
            // anything lays itself out.
            OnResize();

            SpriteManager = new SpriteManager2(true);
            OverlaySpriteManager = new SpriteManager2(true);
            TopSpriteManager = new SpriteManager2(true);
            Background = new BackgroundLayer();
            // The order components are added here is the order base.Update and base.Draw visit
            // them.
            Components.Add(ModeButtons = new ModeButtonsOverlay());
            Components.Add(ProgressBar = new ProgressBarComponent(this));
            Components.Add(new SidebarOverlay(this));
            InputState.activeTextInput = new EmptyTextSprite(12, Microsoft.Xna.Framework.Vector2.Zero, 0f);
            Components.Add(new PlayfieldState(this));
            Components.Add(DownloadOverlay = new OnlineLobbyOverlay(this));
            BeatmapImporter = new BeatmapImportNew();
            BeatmapImportNew.ImportStartFile(startArg);
            // Initializes every component added above, in order.
            base.Run();
            BanchoSession.Start();
            // The start-up screen comes first; the first mode change replaces it with the startup mode.
            InactiveMode = new GameStartup(this);
            // Time and modeChangeTime are both 0 here, so the first Update makes the switch. Force
            // makes it happen even if StartupMode equals Mode.
            ChangeMode(StartupMode, true);
            // Starting the clock here makes the first frame's length count from the start of the
            // loop.
            clock.Start();

            while (!exitRequested)
            {
                Application.DoEvents();
                if (exitRequested)
                    break;
                Frame();
            }

            // Set before the Exiting handlers run so that they can see it.
            Mode = FenvivikModes.Exit;
            Exiting?.Invoke();
            // Shutdown order: beatmap database, current screen, background, components, settings,
            // and last the form.
            BeatmapManager.SaveBeatmapDatabase(false, false);
            InactiveMode?.Dispose();
            InactiveMode = null;
            Background?.Dispose();
            Dispose();
            ConfigBindings.Save();
            Form.Dispose();
        }

        private void Frame()
        {
            // Example: now 1050.5 and previous 1033.8 give 16.7 ms, FrameRatio 16.7/16.667 ≈
            // 1.002, Time 1050 and IdleTime +16.
            double now = clock.Elapsed.TotalMilliseconds;
            ElapsedMilliseconds = now - PreviousFrameTime;
            PreviousFrameTime = now;
            FrameRatio = ElapsedMilliseconds / (1000 / 60.0);
            DrawLastHz = ElapsedMilliseconds;
            Time = (int)now;
            IdleTime += (int)ElapsedMilliseconds;
            // The frame's visual-only steps (level-driven visualizers, the editor's readouts) run while the window shows it.
            IsWindowShown = !IsMinimized;

            // The loop's runner times its stages; the frame readouts show them.
            FrameProfiler timings = ErrorLog.Current()?.Timings();
            timings?.Begin(LoopStage.Update);
            Update();
            timings?.End(LoopStage.Update);
            // A change to Exit closes the window during the update; nothing is left to draw on.
            if (exitRequested)
                return;
            timings?.Begin(LoopStage.Draw);
            Draw();
            GlControl.SwapBuffers();
            timings?.End(LoopStage.Draw);

            // Sleeps out the rest of the frame that the frame-rate setting allows.
            int cap = FrameCap();
            // At cap 60 with 5 ms of work, 16.67 − 5 = 11.67 truncates to an 11 ms sleep. A cap of
            // 0 or an overrun frame leaves spare at 0 or below, so there is no sleep.
            int spare = cap > 0 ? (int)(1000.0 / cap - (clock.Elapsed.TotalMilliseconds - now)) : 0;
            if (spare > 0)
                Thread.Sleep(spare);
        }

        /// <summary>
        /// Frames a second allowed by the frame-rate setting; 0 for no limit.
        /// </summary>
        internal static int FrameCap()
        {
            // Limit120 gives 120, both unlimited settings give 0, Custom gives MaxFrameRate, and
            // every other value gives 60. A custom rate of 0 or less means Frame never sleeps.
            switch (ConfigBindings.FrameSyncMode.Value)
            {
                case FrameSync.Limit120:
                    return 120;
                case FrameSync.Unlimited:
                case FrameSync.CompletelyUnlimited:
                    return 0;
                case FrameSync.Custom:
                    return ConfigBindings.MaxFrameRate.Value;
                default:
                    return 60;
            }
        }

        protected override void Update()
        {
            Scheduler.Update();
            InputState.Update();
            // Example: ChangeMode(Play, delay 500) at Time 2000 switches on the first Update where
            // Time ≥ 2500. It runs after input, so the new screen's first update happens this same
            // frame.
            if ((QueuedMode != Mode || forceModeChange) && Time >= modeChangeTime)
                SwitchMode();

            foreach (VoidDelegate handler in updateHandlers.ToArray())
                handler();
            Background?.Update();
            BeatmapImporter?.UpdateProgress();
            // The current screen updates before the components.
            InactiveMode?.Update();
            base.Update();
            FadeOverlay.UpdateAll();
            NotificationHub.Update();
            // Read after the overlays update, so dialogs opened or closed this frame count.
            HasPendingDialog = FadeOverlay.Open.Count > 0;
        }

        protected override void Draw()
        {
            GL.ClearColor(0f, 0f, 0f, 1f);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            // Sprites draw with the textured shader; other shaders are bound around their own draws.
            FenvivikGlControl.Texture2dShader.Bind();
            // Layers are drawn in this order: background, main sprites, screen, components, then
            // the overlays, notifications and sprite managers, and last the cursor trail and
            // readouts.
            Background?.Draw();
            SpriteManager.Draw();
            (InactiveMode as DrawableGameComponent)?.Draw();
            base.Draw();
            ProgressBarComponent.Draw();
            DownloadOverlay?.Draw();
            BeatmapImporter?.DrawContainer();
            FadeOverlay.DrawAll();
            NotificationHub.Draw();
            OverlaySpriteManager.Draw();
            TopSpriteManager.Draw();
            PlayfieldState.DrawScrollers();
            // The trail follows the cursor on every screen, or only in play as the setting picks.
            if (ConfigBindings.CursorTrailStyle.Value == fenvivik.GameModes.Options.CursorTrail.Lazer || ConfigBindings.CursorTrailStyle.Value == fenvivik.GameModes.Options.CursorTrail.Gameplay && Mode == FenvivikModes.Play)
                (cursorTrail ?? (cursorTrail = new CursorTrail3())).Draw(new Microsoft.Xna.Framework.Vector2(InputState.mousePosition.X, InputState.mousePosition.Y));
            ThreadRunner runner = ErrorLog.Current();
            if (ConfigBindings.EnableFpsCounter && runner != null)
                (fpsDisplay ?? (fpsDisplay = new ComboBanner(runner.Timings(), runner.Name))).Draw();
            if (ConfigBindings.DebugShowFrameGraph && runner != null)
                (frameGraph ?? (frameGraph = new ComboTickPool(runner.Timings()))).Draw();
            FenvivikGlControl.Texture2dShader.Unbind();
        }

        /// <summary>
        /// Queues a change to the mode; force changes even to the current mode, and delay waits
        /// that many milliseconds first.
        /// </summary>
        internal static void ChangeMode(FenvivikModes mode, bool force = false, int delay = 0)
        {
            // Until the switch runs, a later call replaces the queued mode and the delay, while
            // force accumulates.
            QueuedMode = mode;
            forceModeChange |= force;
            // The delay counts from the current Time: at Time 3000 with delay 250, the switch
            // waits for 3250.
            modeChangeTime = Time + delay;
        }

        private void SwitchMode()
        {
            // Cleared first, so a forced ChangeMode made by a handler during the switch still
            // stands.
            forceModeChange = false;
            LastMode = Mode;
            Mode = QueuedMode;
            State = ModeState.Inactive;
            // Runs with Mode already set to the new mode, State Inactive and the old screen not
            // yet disposed.
            ModeChangeHandlers.Update();

            // The static field is cleared before Dispose, so nothing reaches the screen through it
            // while it is torn down.
            fenvivik.Framework.GameComponent old = InactiveMode;
            InactiveMode = null;
            old?.Dispose();

            // For Exit, no screen is made and State stays Inactive. Closing the form makes the
            // loop end.
            if (Mode == FenvivikModes.Exit)
            {
                Form.Close();
                return;
            }

            // CreateScreen can return null; the mode is still marked Active, just without a
            // screen.
            InactiveMode = CreateScreen(Mode);
            InactiveMode?.Initialize();
            State = ModeState.Active;
            foreach (VoidDelegate handler in stateChangedHandlers.ToArray())
                handler();
        }

        /// <summary>
        /// The screen that carries each mode; modes without one leave the screen empty.
        /// </summary>
        private fenvivik.Framework.GameComponent CreateScreen(FenvivikModes mode)
        {
            // Play gives the multiplayer screen when the lobby is playing and a room exists, and
            // Player otherwise. BeatmapImport starts an import and leaves no screen, as does any
            // mode not listed here, such as Exit or Unknown.
            switch (mode)
            {
                case FenvivikModes.Menu:
                    return new BeatPulseBackdrop(this);
                case FenvivikModes.Edit:
                    return new EditorMode2(this);
                case FenvivikModes.Play:
                    return LobbyScreen.lobbyState == LobbyStatus.Playing && LobbyMode.CurrentRoom != null ? new MultiplayerMode(LobbyMode.CurrentRoom) : new Player();
                case FenvivikModes.SelectPlay:
                case FenvivikModes.SelectEdit:
                case FenvivikModes.SelectMulti:
                    return new BeatmapTreeComponent(this);
                case FenvivikModes.Rank:
                    return new PlayerScreenBase(this);
                case FenvivikModes.RankingVs:
                    return new ResultsScreen4(this);
                case FenvivikModes.RankingTagCoop:
                    return new GameDrawWrapper(this);
                case FenvivikModes.RankingTeam:
                    return new TeamSlotScreen(this);
                case FenvivikModes.Lobby:
                    return new LobbyScreen(this);
                case FenvivikModes.MatchSetup:
                    return new LobbyMode(this);
                case FenvivikModes.OnlineSelection:
                    return new BeatmapSelectScreen(this);
                case FenvivikModes.OptionsOffsetWizard:
                    return new ResultsScreen2(this);
                case FenvivikModes.Tourney:
                    return new StartupScreen(this);
                case FenvivikModes.SelectDrawings:
                    return new StartupChecker(this);
                case FenvivikModes.Charts:
                    return new IntroScreen();
                case FenvivikModes.BeatmapImport:
                    BeatmapImportNew.ForceRun(false);
                    return null;
            }

            return null;
        }

        private static void OnResize()
        {
            // While minimized, or before the control exists, the last sizes are kept. IsMinimized
            // is set only once a form exists.
            if (GlControl == null || Form.WindowState == FormWindowState.Minimized)
            {
                IsMinimized = Form != null;
                return;
            }

            IsMinimized = false;
            ClientSize = new System.Drawing.Size(GlControl.ClientSize.Width, GlControl.ClientSize.Height);
            // Held to at least 1 so that GetRatio, Height/480, is never 0 when GetWidth divides by
            // it.
            Window.Width = Math.Max(1, ClientSize.Width);
            Window.Height = Math.Max(1, ClientSize.Height);
            FenvivikGlControl.SetViewport(null);
            foreach (VoidDelegate handler in resizeHandlers.ToArray())
                handler();
        }

        private static void RunWindowHandlers()
        {
            foreach (EventHandler handler in windowHandlers.ToArray())
                handler(Instance, EventArgs.Empty);
        }

        internal static void AddResizeHandler(VoidDelegate handler) => resizeHandlers.Add(handler);

        /// <summary>
        /// Adds to the same list as AddResizeHandler, and RemoveResolutionHandler removes from that
        /// list too.
        /// </summary>
        internal static void AddResolutionHandler(VoidDelegate handler) => resizeHandlers.Add(handler);

        internal static void RemoveResolutionHandler(VoidDelegate handler) => resizeHandlers.Remove(handler);

        internal static void AddSkinChangedHandler(VoidDelegate handler) => skinChangedHandlers.Add(handler);

        internal static void AddUpdateHandler(VoidDelegate handler) => updateHandlers.Add(handler);

        internal static void AddStateChangedHandler(VoidDelegate handler) => stateChangedHandlers.Add(handler);

        /// <summary>
        /// Adds to the same list as AddStateChangedHandler; those handlers run after each new
        /// screen is initialized.
        /// </summary>
        internal static void AddGameStateChangedHandler(VoidDelegate handler) => stateChangedHandlers.Add(handler);

        internal static void RemoveStateChangedHandler(VoidDelegate handler) => stateChangedHandlers.Remove(handler);

        internal static void RemoveWindowHandler(EventHandler handler) => windowHandlers.Remove(handler);

        internal static void OnSkinChanged()
        {
            foreach (VoidDelegate handler in skinChangedHandlers.ToArray())
                handler();
        }

        internal static void OnSettingChanged() => SettingChanged?.Invoke(Instance, EventArgs.Empty);

        internal static void OnComponentInitialized()
        {
        }

        /// <summary>
        /// Where the game area starts inside the window's client area.
        /// </summary>
        internal static Point GetGameAreaLocation()
        {
            // Maps the control's top-left through screen coordinates into the form's client
            // coordinates; a control filling the form gives (0,0).
            System.Drawing.Point location = Form.PointToClient(GlControl.PointToScreen(System.Drawing.Point.Empty));
            return new Point(location.X, location.Y);
        }

        internal static float GetViewportOffsetY() => ViewportOffsetY;

        /// <summary>
        /// False when there is no form; otherwise true when nothing inside the form has the focus.
        /// </summary>
        internal static bool IsWindowUnfocused() => Form != null && !Form.ContainsFocus;

        internal static void SetInputBlocked(bool blocked) => HasPendingDialog = blocked;

        /// <summary>
        /// Shows a white notification for 3000 ms.
        /// </summary>
        internal static void ShowMessage(string message, VoidDelegate onClick) => NotificationHub.ShowMessage(message, Microsoft.Xna.Framework.Graphics.Color.White, 3000, onClick);

        internal static bool HasNetworkConnection() => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

        internal static void SelectFile(string path) => Process.Start(path);

        /// <summary>
        /// The name argument is not used.
        /// </summary>
        internal static System.Threading.Tasks.Task RunAsync(Action action, string name) => System.Threading.Tasks.Task.Run(action);

        /// <summary>
        /// The maintenance switches: full restores local scores from replays, otherwise avatars
        /// are fixed.
        /// </summary>
        internal static void RunMaintenance(bool full)
        {
            // Application.Run blocks the calling thread until the maintenance window ends.
            Application.Run(new Maintenance(full ? MaintenanceType.RestoreLocalScoresFromReplays : MaintenanceType.AvatarFix));
        }

        /// <summary>
        /// Whether the game shows itself connected to the game server.
        /// </summary>
        internal sealed class ConnectionIndicator
        {
            internal bool Connected;

            internal void SetConnected(bool connected) => Connected = connected;
        }

        /// <summary>
        /// Flags the screens set for the one after them.
        /// </summary>
        internal sealed class ScreenFlags
        {
            internal bool fzi;
            internal float fzn = 1f;
        }

        /// <summary>
        /// A value each holder sets for as long as it needs it; a value of 0 drops the holder, and
        /// the largest value held applies.
        /// </summary>
        internal sealed class HeldValues
        {
            private readonly Dictionary<object, int> held = new Dictionary<object, int>();

            /// <summary>
            /// Example: Set(a,3) and Set(b,5) give Value 5; Set(b,0) brings it back to 3; Set(a,0)
            /// gives 0. Setting the same holder again replaces its value.
            /// </summary>
            internal void Set(object holder, int value)
            {
                if (value == 0)
                    held.Remove(holder);
                else
                    held[holder] = value;
            }

            /// <summary>
            /// 0 when no holder remains. Negative values count too: a lone -2 gives -2.
            /// </summary>
            internal int Value => held.Count == 0 ? 0 : System.Linq.Enumerable.Max(held.Values);
        }

        /// <summary>
        /// The local user's online rank as a text sprite that screens add to their own managers.
        /// </summary>
        internal sealed class RankingDisplay
        {
            internal readonly List<Sprite> Sprites = new List<Sprite>();
            private TextSprite text;

            /// <summary>
            /// Either call creates the text sprite through Refresh on first use.
            /// </summary>
            internal void SetPosition(Vector2 position, bool animate, int duration)
            {
                if (text == null)
                    Refresh();
                if (animate)
                    text.MoveTo(position, duration);
                else
                    text.Velocity = position;
            }

            internal void SetVisible(bool visible)
            {
                if (text == null)
                    Refresh();
                text.Opacity = visible ? 1f : 0f;
            }

            /// <summary>
            /// The sprite is made and added to Sprites only once. Each call resets the text and
            /// fades it in over 200 ms.
            /// </summary>
            internal void Refresh()
            {
                if (text == null)
                {
                    text = new TextSprite(string.Empty, 14, Vector2.Zero, 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
                    Sprites.Add(text);
                }

                // A rank of 0 or less shows as empty text.
                text.SetText(User.Rank > 0 ? User.Rank.ToString(NumberFormat) : string.Empty);
                text.FadeIn(200);
            }
        }

        /// <summary>
        /// Strain as hit objects a second over the second before a time, in the playing beatmap.
        /// </summary>
        internal sealed class StrainTracker
        {
            /// <summary>
            /// Counts objects of the most recently added manager that start after time − 1000 and
            /// up to time. At time 5000 that is 4001 through 5000. With no manager the result is 0.
            /// </summary>
            internal float StrainAt(int time)
            {
                if (HitObjectManager.Instances.Count == 0)
                    return 0f;
                int count = 0;
                foreach (HitObject2 h in HitObjectManager.Instances[HitObjectManager.Instances.Count - 1].HitObjects)
                    if (h.StartTime > time - 1000 && h.StartTime <= time)
                        count++;
                return count;
            }
        }

        internal sealed class AudioClockSource
        {
            internal int CurrentTime() => TimingHelper.CurrentTime;
        }

        /// <summary>
        /// Window size in pixels; the scaled sizes are in units where the height is 480.
        /// </summary>
        internal sealed class WindowMetrics
        {
            internal int Width;
            internal int Height;

            internal WindowMetrics(int width, int height)
            {
                Width = width;
                Height = height;
            }

            /// <summary>
            /// A 768 px high window gives 1.6; the following methods are the same value under other
            /// names.
            /// </summary>
            internal float GetRatio() => Height / 480f;
            internal float Ratio() => GetRatio();
            internal float GetScale() => GetRatio();
            internal float GetPixelRatio() => GetRatio();
            /// <summary>
            /// The window's width over the 4:3 width, for layouts that stretch with the window (1 at 4:3).
            /// </summary>
            internal float GetWidthRatio() => GetWidth() / 640f;
            /// <summary>
            /// 1024x768 gives 1024/1.6 = 640; 1920x1080 gives 1920/2.25 = 853.33, which rounds to
            /// 853.
            /// </summary>
            internal int GetWidth() => (int)Math.Round(Width / GetRatio());
            internal int ScaledWidth() => GetWidth();
            internal int GetScaledWidth() => GetWidth();
            internal int WidthScaled => GetWidth();
            /// <summary>
            /// The scaled height is always 480.
            /// </summary>
            internal int GetHeight() => 480;
            internal int ScaledHeight() => GetHeight();
            /// <summary>
            /// 0 at 4:3; 1920x1080 gives (853 − 640)/2 = 106.5.
            /// </summary>
            internal float GetXOffset() => (GetWidth() - 640) / 2f;
            /// <summary>
            /// 1 means the playfield is unscaled.
            /// </summary>
            internal float FieldScale = 1f;

            internal void SetFieldScale(float scale) => FieldScale = scale;

            /// <summary>
            /// Whether a point of the 512x384 playfield lies on it.
            /// </summary>
            internal bool IsOnPlayfield(Vector2 position) => position.X >= 0f && position.X <= 512f && position.Y >= 0f && position.Y <= 384f;

            /// <summary>
            /// Whether a window position lies over the playfield, as scaled by FieldScale about its centre.
            /// </summary>
            internal bool IsOverPlayfield(Vector2 position)
            {
                // At 1024x768, (512,384) becomes (320,240) in scaled units and (256,184) on the
                // field. With FieldScale 2, an x of 400 maps to (400 − 256)/2 + 256 = 328.
                Vector2 field = position * (1f / GetRatio()) - new Vector2(GetXOffset() + 64f, 56f);
                return IsOnPlayfield((field - new Vector2(256f, 192f)) * (1f / FieldScale) + new Vector2(256f, 192f));
            }

            /// <summary>
            /// Reads the outer class's static Background, so it returns null before Run creates it.
            /// </summary>
            internal pTexture GetBackground() => Background?.Background;

            /// <summary>
            /// A point of the 512x384 playfield, centred in the window, in pixels.
            /// </summary>
            internal Vector2 FieldToScreen(Vector2 position) => (position + new Vector2(GetXOffset() + 64f, 56f)) * GetRatio();
        }
    }
}
