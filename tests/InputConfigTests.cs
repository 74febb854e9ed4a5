/*
 * Tests keyboard routing through filters and prioritized handlers, and the saving and loading of
 * config bindings, key layouts and option rows. It also covers skin images replacing built-in
 * textures, WinForms focus and click handling, and, through GameProcess, the built game started
 * and closed under Mono. The constructor points ConfigManagerCompact.BaseDirectory at a fresh temp
 * folder and reloads, and Dispose restores the old folder, reloads and deletes the temp one. xUnit
 * makes a new instance for each test, so every test saves into its own fenvivik.cfg. Filters and
 * handlers are static, so each test that adds them removes them in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using fenvivik_common.Helpers;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// Input, configuration, options and skins: one test a job, then the rules they rest on. Each test that
/// saves settings points the config file at a folder of its own.
/// </summary>
public class InputConfigTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "fenvivik-cfg-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured at construction, before the constructor moves the base directory, so Dispose can
    /// put it back.
    /// </summary>
    readonly string oldBase = ConfigManagerCompact.BaseDirectory;

    public InputConfigTests()
    {
        Directory.CreateDirectory(folder);
        ConfigManagerCompact.BaseDirectory = folder;
        // Reloads so the bindings come from the test's own folder rather than the previous one.
        ConfigBindings.Load();
    }

    public void Dispose()
    {
        ConfigManagerCompact.BaseDirectory = oldBase;
        ConfigBindings.Load();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Reads the file saved in this test's folder, which exists only once something has saved.
    /// </summary>
    string[] ConfigLines() => File.ReadAllLines(Path.Combine(folder, "fenvivik.cfg"));

    // A key from the window goes to the key filters (newest first) and then to the handlers registered for key presses.
    [Fact]
    public void KeyPressReachesFiltersAndRegisteredHandlers()
    {
        string seen = string.Empty;
        int handled = 0;
        KeyboardHandler.KeyPressFilter older = (s, k) => { seen += "older" + k; return false; };
        KeyboardHandler.KeyPressFilter newer = (s, k) => { seen += "newer" + k; return false; };
        fenvivik.Input.InputHandlerDelegate handler = (s, e) => { handled++; return false; };
        // The newer filter runs first and both return false, giving "newerOolderO". The key is not
        // taken, so it still reaches the registered handler exactly once.
        KeyboardHandler.AddFilter(older);
        KeyboardHandler.AddFilter(newer);
        InputState.RegisterHandler(GameState.KeyPress, handler, MatrixElement.High, InputMode.Keyboard);
        try
        {
            KeyboardHandler.OnKeyDown(KeyboardHandler.FromWindowKey(System.Windows.Forms.Keys.O));
            Assert.Equal("newerOolderO", seen);
            Assert.Equal(1, handled);
            // The key stays in pressedKeys until its key-up.
            Assert.Contains(Keys.O, InputState.pressedKeys);
            KeyboardHandler.OnKeyUp(Keys.O);
            Assert.DoesNotContain(Keys.O, InputState.pressedKeys);
        }
        finally
        {
            KeyboardHandler.RemoveFilter(older);
            KeyboardHandler.RemoveFilter(newer);
            InputState.UnregisterHandler(handler);
        }
    }

    // A changed key binding is saved at once and read back from the config file by a later load.
    [Fact]
    public void ChangedKeyBindingIsSavedAndReadBack()
    {
        // Set writes the file at once, with no explicit Save.
        KeyBindings.Set(InputAction.Screenshot, Keys.F11);
        Assert.Contains("KeyScreenshot = F11", ConfigLines());
        // As at the next start: a key binding is registered only when it is first asked for.
        ConfigBindings.Registry.Remove("KeyScreenshot");
        ConfigBindings.Load();
        // The default F12 is replaced by the F11 that the load read from the file once the binding
        // registers.
        Bindable<Keys> fresh = new Bindable<Keys>(Keys.F12);
        ConfigBindings.Register("KeyScreenshot", fresh);
        Assert.Equal(Keys.F11, fresh.Value);
    }

    // A choice made in the Configuration form is stored in the config file.
    [Fact]
    public void ConfigurationFormSavesItsChoices()
    {
        using (fenvivik.Helpers.Forms.Configuration form = new fenvivik.Helpers.Forms.Configuration())
        {
            ComboBox frameSync = (ComboBox)typeof(fenvivik.Helpers.Forms.Configuration).GetField("comboFrameSync", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
            // Any item other than the current one is picked, so setting it is a real change that
            // should be saved.
            NamedItem other = frameSync.Items.Cast<NamedItem>().First(i => (fenvivik.FrameSync)i.Value != ConfigBindings.FrameSyncMode.Value);
            frameSync.SelectedItem = other;
            Assert.Equal(other.Value, ConfigBindings.FrameSyncMode.Value);
            Assert.Contains("FrameSyncMode = " + other.Value, ConfigLines());
        }
    }

    // An options row found by its words changes its setting, which is saved.
    [Fact]
    public void OptionRowFoundBySearchChangesAndSavesItsSetting()
    {
        bool changed = false;
        // The row's words come from the formatted setting name, so it matches "fps" but not
        // "volume".
        ToggleOption row = new ToggleOption(GeneralHelper.FormatEnum(nameof(ConfigBindings.EnableFpsCounter)), string.Empty, ConfigBindings.EnableFpsCounter, (s, e) => changed = true);
        Assert.True(row.Matches("fps"));
        Assert.False(row.Matches("volume"));
        // Setting the opposite value fires the row's handler and writes the line as 1 or 0.
        row.label.SetChecked(!ConfigBindings.EnableFpsCounter.Value);
        Assert.True(changed);
        Assert.Contains("EnableFpsCounter = " + (ConfigBindings.EnableFpsCounter.Value ? "1" : "0"), ConfigLines());
    }

    // The volume control's values are the saved settings, applied to the audio and read back by the next load.
    [Fact]
    public void VolumeIsOneSavedSettingAppliedToTheAudio()
    {
        // Setting the timing helper's volume saves it under MasterVolume, and a reload reads it
        // back into the config binding.
        TimingHelper.MasterVolume.Value = 85;
        Assert.Contains("MasterVolume = 85", ConfigLines());
        ConfigBindings.Load();
        Assert.Equal(85, ConfigBindings.MasterVolume.Value);
        // BASS holds its global volume as 0 to 1, so 85 becomes 0.85.
        Assert.Equal(0.85f, Un4seen.Bass.Bass.BASS_GetVolume(), 3);
    }

    // An image in the chosen skin's folder is loaded in place of the placeholder.
    [Fact]
    public void ChosenSkinImageReplacesThePlaceholder()
    {
        string name = StringTable.Lookup(1402530181);
        string skin = Path.Combine(SkinResources.SkinsRoot, "ImageSkin");
        Directory.CreateDirectory(skin);
        try
        {
            File.WriteAllLines(Path.Combine(skin, "skin.ini"), new[] { "[General]" });
            // The 48-wide image is saved under the texture's own name, so a width of 48 later
            // shows this file was loaded.
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(48, 24))
                image.Save(Path.Combine(skin, name + ".png"));
            // Before the skin is chosen, the texture comes from the built-in source.
            TextureLoader.Reload(false);
            Assert.Equal(SkinSource.Fenvivik, TextureLoader.Load(name).Source);
            SkinResources.LoadSkin("ImageSkin");
            TextureLoader.Reload(false);
            fenvivik.Graphics.pTexture texture = TextureLoader.Load(name);
            Assert.Equal(SkinSource.Skin, texture.Source);
            Assert.Equal(48, texture.Width);
        }
        finally
        {
            // Switches back to no skin and reloads so later tests see built-in textures again.
            SkinResources.LoadSkin(null);
            TextureLoader.Reload(false);
            Directory.Delete(skin, true);
        }
    }

    // In the built game: an option and a key binding in the config file are kept through a start and a close.
    [Fact]
    public void SettingsSurviveAGameStartAndClose()
    {
        string game = GameProcess.NewGameFolder();
        // The config file is seeded with one option and one key binding before the first start.
        File.WriteAllText(Path.Combine(game, "fenvivik.cfg"), "MasterVolume = 42\nKeySkip = F\n");
        using (Process process = GameProcess.Start(game, StringTable.Lookup(1402587321)))
        {
            Assert.True(GameProcess.WaitForWindow(60000), "no window opened");
            string log = Path.Combine(game, StringTable.Lookup(1402550213), "runtime.log");
            // Waits up to 240 × 250 ms = 60 s for the runtime log to appear, then a further 3 s.
            for (int i = 0; i < 240 && !File.Exists(log); i++)
                System.Threading.Thread.Sleep(250);
            System.Threading.Thread.Sleep(3000);
            GameProcess.CloseWindows(process);
            Assert.True(process.WaitForExit(30000), "closing the window did not end the game");
        }
        string[] lines = File.ReadAllLines(Path.Combine(game, "fenvivik.cfg"));
        // More than the two seeded lines shows that the game wrote its full config on closing.
        Assert.True(lines.Length > 2, "the game did not save its settings on closing");
        Assert.Contains("MasterVolume = 42", lines);
        // Single checks that KeySkip is written exactly once and not duplicated by the save.
        Assert.Single(lines, "KeySkip = F");
    }

    // In the built game: an item of the options' open Frame Sync Mode list, drawn over the rows under it, takes the
    // click (the window is centred on the 1280x1024 screen; the list opens at its row's third place).
    [Fact]
    public void OpenDropdownListTakesTheClickOnItsItem()
    {
        string game = GameProcess.NewGameFolder();
        using (Process process = GameProcess.Start(game, StringTable.Lookup(1402587321)))
        {
            Assert.True(GameProcess.WaitForWindow(60000), "no window opened");
            // Leaves 8 s for start-up after the first window appears, before input is sent.
            System.Threading.Thread.Sleep(8000);
            GameProcess.Xdotool("key o");
            System.Threading.Thread.Sleep(2000);
            // The search keeps the rows whose names hold "mode": Frame Sync Mode first, Resolution Mode under it.
            GameProcess.Xdotool("type --delay 80 mode");
            System.Threading.Thread.Sleep(2000);
            // Screen coordinates: the first click opens the Frame Sync Mode list, and the second
            // lands on one of its items where it overlaps the row below.
            GameProcess.Xdotool("mousemove 440 352 click 1");
            System.Threading.Thread.Sleep(1000);
            GameProcess.Xdotool("mousemove 418 401 click 1");
            System.Threading.Thread.Sleep(1000);
            GameProcess.CloseWindows(process);
            Assert.True(process.WaitForExit(30000), "closing the window did not end the game");
        }
        // The config written on closing shows that the item, and not the row under it, took the
        // click.
        Assert.Contains("FrameSyncMode = VSync", File.ReadAllLines(Path.Combine(game, "fenvivik.cfg")));
    }

    [Fact]
    public void BlockingHandlerStopsLowerPrioritiesAndHigherRunsFirst()
    {
        string order = string.Empty;
        fenvivik.Input.InputHandlerDelegate low = (s, e) => { order += "low"; return false; };
        fenvivik.Input.InputHandlerDelegate high = (s, e) => { order += "high"; return false; };
        fenvivik.Input.InputHandlerDelegate taker = (s, e) => { order += "take"; return false; };
        // High runs before Normal, and both return false, so the event is not taken and runs
        // "highlow".
        InputState.RegisterHandler(GameState.Confirm, low, MatrixElement.Normal, InputMode.Default);
        InputState.RegisterHandler(GameState.Confirm, high, MatrixElement.High, InputMode.Default);
        try
        {
            Assert.False(InputState.TriggerEvent(GameState.Confirm));
            Assert.Equal("highlow", order);
            // The Medium handler in Take mode runs after High and stops Normal. TriggerEvent
            // reports true although the handler itself returns false.
            InputState.RegisterHandler(GameState.Confirm, taker, MatrixElement.Medium, InputMode.Take);
            order = string.Empty;
            Assert.True(InputState.TriggerEvent(GameState.Confirm));
            Assert.Equal("hightake", order);
        }
        finally
        {
            InputState.UnregisterHandler(low);
            InputState.UnregisterHandler(high);
            InputState.UnregisterHandler(taker);
        }
    }

    [Fact]
    public void FilterThatTakesAKeyStopsOlderFilters()
    {
        bool olderSaw = false;
        KeyboardHandler.KeyPressFilter older = (s, k) => olderSaw = true;
        // Added last, so it runs first. It takes every key, so the older filter is never reached.
        KeyboardHandler.KeyPressFilter taker = (s, k) => true;
        KeyboardHandler.AddFilter(older);
        KeyboardHandler.AddFilter(taker);
        try
        {
            Assert.True(KeyboardHandler.OnKeyDown(Keys.F9));
            Assert.False(olderSaw);
            // Keys.None is reported as not taken, even with the taking filter in place.
            Assert.False(KeyboardHandler.OnKeyDown(Keys.None));
        }
        finally
        {
            KeyboardHandler.RemoveFilter(older);
            KeyboardHandler.RemoveFilter(taker);
            // Releases F9 so it does not stay in pressedKeys for later tests.
            KeyboardHandler.OnKeyUp(Keys.F9);
        }
    }

    // Backspace that empties the hidden typing box returns (a box too narrow for Mono's caret scrolling loops for ever).
    [Fact]
    public void BackspaceThatEmptiesTheTypingBoxReturns()
    {
        using (Form form = new Form())
        {
            fenvivik.Input.ImeTextBox box = new fenvivik.Input.ImeTextBox();
            form.Controls.Add(box);
            form.Show();
            box.Focus();
            box.Text = "b";
            // Puts the caret after the one character so a backspace deletes it and empties the
            // box.
            box.SelectionStart = 1;
            // 0x102 is WM_CHAR, and a character code of 8 is backspace.
            object[] key = { Message.Create(box.Handle, 0x102, (IntPtr)8, IntPtr.Zero) };
            System.Reflection.MethodInfo windowProcedure = typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Runs on a background thread so that a looping WndProc fails the 10 s Join instead of
            // hanging the test run.
            System.Threading.Thread typing = new System.Threading.Thread(() => windowProcedure.Invoke(box, key)) { IsBackground = true };
            typing.Start();
            Assert.True(typing.Join(10000));
            Assert.Equal(string.Empty, box.Text);
        }
    }

    // A click on the game, which gives its control the window's keyboard, leaves the typing with the focused text box.
    [Fact]
    public void ClickOnTheGameLeavesTheKeyboardWithTheFocusedTextBox()
    {
        fenvivik.Framework.GameWindow window = new fenvivik.Framework.GameWindow(new fenvivik.Framework.GLControl.GLControl(OpenTK.Graphics.GraphicsMode.Default, 2, 0, OpenTK.Graphics.GraphicsContextFlags.Default));
        fenvivik.Input.TextInputControl input = new fenvivik.Input.TextInputControl(null);
        fenvivik.GameBase.Form = window;
        try
        {
            window.Show();
            input.Focus();
            // Focusing the GL control stands in for the click on the game. Pumping messages ten
            // times lets the focus events run before the check.
            window.GlControl.Focus();
            for (int i = 0; i < 10; i++)
                Application.DoEvents();
            Assert.True(input.InnerTextBox.Focused);
        }
        finally
        {
            input.Dispose();
            fenvivik.GameBase.Form = null;
            window.Dispose();
        }
    }

    // A click on the game window while a modal dialog has disabled it does not press the game's button, so that
    // it does not place a circle in the editor once the dialog closes.
    [Fact]
    public void ClickOnTheWindowDisabledByADialogDoesNotPressTheButton()
    {
        // The private static mouse-down handler is called by reflection, as the form's event would
        // call it.
        System.Reflection.MethodInfo mouseDown = typeof(Input2).GetMethod("mouseDown", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        fenvivik.GameBase.Form = new fenvivik.Framework.GameWindow(new fenvivik.Framework.GLControl.GLControl(OpenTK.Graphics.GraphicsMode.Default, 2, 0, OpenTK.Graphics.GraphicsContextFlags.Default)) { Enabled = false };
        try
        {
            // While the form is disabled, the click leaves the button released. Once it is
            // enabled, the same click presses it.
            mouseDown.Invoke(null, new object[] { fenvivik.GameBase.Form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            Assert.Equal(Microsoft.Xna.Framework.Input.ButtonState.Released, Input2.GetLeftButtonState());
            fenvivik.GameBase.Form.Enabled = true;
            mouseDown.Invoke(null, new object[] { fenvivik.GameBase.Form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            Assert.Equal(Microsoft.Xna.Framework.Input.ButtonState.Pressed, Input2.GetLeftButtonState());
        }
        finally
        {
            // Releases the static button state so later tests start unpressed.
            Input2.SetLeftButtonState(Microsoft.Xna.Framework.Input.ButtonState.Released);
            fenvivik.GameBase.Form.Dispose();
            fenvivik.GameBase.Form = null;
        }
    }

    [Fact]
    public void WindowModifierKeysMapToTheLeftKeys()
    {
        Assert.Equal(Keys.LeftShift, KeyboardHandler.FromWindowKey(System.Windows.Forms.Keys.ShiftKey));
        Assert.Equal(Keys.LeftControl, KeyboardHandler.FromWindowKey(System.Windows.Forms.Keys.ControlKey));
        Assert.Equal(Keys.Enter, KeyboardHandler.FromWindowKey(System.Windows.Forms.Keys.Return));
        // The Shift modifier bits are stripped from A | Shift, leaving A.
        Assert.Equal(Keys.A, KeyboardHandler.FromWindowKey(System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Shift));
    }

    [Fact]
    public void ManiaLayoutParsesNamesCaseInsensitivelyAndUnknownAsNone()
    {
        // Names are read case-insensitively, with extra spaces and a tab ignored. "bogus" becomes
        // None, and index 4, past the names given, is None as well.
        KeyBinding binding = new KeyBinding(4, KeyLayout.Special, " d  f bogus\tK ");
        Assert.Equal(new[] { Keys.D, Keys.F, Keys.None, Keys.K, Keys.None }, Enumerable.Range(0, 5).Select(i => binding[i, BindingVariant.Current]).ToArray());
        Assert.Equal(KeyBindings.PrimaryKeys[2], binding[2, BindingVariant.Default]);
        // Setting the default key leaves the current key, None from "bogus", unchanged.
        binding[2, BindingVariant.Default] = Keys.Z;
        Assert.Equal(Keys.None, binding[2, BindingVariant.Current]);
    }

    [Fact]
    public void ManiaLayoutWritesEveryColumnButExtraKeysOnlyUpToTheLastBound()
    {
        string separator = StringTable.Lookup(1402489564);
        // All four columns are written, including the None, and the output ends with a separator.
        Assert.Equal(string.Join(separator, "D", "F", "None", "K") + separator, new KeyBinding(4, KeyLayout.Split, "d f bogus k").ToString());
        // With one column, the extra keys up to the last bound one, Space, are written, so the
        // None before it is kept.
        Assert.Equal(string.Join(separator, "D", "None", "Space") + separator, new KeyBinding(1, KeyLayout.Split, "d none space").ToString());
    }

    [Fact]
    public void ConfigValuesParseByTypeAndBadValuesAreIgnored()
    {
        BindableBool toggle = new BindableBool(false);
        // Both "1" and "false" are accepted for a bool.
        ConfigBindings.SetFromString(toggle, "1");
        Assert.True(toggle.Value);
        ConfigBindings.SetFromString(toggle, "false");
        Assert.False(toggle.Value);
        Bindable<Keys> key = new Bindable<Keys>(Keys.A);
        ConfigBindings.SetFromString(key, "space");
        Assert.Equal(Keys.Space, key.Value);
        // A value that does not parse leaves the previous one, as "x7" does for the int below.
        ConfigBindings.SetFromString(key, "not a key");
        Assert.Equal(Keys.Space, key.Value);
        BindableInt number = new BindableInt(5);
        ConfigBindings.SetFromString(number, "x7");
        Assert.Equal(5, number.Value);
    }

    [Fact]
    public void UnknownSettingsAreKeptOnceThroughReloadsAndSaves()
    {
        // The file mixes a comment, an unknown key, a known one and a line without '='. Loading
        // twice checks that the unknown key is not doubled.
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "# comment\nSomethingLater = 3\nBackgroundDim = 12.5\nno equals sign\n");
        ConfigBindings.Load();
        ConfigBindings.Load();
        Assert.Equal(12.5, ConfigBindings.BackgroundDim.Value);
        ConfigBindings.Save();
        string[] lines = ConfigLines();
        Assert.Single(lines, "SomethingLater = 3");
        Assert.Contains("BackgroundDim = 12.5", lines);
        // A setting registered later takes the kept value 3, and saving still writes it only once.
        ConfigBindings.Register("SomethingLater", new BindableInt(0));
        Assert.Equal(3, ((BindableInt)ConfigBindings.Registry["SomethingLater"]).Value);
        ConfigBindings.Save();
        Assert.Single(ConfigLines(), "SomethingLater = 3");
        // Removed so later tests do not see the registered setting.
        ConfigBindings.Registry.Remove("SomethingLater");
    }

    [Fact]
    public void DisposedSettingRowsNoLongerListenToTheirSettings()
    {
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        BindableInt number = new BindableInt(5);
        new BindableSliderRow("Number", number).Dispose();
        // The event field is looked up on BindableDouble and read from the int binding. Null means
        // the disposed row left no handler attached.
        Assert.Null(typeof(BindableDouble).GetField("ValueChanged", flags).GetValue(number));
        Bindable<string> text = new Bindable<string>("a");
        new LabelledTextBox("Text", text).Dispose();
        Assert.Null(typeof(Bindable<string>).GetField("ValueChanged", flags).GetValue(text));
    }
}
