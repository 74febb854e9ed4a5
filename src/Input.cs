/*
 * Keeps the game's mouse and keyboard input state, plus a few sprite and UI helpers. KeyBindings
 * looks up the key for each action on first use, registers a config Bindable for it, and keeps a
 * cache that follows later changes. Window events and the input providers picked in
 * UpdateHandleMouseEvents write the current button states into AtomicValue fields.
 * DetectButtonStateChange compares those states against last-seen copies to report changes.
 * SetMousePosition stores the raw, scaled and rounded positions together, and UpdateCursorState
 * works out the cursor visibility flags on each call. The state-transition methods pass GameState
 * events on to InputState.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Renderers;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Keys = Microsoft.Xna.Framework.Input.Keys;

internal static class KeyBindings
{
    /// <summary>
    /// Cache of each action's key, filled by GetKey and kept current by each registered Bindable's
    /// ValueChanged handler. Both writers lock this dictionary itself.
    /// </summary>
    private static Dictionary<InputAction, Keys> binding_lookup = new Dictionary<InputAction, Keys>();

    private static Dictionary<KeyMode, Dictionary<Keys, InputAction>> mode_binding_lookups = new Dictionary<KeyMode, Dictionary<Keys, InputAction>>();

    /// <summary>
    /// Resolved through StringTable.Lookup once, when KeyBindings is first initialised.
    /// </summary>
    public static string[] EncodedLabels = {
        StringTable.Lookup(1402488374),
        StringTable.Lookup(1402538459),
        StringTable.Lookup(1402538433),
        StringTable.Lookup(1402538480),
        StringTable.Lookup(1402538398),
        StringTable.Lookup(1402538386),
        StringTable.Lookup(1402538368),
        StringTable.Lookup(1402538407),
        StringTable.Lookup(1402538317),
        StringTable.Lookup(1402538359),
        StringTable.Lookup(1402538336),
        StringTable.Lookup(1402538245),
        StringTable.Lookup(1402538293),
        StringTable.Lookup(1402538276),
        StringTable.Lookup(1402538692),
        StringTable.Lookup(1402538733),
        StringTable.Lookup(1402538648),
        StringTable.Lookup(1402538627),
        StringTable.Lookup(1402538676),
        StringTable.Lookup(1402538659),
        StringTable.Lookup(1402538575),
        StringTable.Lookup(1402538615),
        StringTable.Lookup(1402538518),
        StringTable.Lookup(1402538549),
        StringTable.Lookup(1402538964),
        StringTable.Lookup(1402538947),
        StringTable.Lookup(1402538982),
        StringTable.Lookup(1402538900),
        StringTable.Lookup(1402538937),
        StringTable.Lookup(1402538915),
        StringTable.Lookup(1402538829),
        StringTable.Lookup(1402538871),
        StringTable.Lookup(1402538779),
        StringTable.Lookup(1402538764),
        StringTable.Lookup(1402538814),
        StringTable.Lookup(1402538796),
        StringTable.Lookup(1402539226),
        StringTable.Lookup(1402539208),
        StringTable.Lookup(1402539253),
        StringTable.Lookup(1402539166),
        StringTable.Lookup(1402539145),
        StringTable.Lookup(1402539189),
        StringTable.Lookup(1402539171),
        StringTable.Lookup(1402539084),
        StringTable.Lookup(1402539121),
        StringTable.Lookup(1402539034),
        StringTable.Lookup(1402539017),
        StringTable.Lookup(1402539063),
        StringTable.Lookup(1402539045),
        StringTable.Lookup(1402539468),
        StringTable.Lookup(1402539506),
        StringTable.Lookup(1402539488),
        StringTable.Lookup(1402539406),
        StringTable.Lookup(1402526274),
        StringTable.Lookup(1402539447),
        StringTable.Lookup(1402539354),
        StringTable.Lookup(1402539333),
        StringTable.Lookup(1402485249),
        StringTable.Lookup(1402539379),
        StringTable.Lookup(1402539365),
        StringTable.Lookup(1402539285),
        StringTable.Lookup(1402539269),
        StringTable.Lookup(1402539314),
        StringTable.Lookup(1402555897),
        StringTable.Lookup(1402556115),
        StringTable.Lookup(1402555763),
        StringTable.Lookup(1402539296),
        StringTable.Lookup(1402539728),
        StringTable.Lookup(1402526746)
    };

    public static readonly int[] KeyCountChoices = { 4, 13 };

    public static readonly Keys[] PrimaryKeys = { Keys.A, Keys.S, Keys.D, Keys.F, Keys.Space, Keys.J, Keys.K, Keys.L, Keys.OemSemicolon, Keys.Q, Keys.W, Keys.E, Keys.R, Keys.RightAlt, Keys.U, Keys.I, Keys.O, Keys.P };

    public static readonly Keys[] ShiftKeys = { Keys.LeftShift, Keys.RightShift };

    public static readonly Keys[] ControlKeys = { Keys.LeftControl, Keys.RightControl };

    /// <summary>
    /// An action missing from this table gets Keys.None as its starting binding in GetKey.
    /// </summary>
    static readonly Dictionary<InputAction, Keys> defaults = new Dictionary<InputAction, Keys>
    {
        [InputAction.Skip] = Keys.Space, [InputAction.Pause] = Keys.Escape, [InputAction.QuickRetry] = Keys.OemTilde,
        [InputAction.ToggleChat] = Keys.F8, [InputAction.Screenshot] = Keys.F12, [InputAction.VolumeUp] = Keys.Up, [InputAction.VolumeDown] = Keys.Down,
        [InputAction.LeftClick] = Keys.Z, [InputAction.RightClick] = Keys.X,
    };

    /// <summary>
    /// The key bound to an action; the binding is kept in the config file under the action's name.
    /// </summary>
    internal static Keys GetKey(InputAction action)
    {
        // The lock covers the check-then-register path, so two threads asking for the same new
        // action cannot both register a Bindable under the same config name.
        lock (binding_lookup)
        {
            // The first lookup of an action creates its binding. Later lookups are served from the
            // cache alone.
            if (!binding_lookup.TryGetValue(action, out Keys key))
            {
                Bindable<Keys> b = new Bindable<Keys>(defaults.TryGetValue(action, out key) ? key : Keys.None);
                // The Bindable's Default is the same starting value, so resetting the binding
                // returns to the table entry or to Keys.None.
                b.Default = b.Value;
                // The config name is "Key" followed by the action name, for example "KeySkip". Set
                // rebuilds the same string to find the Bindable again.
                ConfigBindings.Register(@"Key" + action, b);
                b.ValueChanged += (s, e) => { lock (binding_lookup) binding_lookup[action] = b.Value; };
                // The cached key is read back from b.Value after registration rather than from the
                // defaults table. Whatever value the Bindable holds once registered becomes the
                // binding.
                binding_lookup[action] = key = b.Value;
            }
            return key;
        }
    }

    /// <summary>
    /// Calling GetKey first makes sure the Bindable exists in ConfigBindings.Registry, so the
    /// lookup and cast below find it. The cache then follows the new value through the ValueChanged
    /// handler added in GetKey.
    /// </summary>
    internal static void Set(InputAction action, Keys key)
    {
        GetKey(action);
        ((Bindable<Keys>)ConfigBindings.Registry[@"Key" + action]).Value = key;
    }
}

internal sealed partial class VideoSprite : Sprite
{
    /// <summary>
    /// Computed once in the constructor. A later SetDelay does not update it.
    /// </summary>
    internal int StartOffset;

    private int _delay;
    internal bool IsLooping;

    internal VideoTexture Video;
    private int musicStart;

    /// <summary>
    /// The base sprite gets no texture. Its size and origin come from the video, which is loaded
    /// first.
    /// </summary>
    internal VideoSprite(string filename, SkinSource source, Origin2 fieldType, int delay = 0)
        : base(null, SpriteType.Video, Anchor.Centre, fieldType, Vector2.Zero, 0.1f, true, Color.White, null)
    {
        Video = new VideoTexture(filename, source, fieldType);

        // The game clock GameBase.Time is added to the delay only for StandardSnapTopLeft. Other field types
        // use the delay alone.
        SetDelay((fieldType == Origin2.StandardSnapTopLeft ? GameBase.Time : 0) + delay);

        // For example, a delay of 500 on a Standard field with FirstFrameTime 40 gives StartOffset
        // 540. On StandardSnapTopLeft, GameBase.Time is added on top of that.
        StartOffset = GetDelay() + Video.FirstFrameTime;

        TextureWidth = DisplayWidth = Video.GetWidth();
        TextureHeight = DisplayHeight = Video.GetHeight();
        // The origin is the centre, found by integer division. A width of 641 gives an X origin of
        // 320.
        OriginPosition = new Vector2(Video.GetWidth() / 2, Video.GetHeight() / 2);
    }

    /// <summary>
    /// Shorthand for a beatmap video on a Standard field.
    /// </summary>
    internal VideoSprite(string filename, int delay) : this(filename, SkinSource.Beatmap, Origin2.Standard, delay)
    {
    }

    /// <summary>
    /// The video, or null when no frame could be read from the file.
    /// </summary>
    internal VideoTexture GetVideo() => Video.FrameCount > 0 ? Video : null;

    internal void Pause() => Video.Pause();

    /// <summary>
    /// The delay before the video starts, in milliseconds.
    /// </summary>
    internal int GetDelay() => _delay;

    /// <summary>
    /// Changes only the stored delay. StartOffset keeps the value computed at construction.
    /// </summary>
    internal void SetDelay(int delay) => _delay = delay;
}

/// <summary>
/// Orders drawables by Depth in ascending order, so lower depths sort first.
/// </summary>
internal sealed class ObjectTimeComparer : IComparer<Drawable2>
{
    #region IComparer<Drawable2> Members

    public int Compare(Drawable2 x, Drawable2 y)
    {
        return x.Depth.CompareTo(y.Depth);
    }

    #endregion
}

internal sealed partial class ButtonRow : InputSprite
{
    /// <summary>
    /// Handlers added through AddCheckboxHandler. They run when the checkbox is clicked, with the
    /// row as sender.
    /// </summary>
    private EventHandler selectionChangedForwarder;
    /// <summary>
    /// Handlers added through AddLabelSelectedHandler. They are reached through the
    /// OnSelectionChanged forwarder set up in the constructor.
    /// </summary>
    private EventHandler itemLabelSelected;
    /// <summary>
    /// Held at Labels[0]. RefreshSelection skips it when looking for the selected tab.
    /// </summary>
    private ButtonGroup checkbox;

    internal ButtonRow(SpriteManager2 tex, int val, Vector2 pos, float width, bool fixedTextWidth, Color col)
        : base(tex, val, pos, width, fixedTextWidth, col)
    {
        // The checkbox goes into a grid with UserId columns. The column is Labels.Count % UserId
        // and the row is Labels.Count / UserId. With UserId 4 and 6 labels: X = pos.X + 2*74 +
        // 1*10 = pos.X + 158, and Y = pos.Y + 6 - 14*2 = pos.Y - 22. A UserId of zero throws
        // DivideByZeroException.
        Vector2 checkboxPos = new Vector2(pos.X + Labels.Count % UserId * 74 + Labels.Count / UserId * 10, pos.Y + 6f - 14 * (1 + Labels.Count / UserId));
        checkbox = new ButtonGroup(checkboxPos, 1f, false, false);
        checkbox.AddClickHandler(new EventHandler(OnCheckboxClicked));
        // Its sprites are added both to the row's own list and to the sprite manager, so they are
        // drawn and handled along with the row.
        Sprites.AddRange(checkbox.children);
        tex.Add(checkbox.children);
        // The insert comes after the position is computed, so the Count used above does not
        // include the checkbox.
        Labels.Insert(0, checkbox);
        // The lambda reads itemLabelSelected when the event fires. Handlers added later still run.
        OnSelectionChanged += (sender, e) => itemLabelSelected?.Invoke(sender, e);
    }

    /// <summary>
    /// The checkbox's click is forwarded to the handlers registered with AddCheckboxHandler.
    /// </summary>
    private void OnCheckboxClicked(object sender, EventArgs e)
    {
        selectionChangedForwarder?.Invoke(this, e);
    }

    internal void AddCheckboxHandler(EventHandler handler)
    {
        selectionChangedForwarder += handler;
    }

    /// <summary>
    /// Handlers run when one of the row's item labels is selected.
    /// </summary>
    internal void AddLabelSelectedHandler(EventHandler handler)
    {
        itemLabelSelected += handler;
    }

    /// <summary>
    /// Shows the selected tab as selected again after tabs were added or removed.
    /// </summary>
    internal void RefreshSelection()
    {
        // Find returns the first selected label that is not the checkbox. When no label is
        // selected, nothing is changed.
        TruncatedLabel selected = Labels.Find(l => l.isSelected && l != checkbox);
        if (selected != null)
            SetSelected(selected.Target, false, false);
    }
}

internal class EmptyTextSprite : TextBox2
{
    private bool _showCursor;
    private string _inner_text;

    /// <summary>
    /// The text starts empty. With addClickHandler set, the frame is made invisible, both
    /// backgrounds become transparent white and the frame text is bold. Without it, the base
    /// TextBox2 look is kept.
    /// </summary>
    public EmptyTextSprite(int val, Vector2 pos, float width, bool addClickHandler = true, float depth = 0.98f)
        : base(string.Empty, val, pos, width, depth, false)
    {
        if (addClickHandler)
        {
            Frame.Opacity = 0;
            SetFocusedBackground(Color.TransparentWhite);
            SetIdleBackground(Color.TransparentWhite);
            Frame.SetBold(true);
        }
    }
}

internal static partial class Input2
{
    internal static long Timestamp;
    internal static int ClickCount;
    internal static int PressCount;
    internal static float Sensitivity;

    /// <summary>
    /// The total of wheel deltas received from the window since the last ApplyMouseWheel, which
    /// uses it and then sets it back to zero.
    /// </summary>
    private static int MouseWheelDelta;
    internal static int PendingWheelDelta => MouseWheelDelta;

    internal static Vector2 LastPosition = Vector2.Zero;
    internal static int PendingEvents;

    public static bool LeftHeld;
    public static bool RightHeld;
    internal static bool MiddleHeld;

    public static MouseButtons PressedButtons;
    public static MouseButtons ReleasedButtons;

    /// <summary>
    /// The X2 state seen on the previous HandleEscapeAndSkipKeys call, used to send Skip only on
    /// the press edge.
    /// </summary>
    internal static ButtonState PreviousSkipState;
    /// <summary>
    /// The X1 state seen on the previous HandleEscapeAndSkipKeys call, used to send Escape only on
    /// the press edge.
    /// </summary>
    internal static ButtonState PreviousEscapeState;
    internal static bool IsCursorOverGame;

    internal static MouseButtons ChangedButtons;
    internal static MouseButtons PreviousButtons;

    /// <summary>
    /// Last-seen copies checked by DetectButtonStateChange. The setters copy a Pressed value here
    /// at once, so a press leaves the pair equal. A release updates only the current state, so
    /// DetectButtonStateChange reports it.
    /// </summary>
    private static ButtonState lastLeftButton;
    private static ButtonState lastRightButton;
    private static ButtonState lastMiddleButton;
    private static ButtonState lastX1Button;
    private static ButtonState lastX2Button;

    internal static bool IsCursorLocked;
    internal static bool ShowCursor;
    internal static bool ForceCursor;
    internal static bool CursorAllowed;

    /// <summary>
    /// Current button states. They are written from window event handlers and from input snapshots,
    /// and read by the game loop.
    /// </summary>
    private static readonly AtomicValue<ButtonState> x1Button = new AtomicValue<ButtonState>(ButtonState.Released);
    private static readonly AtomicValue<ButtonState> x2Button = new AtomicValue<ButtonState>(ButtonState.Released);
    private static readonly AtomicValue<ButtonState> leftButton = new AtomicValue<ButtonState>(ButtonState.Released);
    private static readonly AtomicValue<ButtonState> middleButton = new AtomicValue<ButtonState>(ButtonState.Released);
    private static readonly AtomicValue<ButtonState> rightButton = new AtomicValue<ButtonState>(ButtonState.Released);

    /// <summary>
    /// Held by SetMousePosition while it writes the raw, scaled and client-point positions as one
    /// group.
    /// </summary>
    internal static readonly object MouseSyncLock = new object();

    private static readonly AtomicValue<Vector2> MousePositionUntransformed = new AtomicValue<Vector2>(Vector2.Zero);
    private static readonly AtomicValue<Vector2> MousePosition = new AtomicValue<Vector2>(Vector2.Zero);
    private static readonly AtomicValue<Point> mouseState = new AtomicValue<Point>(Point.Zero);

    /// <summary>
    /// Taken by ApplyInputSnapshotLocked and DetectButtonStateChange, so a locked snapshot and a
    /// change check cannot interleave.
    /// </summary>
    internal static readonly object ButtonLock = new object();

    /// <summary>
    /// Uses the rounded point stored by SetMousePosition, not the live cursor.
    /// </summary>
    internal static bool IsMouseInBounds()
    {
        return GameBase.GameArea.Contains(GetMouseClientPoint());
    }

    internal static ButtonState GetLeftButtonState()
    {
        return leftButton.Get();
    }

    /// <summary>
    /// A Pressed value is also copied to lastLeftButton, so DetectButtonStateChange does not report
    /// the press. A Released value is stored in the current state only. The other four setters
    /// follow the same rule.
    /// </summary>
    internal static void SetLeftButtonState(ButtonState value)
    {
        if (value == ButtonState.Pressed)
            lastLeftButton = value;
        leftButton.Set(value);
    }

    internal static ButtonState GetRightButtonState()
    {
        return rightButton.Get();
    }

    internal static void SetRightButtonState(ButtonState value)
    {
        if (value == ButtonState.Pressed)
            lastRightButton = value;
        rightButton.Set(value);
    }

    internal static ButtonState GetMiddleButtonState()
    {
        return middleButton.Get();
    }

    internal static void SetMiddleButtonState(ButtonState value)
    {
        if (value == ButtonState.Pressed)
            lastMiddleButton = value;
        middleButton.Set(value);
    }

    internal static ButtonState GetX1ButtonState()
    {
        return x1Button.Get();
    }

    internal static void SetX1ButtonState(ButtonState value)
    {
        if (value == ButtonState.Pressed)
            lastX1Button = value;
        x1Button.Set(value);
    }

    internal static ButtonState GetX2ButtonState()
    {
        return x2Button.Get();
    }

    internal static void SetX2ButtonState(ButtonState value)
    {
        if (value == ButtonState.Pressed)
            lastX2Button = value;
        x2Button.Set(value);
    }

    /// <summary>
    /// Mouse events from the window set the button states on the window's thread. KeyDown and KeyUp
    /// convert WinForms key codes before passing them to KeyboardHandler. The providers are added
    /// in priority order, because UpdateHandleMouseEvents picks the first complete one in list
    /// order.
    /// </summary>
    internal static void HookWindowEvents()
    {
        GameBase.Form.Deactivate += deactivate;
        GameBase.Form.MouseWheel += mouseWheel;
        GameBase.Form.MouseDown += mouseDown;
        GameBase.Form.MouseUp += mouseUp;
        GameBase.Form.MouseWheel += mouseWheel;
        GameBase.Form.KeyDown += (s, e) => KeyboardHandler.OnKeyDown(KeyboardHandler.FromWindowKey(e.KeyCode));
        GameBase.Form.KeyUp += (s, e) => KeyboardHandler.OnKeyUp(KeyboardHandler.FromWindowKey(e.KeyCode));
        // Pen, raw mouse and touch take the cursor in this order; without them the cursor is polled.
        InputState.AddProvider(new PointerInput());
        // The CursorTrail2 and RawKeyboardHandler providers are added only when raw input is
        // enabled in the config.
        if ((bool)ConfigBindings.EnableRawInput)
        {
            InputState.AddProvider(new CursorTrail2());
            InputState.AddProvider(new RawKeyboardHandler());
        }
        InputState.AddProvider(new MouseInput());
        InputState.AddProvider(new JoystickInputHandler());
    }

    /// <summary>
    /// The position is taken from the source only while AimCorrector.LastTime is zero or less, or
    /// while Player.eom holds. LastTime is then set to zero. A button that returns null leaves its
    /// current state unchanged.
    /// </summary>
    internal static void ApplyInputSnapshot(IMouseSource source)
    {
        if (AimCorrector.LastTime <= 0d || Player.eom)
        {
            AimCorrector.LastTime = 0d;
            SetMousePosition(source.GetPosition());
        }

        if (source.GetLeftButton().HasValue)
            SetLeftButtonState(source.GetLeftButton().Value);

        if (source.GetRightButton().HasValue)
            SetRightButtonState(source.GetRightButton().Value);

        if (source.GetMiddleButton().HasValue)
            SetMiddleButtonState(source.GetMiddleButton().Value);

        if (source.GetXButton1().HasValue)
            SetX1ButtonState(source.GetXButton1().Value);

        if (source.GetXButton2().HasValue)
            SetX2ButtonState(source.GetXButton2().Value);
    }

    /// <summary>
    /// Applies the same button rules as ApplyInputSnapshot under ButtonLock, but never touches the
    /// position.
    /// </summary>
    internal static void ApplyInputSnapshotLocked(IMouseSource source)
    {
        lock (ButtonLock)
        {
            if (source.GetLeftButton().HasValue)
                SetLeftButtonState(source.GetLeftButton().Value);

            if (source.GetRightButton().HasValue)
                SetRightButtonState(source.GetRightButton().Value);

            if (source.GetMiddleButton().HasValue)
                SetMiddleButtonState(source.GetMiddleButton().Value);

            if (source.GetXButton1().HasValue)
                SetX1ButtonState(source.GetXButton1().Value);

            if (source.GetXButton2().HasValue)
                SetX2ButtonState(source.GetXButton2().Value);
        }
    }

    internal static void SetMousePosition(Vector2 state)
    {
        lock (MouseSyncLock)
        {
            SetRawMousePosition(state);
            // Scaled position = (raw + (0, GetViewportOffsetY)) / qoj. For raw (100, 50), GetViewportOffsetY 10 and qoj 2, this
            // gives (50, 30).
            SetScaledMousePosition((GetRawMousePosition() + new Vector2(0f, GameBase.GetViewportOffsetY())) / GameBase.Window.GetRatio());

            // Math.Round rounds halves to even, so (10.5, 3.4) is stored as (10, 3).
            SetMouseClientPoint(new Point((int)Math.Round(state.X), (int)Math.Round(state.Y)));

            // InputState is given the raw, untransformed position.
            InputState.UpdateMousePosition(state);

            // When both flags hold, the left, right and middle buttons and their last-seen copies
            // are forced to Released after every position update. The X buttons are left as they
            // are.
            if (Player.eon && (bool)ConfigBindings.EnableBlurEffects)
            {
                lastLeftButton = ButtonState.Released;
                leftButton.Set(ButtonState.Released);
                lastRightButton = ButtonState.Released;
                rightButton.Set(ButtonState.Released);
                lastMiddleButton = ButtonState.Released;
                middleButton.Set(ButtonState.Released);
            }
        }
    }

    internal static void SetMousePointPosition(Point state)
    {
        SetMousePosition(new Vector2(state.X, state.Y));
    }

    /// <summary>
    /// Does nothing while the game is inactive unless now is set. Off the window's thread, the move
    /// is posted through BeginInvoke. PointCapture.MoveCursor then calls back with now true, so the
    /// second pass skips the activity check.
    /// </summary>
    internal static void SetCursorScreenPosition(Point position, bool now)
    {
        PointCapture capture = new PointCapture();
        capture.TargetPoint = position;

        if (now || GameBase.IsActive)
        {
            if (GameBase.Form.InvokeRequired)
            {
                GameBase.Form.BeginInvoke((MethodInvoker)capture.MoveCursor);
                return;
            }

            Point gameWindowLocation = GameBase.GetGameAreaLocation();
            // The target is relative to the game area. It is shifted by the area's location inside
            // the form, then converted to screen space. For target (100, 50) and area location (8,
            // 30), the client point is (108, 80).
            Cursor.Position = GameBase.Form.PointToScreen(new System.Drawing.Point(capture.TargetPoint.X + gameWindowLocation.X, capture.TargetPoint.Y + gameWindowLocation.Y));
        }
    }

    /// <summary>
    /// Gets the cursor position relative to the game area.
    /// </summary>
    internal static Point GetClientMousePosition()
    {
        // Reverses SetCursorScreenPosition: screen to form client space, then minus the game area
        // location.
        System.Drawing.Point client = GameBase.Form.PointToClient(Cursor.Position);
        Point gWL = GameBase.GetGameAreaLocation();

        return new Point(client.X - gWL.X, client.Y - gWL.Y);
    }

    internal static Point GetMouseClientPoint()
    {
        return mouseState.Get();
    }

    private static void SetMouseClientPoint(Point p)
    {
        mouseState.Set(p);
    }

    internal static Vector2 GetScaledMousePosition()
    {
        return MousePosition.Get();
    }

    private static void SetScaledMousePosition(Vector2 value)
    {
        MousePosition.Set(value);
    }

    public static Vector2 GetRawMousePosition()
    {
        return MousePositionUntransformed.Get();
    }

    private static void SetRawMousePosition(Vector2 value)
    {
        MousePositionUntransformed.Set(value);
    }

    /// <summary>
    /// Returns the raw position, not the scaled one.
    /// </summary>
    internal static Vector2 GetMousePosition()
    {
        return GetRawMousePosition();
    }

    /// <summary>
    /// Goes through SetMousePosition, so all stored copies and InputState are updated together.
    /// </summary>
    internal static void ResetMousePosition()
    {
        SetMousePosition(InputState.mouseDelta);
    }

    /// <summary>
    /// The position is rounded half to even, then checked as a point.
    /// </summary>
    internal static bool IsVectorInsideBounds(Vector2 position, int border)
    {
        return IsPointInsideBounds(new Point((int)Math.Round(position.X), (int)Math.Round(position.Y)), border);
    }

    internal static bool IsPointInsideBounds(Point mouseState, int border)
    {
        // The border shrinks the window on each side. For a width of 800 and a border of 10, X
        // values from 10 to 789 are inside.
        return mouseState.X >= border && mouseState.X < GameBase.Window.Width - border && mouseState.Y >= border & mouseState.Y < GameBase.Window.Height - border;
    }

    internal static void SetDefaultCursor()
    {
        SetCursor(Cursors.Arrow);
    }

    /// <summary>
    /// Assigns only on a change, so the form's cursor is not reset on every call.
    /// </summary>
    internal static void SetCursor(Cursor cursor)
    {
        if (GameBase.Form.Cursor != cursor)
            GameBase.Form.Cursor = cursor;
    }

    /// <summary>
    /// Works out the three cursor flags for the current mode, brings the system cursor's visibility
    /// in line with ShowCursor, then fades the in-game cursor sprite toward CursorAllowed.
    /// </summary>
    internal static void UpdateCursorState()
    {
        // In this mode the system cursor is always forced on. The in-game cursor is allowed only
        // in Play when IsReplaying() holds.
        if (GameBase.ohp)
        {
            CursorAllowed = GameBase.Mode == FenvivikModes.Play && InputState.IsReplaying();
            ForceCursor = true;
            ShowCursor = true;
        }
        else
        {
            CursorAllowed = InputState.allowGameCursor && GameBase.Mode != FenvivikModes.Edit && (InputState.IsReplaying() || PlayfieldState.GetControlMode() != ControlMode.Chat);
            CursorAllowed &= GameBase.Mode != FenvivikModes.Play || Player.Current == null || !Player.Current.HidesCursor();
            // While the game is active in Menu, the in-game cursor is not allowed once
            // GameBase.IdleTime reaches 5000.
            CursorAllowed &= !GameBase.IsActive || GameBase.Mode != FenvivikModes.Menu || GameBase.IdleTime < 5000;
            CursorAllowed &= GameBase.Mode != FenvivikModes.Exit;
            ForceCursor = PlayfieldState.GetControlMode() == ControlMode.Chat || GameBase.Mode == FenvivikModes.Edit || GameBase.Mode == FenvivikModes.Play && InputState.IsReplaying() && InputState.forceCursorInReplay || GameBase.QueuedMode == FenvivikModes.Exit || GameBase.IsWindowUnfocused();
            // When not forced, the system cursor is shown only if both the stored point lies
            // outside the game area and the live client position lies outside the window.
            ShowCursor = ForceCursor || !IsMouseInBounds() && !IsPointInsideBounds(GetClientMousePosition(), 0);
        }

        // Cursor.Show and Cursor.Hide are called only when the tracked state changes. The Windows
        // display counter behind them therefore moves one step each time.
        if (ShowCursor != GameBase.CursorShown)
        {
            GameBase.CursorShown = ShowCursor;
            if (ShowCursor)
                Cursor.Show();
            else
                Cursor.Hide();
        }

        if (InputState.cursorSprite == null)
            return;
        // Already fully visible while allowed, or fully hidden while not allowed: nothing to do.
        if (CursorAllowed && InputState.cursorSprite.Opacity == 1f || !CursorAllowed && InputState.cursorSprite.Opacity == 0f)
            return;
        // A fade already running on the sprite is left to finish. The predicate is created on
        // first use and reused after that.
        if (InputState.cursorSprite.Transformations.Find(PredicateCache.Predicate ?? (PredicateCache.Predicate = new Predicate<Transformation>(PredicateCache.Instance.IsFade))) != null)
            return;

        if (CursorAllowed)
        {
            // Fading in takes 100, while fading out below takes 300.
            InputState.cursorSprite.FadeIn(100, EasingType.None, 0);
            return;
        }

        InputState.cursorSprite.FadeOut(300, EasingType.None, 0);
    }

    /// <summary>
    /// Chooses the first provider, in list order, that reports IsComplete and is an IMouseSource.
    /// Every provider gets SetActive, and only the winner gets true: providers before it see
    /// clicked still null, and those after it do not match. Returns null, and applies nothing, when
    /// no provider is complete.
    /// </summary>
    internal static IMouseSource UpdateHandleMouseEvents(List<IStateProvider> handlers)
    {
        IMouseSource clicked = null;
        IMouseSource fallback = null;
        IMouseSource fallback2 = null;

        foreach (IStateProvider thisHandler in handlers)
        {
            if (clicked == null && thisHandler.IsComplete() && thisHandler is IMouseSource)
                clicked = (IMouseSource)thisHandler;
            // The PointerInput and CursorTrail2 providers are recorded whether or not they are
            // complete. If a type appears more than once, the last one counts.
            if (thisHandler is PointerInput)
                fallback = (IMouseSource)thisHandler;
            if (thisHandler is CursorTrail2)
                fallback2 = (IMouseSource)thisHandler;

            thisHandler.SetActive((object)clicked == thisHandler);
        }

        if (clicked != null)
        {
            if (clicked is PointerInput || clicked is CursorTrail2)
            {
                if (fallback != null && fallback2 != null)
                    Player.SetPointerOffsets(fallback.GetPosition() - GetMousePosition(), fallback2.GetPosition() - GetMousePosition());
            }
            ApplyInputSnapshot(clicked);
        }
        return clicked;
    }

    /// <summary>
    /// Turns an X1 press into an Escape key-down and an X2 press into a key-down of the Skip
    /// binding, only on the Released-to-Pressed edge. No matching key-up is sent.
    /// </summary>
    internal static void HandleEscapeAndSkipKeys()
    {
        // With both flags set, the left, right and middle states are cleared and the X buttons are
        // not checked.
        if (Player.eon && (bool)ConfigBindings.EnableBlurEffects)
        {
            ClearButtonStates();
            return;
        }

        if (GameBase.IsActive && GameBase.Mode != FenvivikModes.Edit && GameBase.Mode != FenvivikModes.Menu)
        {
            if (GetX1ButtonState() == ButtonState.Pressed && PreviousEscapeState != GetX1ButtonState())
            {
                KeyboardHandler.OnKeyDown(Keys.Escape);
            }
            // Updated on every active call outside Edit and Menu, so a held button fires only
            // once.
            PreviousEscapeState = GetX1ButtonState();

            if (GetX2ButtonState() == ButtonState.Pressed && PreviousSkipState != GetX2ButtonState())
            {
                KeyboardHandler.OnKeyDown(KeyBindings.GetKey(InputAction.Skip));
            }
            PreviousSkipState = GetX2ButtonState();
        }
    }

    /// <summary>
    /// Records the time before triggering, so handlers of the Playing event see the new
    /// lastPlayPauseTime.
    /// </summary>
    internal static void EnterPlayState()
    {
        InputState.lastPlayPauseTime = GameBase.Time;
        InputState.TriggerEvent(GameState.Playing);
    }

    internal static void EnterPauseState()
    {
        InputState.lastPlayPauseTime = GameBase.Time;
        InputState.TriggerEvent(GameState.Paused);
    }

    internal static void EnterResultsState()
    {
        InputState.TriggerEvent(GameState.Results);
        // Results sets inResultsState, which ExitSpecialState clears again.
        InputState.inResultsState = true;
    }

    /// <summary>
    /// When replay recording is enabled, not in Cinema play, and the cursor is not hidden, an
    /// additive effect sprite appears at InputState.mouseDelta. It starts at opacity 0.2 and fades
    /// out over 700 while scaling from 0.05 to 0.5 over the same 700. The Overlay event is
    /// triggered in every case.
    /// </summary>
    internal static void ShowOverlayAndEnterState()
    {
        if ((bool)ConfigBindings.EnableReplayRecording)
        {
            if (GameBase.Mode != FenvivikModes.Play || !ModState.IsActive(Mods.Cinema))
            {
                if (Player.Current == null || !Player.Current.HidesCursor())
                {
                    pTexture texture = TextureLoader.Load(StringTable.Lookup(1402539876), SkinSource.All, null);
                    // If the first lookup across all skin sources finds nothing, a second texture
                    // is taken from the Fenvivik source.
                    if (texture == null)
                        texture = TextureLoader.Load(StringTable.Lookup(1402529858), SkinSource.Fenvivik, null);

                    Sprite sprite = new Sprite(texture, SpriteType.Effect, Anchor.Centre, Origin2.StandardSnapTopLeft, InputState.mouseDelta, 0.2f, false, Color.White, null);
                    sprite.Additive = true;
                    sprite.Opacity = 0.2f;
                    sprite.FadeOut(700, EasingType.None, 0);
                    sprite.Transformations.Add(new Transformation(TransformType.Scale, 0.05f, 0.5f, GameBase.Time, GameBase.Time + 700, EasingType.Out));
                    GameBase.TopSpriteManager.Add(sprite);
                }
            }
        }
        InputState.TriggerEvent(GameState.Overlay);
    }

    internal static void LeaveGameplayState()
    {
        // The shared sprite is cleared and the idle status is sent only while IsCursorLocked is
        // set. Input is unlocked either way.
        if (IsCursorLocked)
        {
            SpriteManager2.SharedSprite = null;
            BanchoSession.SetIdleStatus();
        }
        SpriteManager2.SetInputLocked(false);
        InputState.TriggerEvent(GameState.Leaving);
    }

    internal static void LockScene()
    {
        SpriteManager2.SetInputLocked(true);
    }

    internal static void ResumeScene()
    {
        // Resumed is triggered before input is unlocked, so its handlers still run with input
        // locked.
        InputState.TriggerEvent(GameState.Resumed);
        SpriteManager2.UnlockInput();
    }

    internal static void ResetScoreState()
    {
        InputState.TriggerEvent(GameState.ScoreReset);
        // The stored wheel value is cleared along with the score reset.
        InputState.mouseWheelValue = 0;
    }

    internal static void ExitSpecialState()
    {
        InputState.TriggerEvent(GameState.Normal);
        InputState.inResultsState = false;
    }

    /// <summary>
    /// Each true argument adds its own flag. For example, mouseLeft with keyRight gives Left1 |
    /// Right2.
    /// </summary>
    public static pButtonState BuildButtonFlags(bool mouseLeft, bool keyLeft, bool mouseRight, bool keyRight, bool smoke)
    {
        pButtonState state = pButtonState.None;

        if (mouseLeft)
            state |= pButtonState.Left1;

        if (keyLeft)
            state |= pButtonState.Left2;

        if (mouseRight)
            state |= pButtonState.Right1;

        if (keyRight)
            state |= pButtonState.Right2;

        if (smoke)
            state |= pButtonState.Smoke;

        return state;
    }

    /// <summary>
    /// On focus loss, all five buttons are set to Released so none stays held. Releases leave the
    /// last-seen copies as they were, so DetectButtonStateChange reports any button that was down.
    /// </summary>
    private static void deactivate(object sender, EventArgs e)
    {
        SetLeftButtonState(ButtonState.Released);
        SetRightButtonState(ButtonState.Released);
        SetMiddleButtonState(ButtonState.Released);
        SetX1ButtonState(ButtonState.Released);
        SetX2ButtonState(ButtonState.Released);
    }

    private static void mouseWheel(object sender, MouseEventArgs e)
    {
        // Deltas add up until ApplyMouseWheel uses them. Two notches up at the standard 120 per
        // notch give 240.
        MouseWheelDelta += e.Delta;
    }

    private static void mouseUp(object sender, MouseEventArgs e)
    {
        // When InputState.DeferRelease returns true, it has taken a callback that calls mouseUp
        // again with the same arguments, and nothing is released now.
        if (InputState.DeferRelease(e.Button, () => mouseUp(sender, e))) return;
        switch (e.Button)
        {
            case MouseButtons.Left:
                SetLeftButtonState(ButtonState.Released);
                return;
            case MouseButtons.Right:
                SetRightButtonState(ButtonState.Released);
                return;
            case MouseButtons.Middle:
                SetMiddleButtonState(ButtonState.Released);
                return;
            case MouseButtons.XButton1:
                SetX1ButtonState(ButtonState.Released);
                return;
            case MouseButtons.XButton2:
                SetX2ButtonState(ButtonState.Released);
                return;
        }
    }

    private static void mouseDown(object sender, MouseEventArgs e)
    {
        // A modal dialog disables the window, which then still hears the clicks made on it: they are the dialog's.
        if (!GameBase.Form.Enabled)
            return;
        switch (e.Button)
        {
            case MouseButtons.Left:
                SetLeftButtonState(ButtonState.Pressed);
                return;
            case MouseButtons.Right:
                SetRightButtonState(ButtonState.Pressed);
                return;
            case MouseButtons.Middle:
                SetMiddleButtonState(ButtonState.Pressed);
                return;
            case MouseButtons.XButton1:
                SetX1ButtonState(ButtonState.Pressed);
                return;
            case MouseButtons.XButton2:
                SetX2ButtonState(ButtonState.Pressed);
                return;
        }
    }

    /// <summary>
    /// On any difference, all five last-seen copies are brought up to date and true is returned
    /// once. The next call returns false until a state changes again.
    /// </summary>
    internal static bool DetectButtonStateChange()
    {
        lock (ButtonLock)
        {
            if (lastLeftButton != leftButton.Get() ||
                lastRightButton != rightButton.Get() ||
                lastMiddleButton != middleButton.Get() ||
                lastX1Button != x1Button.Get() ||
                lastX2Button != x2Button.Get())
            {
                lastLeftButton = leftButton.Get();
                lastRightButton = rightButton.Get();
                lastMiddleButton = middleButton.Get();
                lastX1Button = x1Button.Get();
                lastX2Button = x2Button.Get();

                return true;
            }

            return false;
        }
    }

    internal static void ApplyMouseWheel()
    {
        if (MouseWheelDelta == 0)
            return;
        // Only the sign matters: +240 calls EnterPlayState once, and -120 calls EnterPauseState
        // once.
        if (MouseWheelDelta > 0)
            EnterPlayState();
        else
            EnterPauseState();
        MouseWheelDelta = 0;
    }

    /// <summary>
    /// Clears the left, right and middle states and their last-seen copies. The X buttons are left
    /// as they are.
    /// </summary>
    internal static void ClearButtonStates()
    {
        lastLeftButton = ButtonState.Released;
        leftButton.Set(ButtonState.Released);
        lastRightButton = ButtonState.Released;
        rightButton.Set(ButtonState.Released);
        lastMiddleButton = ButtonState.Released;
        middleButton.Set(ButtonState.Released);
    }

    [Serializable]
    private sealed partial class PredicateCache
    {
        public static Predicate<Transformation> Predicate;
        public static readonly PredicateCache Instance = new PredicateCache();

        internal bool IsFade(Transformation t) => t.Type == TransformType.Fade;
    }

    private sealed partial class PointCapture
    {
        public Point TargetPoint;

        internal void MoveCursor() => SetCursorScreenPosition(TargetPoint, true);
    }
}
