/*
 * Tests the engine in two ways. One fact starts the real game as a separate process and watches
 * the X11 screen for the menu logo while keys are sent to it. The other facts share one windowless
 * TestGame that is created lazily, and they step its Update by hand, with each step advancing the
 * game clock by 20 ms. Facts that use the shared game or static GameBase state take gameLock so
 * they never step it at the same time. The depth-order, click and tween facts build their own
 * SpriteManager2 and touch only static input state and GameBase.Time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using fenvivik;
using fenvivik.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// The engine and drawing core: the main menu on screen, switching modes, notifications and dialogs,
/// and the rules they rest on (depth order, tweens, texture fallback, mode changes).
/// </summary>
public class EngineTests
{
    /// <summary>
    /// Guards the shared game and GameBase's static state during each locked fact.
    /// </summary>
    static readonly object gameLock = new object();
    static TestGame game;

    // One game object for the in-process tests, without a window: its update switches modes as the loop does.
    sealed class TestGame : GameBase
    {
        /// <summary>
        /// The base constructor gets null.
        /// </summary>
        internal TestGame() : base(null) { }
        internal void Step()
        {
            // Makes the calling thread the scheduler's owner before each step, because facts may
            // run on different threads. Each step then advances the clock by 20 ms and runs one
            // Update, which is where pending mode changes take effect.
            Scheduler.SetOwnerThread();
            Time += 20;
            Update();
        }
    }

    static TestGame Game()
    {
        // The game and its static sprite manager and mode buttons are built once, then reused by
        // every later fact.
        if (game == null)
        {
            GameBase.Prepare(true, true);
            game = new TestGame();
            GameBase.SpriteManager = new SpriteManager2(true);
            GameBase.ModeButtons = new ModeButtonsOverlay();
            GameBase.ModeButtons.Initialize();
        }
        return game;
    }

    [Fact]
    public void StartShowsTheMainMenuAndItsKeysSwitchModes()
    {
        string folder = GameProcess.NewGameFolder();
        // Starts the game in a new game folder and passes it the looked-up string as its argument.
        using (Process process = GameProcess.Start(folder, StringTable.Lookup(1402587321)))
        {
            try
            {
                Assert.True(GameProcess.WaitForWindow(60000), "no window opened");
                // The menu's logo is the pink diamond (another window may be up first while the game loads).
                Assert.True(WaitFor(() => LogoPixels() > 1000, 60000), "the main menu's logo is not on screen");
                Key("p");
                Assert.True(WaitFor(() => LogoPixels() == 0, 10000), "P did not leave the menu");
                Key("Escape");
                Assert.True(WaitFor(() => LogoPixels() > 1000, 10000), "Escape did not return to the menu");
            }
            finally
            {
                // The game's windows are closed first. If the process has not exited after 30 s,
                // it is killed.
                GameProcess.CloseWindows(process);
                if (!process.WaitForExit(30000))
                    process.Kill();
            }
        }
    }

    [Fact]
    public void MenuKeysChangeModeAndEscapeReturns()
    {
        lock (gameLock)
        {
            TestGame g = Game();
            // The mode change is requested and then applied by one step. The menu object is kept
            // so the next checks can find it.
            GameBase.ChangeMode(FenvivikModes.Menu, true);
            g.Step();
            Assert.Equal(FenvivikModes.Menu, GameBase.Mode);
            Assert.IsType<BeatPulseBackdrop>(GameBase.InactiveMode);
            object menu = GameBase.InactiveMode;

            KeyboardHandler.OnKeyDown(Keys.E);
            g.Step();
            Assert.Equal(FenvivikModes.SelectEdit, GameBase.Mode);
            Assert.Equal(FenvivikModes.Menu, GameBase.LastMode);
            // The menu that was left listens to its setting no more.
            EventHandler sliderTicks = (EventHandler)typeof(fenvivik.Helpers.BindableBool).GetField("ValueChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ConfigBindings.EnableSliderTicks);
            Assert.DoesNotContain(menu, (sliderTicks?.GetInvocationList() ?? new Delegate[0]).Select(d => d.Target));
            // E is released so that later key presses count as new.
            KeyboardHandler.OnKeyUp(Keys.E);

            KeyboardHandler.OnKeyDown(Keys.Escape);
            KeyboardHandler.OnKeyUp(Keys.Escape);
            g.Step();
            Assert.Equal(FenvivikModes.Menu, GameBase.Mode);
        }
    }

    [Fact]
    public void ModeChangeWaitsForItsDelay()
    {
        lock (gameLock)
        {
            TestGame g = Game();
            GameBase.ChangeMode(FenvivikModes.Menu, true);
            g.Step();
            object menu = GameBase.InactiveMode;
            // The change carries a 100 ms delay. One 20 ms step must leave both the mode and the
            // inactive mode unchanged, and five more steps (120 ms in all) must apply it.
            GameBase.ChangeMode(FenvivikModes.Lobby, false, 100);
            g.Step();
            Assert.Equal(FenvivikModes.Menu, GameBase.Mode);
            Assert.Same(menu, GameBase.InactiveMode);
            for (int i = 0; i < 5; i++)
                g.Step();
            Assert.Equal(FenvivikModes.Lobby, GameBase.Mode);
            Assert.IsType<LobbyScreen>(GameBase.InactiveMode);
            // Returns to the menu so the next fact starts from there.
            GameBase.ChangeMode(FenvivikModes.Menu, false);
            g.Step();
        }
    }

    [Fact]
    public void ConfirmDialogRunsTheFirstButtonAndEscapeCloses()
    {
        lock (gameLock)
        {
            TestGame g = Game();
            bool confirmed = false;
            ConfirmDialog dialog = new ConfirmDialog("title", delegate { confirmed = true; }, null);
            // Constructing the dialog makes it the top dialog.
            Assert.Same(dialog, GameBase.TopDialog);
            ArrowSelectorClick(dialog, 0);
            Assert.True(confirmed);
            Finish(g);
            Assert.Empty(FadeOverlay.Open);

            // The second dialog's action would reset confirmed. Escape must be handled (return
            // true) and close the dialog without running the action, so confirmed stays true.
            ConfirmDialog second = new ConfirmDialog("title", delegate { confirmed = false; }, null);
            Assert.True(KeyboardHandler.OnKeyDown(Keys.Escape));
            KeyboardHandler.OnKeyUp(Keys.Escape);
            Finish(g);
            Assert.Empty(FadeOverlay.Open);
            Assert.True(confirmed);
        }
    }

    [Fact]
    public void NotificationShowsThenFadesAndIsDropped()
    {
        lock (gameLock)
        {
            TestGame g = Game();
            // At +100 ms the sprite must be fully opaque and still present. At +600 ms PreProcess
            // must have dropped it.
            NotificationHub.ShowMessage("message", Color.Blue, 100);
            SpriteManager2 hub = (SpriteManager2)typeof(NotificationHub).GetField("spriteManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            TextSprite sprite = hub.Items.OfType<TextSprite>().Last();
            GameBase.Time += 100;
            hub.PreProcess();
            Assert.Equal(1f, sprite.Opacity);
            Assert.Contains(sprite, hub.Items);
            GameBase.Time += 500;
            hub.PreProcess();
            Assert.DoesNotContain(sprite, hub.Items);
        }
    }

    [Fact]
    public void VolumeKeysChangeTheVolumeAndShowTheSliders()
    {
        lock (gameLock)
        {
            Game();
            int before = TimingHelper.MasterVolume.Value;
            // The volume-down key lowers the master volume by 5, but not below 0; from 3, for
            // example, it goes to 0. The master slider must then be showing, and the old volume is
            // restored afterwards.
            Keys down = KeyBindings.GetKey(InputAction.VolumeDown);
            Assert.True(KeyboardHandler.OnKeyDown(down));
            KeyboardHandler.OnKeyUp(down);
            Assert.Equal(Math.Max(0, before - 5), TimingHelper.MasterVolume.Value);
            VolumeSlider master = (VolumeSlider)typeof(ModeButtonsOverlay).GetField("masterSlider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameBase.ModeButtons);
            Assert.True(master.IsActive());
            TimingHelper.MasterVolume.Value = before;
        }
    }

    // The offset wizard takes no more taps once it is left.
    [Fact]
    public void OffsetWizardStopsTakingTapsOnceLeft()
    {
        lock (gameLock)
        {
            ResultsScreen2 wizard = new ResultsScreen2(Game());
            wizard.Initialize();
            wizard.Dispose();
            // beatLength is set after Dispose so that only the disposal can keep a tap from
            // counting. Neither the click nor the key press may leave the wizard waiting for a
            // release.
            typeof(ResultsScreen2).GetField("beatLength", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(wizard, 250d);
            InputState.TriggerEvent(GameState.Click);
            InputState.TriggerEvent(GameState.KeyPress);
            Assert.False((bool)typeof(ResultsScreen2).GetField("waitingForRelease", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard));
        }
    }

    // The options sidebar has its info rows: the settings and skins dialogs, the folder label and the icon row.
    [Fact]
    public void OptionsSidebarShowsItsInfoRows()
    {
        lock (gameLock)
        {
            SidebarOverlay sidebar = new SidebarOverlay(Game());
            sidebar.Initialize();
            // The private list of option rows is read by reflection.
            System.Collections.Generic.List<DisposableNode> rows = (System.Collections.Generic.List<DisposableNode>)typeof(SidebarOverlay).GetField("optionNodes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sidebar);
            Assert.Contains(sidebar.SettingsDialog, rows);
            Assert.Contains(sidebar.SkinDialog, rows);
            Assert.Contains(rows, r => r is LabelSprite);
            Assert.Contains(rows, r => r is IconRow);
        }
    }

    [Fact]
    public void NowPlayingBarFadesInWhenToggled()
    {
        lock (gameLock)
        {
            TestGame g = Game();
            // Constructing the component sets up the static ProgressBar that Toggle uses.
            new ProgressBarComponent(g);
            // After showing it and advancing 250 ms, the bar must be fully opaque. Hiding it with
            // true as the second argument must bring it to 0 on the next Update without advancing
            // time.
            ProgressBarComponent.Toggle(true, false);
            GameBase.Time += 250;
            ProgressBarComponent.ProgressBar.Update();
            Assert.Equal(1f, ProgressBarComponent.ProgressBar.Opacity);
            ProgressBarComponent.Toggle(false, true);
            ProgressBarComponent.ProgressBar.Update();
            Assert.Equal(0f, ProgressBarComponent.ProgressBar.Opacity);
        }
    }

    [Fact]
    public void ManagerKeepsItsItemsInDepthOrder()
    {
        SpriteManager2 manager = new SpriteManager2(true);
        Sprite top = new Sprite(null, Vector2.Zero, 0.9f, true, Color.White);
        Sprite bottom = new Sprite(null, Vector2.Zero, 0.1f, true, Color.White);
        Sprite middle = new Sprite(null, Vector2.Zero, 0.5f, true, Color.White);
        Sprite middleLater = new Sprite(null, Vector2.Zero, 0.5f, true, Color.White);
        // The sprites are added in the order top, middle, bottom, middleLater. Items must come out
        // in rising depth, and the two sprites with depth 0.5 must keep the order they were added
        // in.
        manager.Add(top);
        manager.Add(middle);
        manager.Add(bottom);
        manager.Add(middleLater);
        Assert.Equal(new Drawable2[] { bottom, middle, middleLater, top }, manager.Items);
        manager.Dispose();
    }

    [Fact]
    public void ClickPassesAClickableSpriteWithoutHandlersToTheOneBeneath()
    {
        SpriteManager2 manager = new SpriteManager2(true);
        // The row lies below, at depth 0.8, and has a handler. The hit area lies above it, at
        // depth 1.1, with the same rectangle and no handler. A press at (10,10) hits both, and the
        // click must fall through to the row.
        Sprite row = new Sprite(null, Vector2.Zero, 0.8f, true, Color.White) { IsClickable = true, DrawRectangle = new Rectangle(0, 0, 100, 50) };
        Sprite hitArea = new Sprite(null, Vector2.Zero, 1.1f, true, Color.White) { IsClickable = true, DrawRectangle = new Rectangle(0, 0, 100, 50) };
        row.AddClickHandler((s, e) => { });
        manager.Add(row);
        manager.Add(hitArea);
        InputState.mousePosition = new Point(10, 10);
        InputState.leftButtonPressed = true;
        // HandleMouse is private and takes a snapshot array of the items.
        typeof(SpriteManager2).GetMethod("HandleMouse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(manager, new object[] { manager.Items.ToArray() });
        InputState.leftButtonPressed = false;
        System.Reflection.FieldInfo target = typeof(SpriteManager2).GetField("clickTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        Assert.Same(row, target.GetValue(null));
        // clickTarget is static, so it is cleared here so that later facts do not see it.
        target.SetValue(null, null);
        manager.Dispose();
    }

    [Fact]
    public void TweensGiveTheirEndValuesAtTheirEnds()
    {
        // Every easing must map 0 to 0 and 1 to 1 within five decimal places. At the midpoint, In
        // must be below 0.5 and Out above it.
        foreach (EasingType easing in new[] { EasingType.None, EasingType.In, EasingType.Out, EasingType.OutQuint, EasingType.OutBack })
        {
            Assert.Equal(0f, Transformation.Ease(easing, 0f), 5);
            Assert.Equal(1f, Transformation.Ease(easing, 1f), 5);
        }
        Assert.True(Transformation.Ease(EasingType.In, 0.5f) < 0.5f);
        Assert.True(Transformation.Ease(EasingType.Out, 0.5f) > 0.5f);

        Sprite sprite = new Sprite(null, Vector2.Zero, 0.5f, true, Color.White);
        int now = GameBase.Time;
        // The fade and the move both run from now+100 to now+200. An update before the start must
        // give the start values, and one after the end must give the end values. The clock is put
        // back afterwards.
        sprite.Transformations.Add(new Transformation(TransformType.Fade, 0.2f, 0.8f, now + 100, now + 200, EasingType.Out));
        sprite.Transformations.Add(new Transformation(new Vector2(0, 0), new Vector2(10, 20), now + 100, now + 200));
        sprite.Update();
        Assert.Equal(0.2f, sprite.Opacity, 5);
        Assert.Equal(Vector2.Zero, sprite.Velocity);
        GameBase.Time = now + 300;
        sprite.Update();
        Assert.Equal(0.8f, sprite.Opacity, 5);
        Assert.Equal(new Vector2(10, 20), sprite.Velocity);
        GameBase.Time = now;
    }

    [Fact]
    public void MissingTextureIsABlankPlaceholderAndManagerResetKeepsTheWhitePixel()
    {
        // The missing texture's placeholder has a non-zero size. Loading the same name again must
        // return the same instance.
        pTexture missing = TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.All, null);
        Assert.NotNull(missing);
        Assert.True(missing.Width > 0 && missing.Height > 0);
        Assert.Same(missing, TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.All, null));

        lock (gameLock)
        {
            Game();
            // WhitePixel is shared, so disposing a manager that holds a sprite using it must leave
            // its GL texture undisposed.
            SpriteManager2 manager = new SpriteManager2(true);
            manager.Add(new Sprite(GameBase.WhitePixel, Vector2.Zero, 0.5f, true, Color.White));
            manager.Dispose();
            Assert.False((bool)typeof(fenvivik.Graphics.OpenGl.TextureGl).GetField("isDisposed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameBase.WhitePixel.TextureGl));
        }
    }

    // Clicks the button's first clickable piece as the manager delivers a click.
    static void ArrowSelectorClick(FadeOverlay dialog, int index)
    {
        // Taking every third piece assumes three clickable pieces per button, so index 0 picks the
        // first button's first piece.
        Sprite piece = dialog.overlayContainer.Items.OfType<Sprite>().Where(s => s.IsClickable && s.Tag is ArrowSelector).ElementAt(index * 3);
        piece.Click();
    }

    // Runs frames until the closing fades and the scheduled close have happened.
    static void Finish(TestGame g)
    {
        // The close is scheduled on the scheduler's own clock.
        for (int i = 0; i < 20; i++, Thread.Sleep(20))
            g.Step();
    }

    /// <summary>
    /// Checks the condition, then sleeps 500 ms, until the time limit passes. It returns true as
    /// soon as a check succeeds. No further check is made once the limit is reached.
    /// </summary>
    static bool WaitFor(Func<bool> condition, int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            if (condition())
                return true;
            Thread.Sleep(500);
        }
        return false;
    }

    /// <summary>
    /// For example, Key("Escape") passes "key Escape" to GameProcess.Xdotool.
    /// </summary>
    static void Key(string key) => GameProcess.Xdotool("key " + key);

    // Pixels of the screen in the logo's pink, sampled every other pixel.
    static int LogoPixels()
    {
        IntPtr display = XOpenDisplay(null);
        try
        {
            IntPtr root = XDefaultRootWindow(display);
            // The 64-int buffer receives XWindowAttributes, whose first four ints are x, y, width
            // and height, so the root window's size is at indices 2 and 3.
            int[] attributes = new int[64];
            XGetWindowAttributes(display, root, attributes);
            int width = attributes[2], height = attributes[3];
            // Captures the whole root window with all planes (~0) in format 2, ZPixmap.
            IntPtr image = XGetImage(display, root, 0, 0, (uint)width, (uint)height, ~0UL, 2);
            int count = 0;
            // Only every other pixel in each direction is sampled, so the count is about a quarter
            // of the matching area. A pixel counts when each channel is within 7 of (255,102,170).
            for (int y = 0; y < height; y += 2)
                for (int x = 0; x < width; x += 2)
                {
                    ulong pixel = XGetPixel(image, x, y);
                    int r = (int)(pixel >> 16 & 255), gr = (int)(pixel >> 8 & 255), b = (int)(pixel & 255);
                    if (Math.Abs(r - 255) < 8 && Math.Abs(gr - 102) < 8 && Math.Abs(b - 170) < 8)
                        count++;
                }
            XDestroyImage(image);
            return count;
        }
        finally
        {
            // The display is closed even if reading the image throws.
            XCloseDisplay(display);
        }
    }

    /// <summary>
    /// Xlib entry points used by LogoPixels, loaded from libX11.so.6.
    /// </summary>
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XGetWindowAttributes(IntPtr display, IntPtr window, int[] attributes);
    [DllImport("libX11.so.6")] static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planes, int format);
    [DllImport("libX11.so.6")] static extern ulong XGetPixel(IntPtr image, int x, int y);
    [DllImport("libX11.so.6")] static extern int XDestroyImage(IntPtr image);
}
