/*
 * Keeps the game's input state in static fields that the rest of the game reads during each frame.
 * Update runs once a frame. It lets each registered provider poll, derives one-frame press and
 * release edges for the mouse buttons by comparing them with the previous frame, and merges mouse
 * and bound-key presses into one button flag set. It then raises MouseDown, MouseUp and Click
 * through handler registries ordered by priority, and finally runs the releases deferred by
 * DeferRelease. NextReplayFrame instead loads the cursor and held buttons from a replay's recorded
 * frames. Handler registration and the deferred-action queue are locked, so other threads can add
 * to them.
 */
using System.Collections.Generic;
using fenvivik_common.Bancho.Objects;
using XButtonState = Microsoft.Xna.Framework.Input.ButtonState;

/// <summary>
/// Reads and stores info about all posibble input events (mouse, keyboard, joystick...)
/// </summary>
internal static class InputState
{
    internal static bool isMouseCaptured = false;

    internal static Microsoft.Xna.Framework.Point mousePosition;

    internal static Microsoft.Xna.Framework.Vector2 mouseDelta = Microsoft.Xna.Framework.Vector2.Zero;

    internal static int mouseWheelValue = 0;

    private static string pendingText = null;

    private static bool textChanged = false;

    internal static string compositionText;

    /// <summary>
    /// The cursor clip area is read once, when the class is first used.
    /// </summary>
    internal static readonly System.Drawing.Rectangle originalCursorClip = System.Windows.Forms.Cursor.Clip;

    private static bool suppressKeyboard = false;

    private static bool suppressMouse = false;

    internal static bool mouseInWindow;

    /// <summary>
    /// Providers in the order they were added; AddProvider allows one per runtime type, and Update
    /// polls them in this order.
    /// </summary>
    internal static readonly System.Collections.Generic.List<IStateProvider> inputHandlers = new System.Collections.Generic.List<IStateProvider>();

    private static readonly System.Collections.Generic.Queue<fenvivik_common.Helpers.VoidDelegate> scheduledActions = new System.Collections.Generic.Queue<fenvivik_common.Helpers.VoidDelegate>();

    internal static Microsoft.Xna.Framework.Input.KeyboardState keyboardState;

    private static Microsoft.Xna.Framework.Input.KeyboardState lastKeyboardState;

    internal static fenvivik_common.Bancho.Objects.pButtonState buttonState;

    internal static Microsoft.Xna.Framework.Input.ButtonState leftButton;

    /// <summary>
    /// Pressed and Released are one-frame edges set by Update, while Held is the current level of
    /// the button.
    /// </summary>
    internal static bool leftButtonPressed;

    internal static bool leftButtonReleased;

    internal static bool leftButtonHeld;

    internal static bool leftButtonClicked;

    internal static Microsoft.Xna.Framework.Input.ButtonState rightButton;

    internal static bool rightButtonPressed;

    internal static bool rightButtonReleased;

    internal static bool rightButtonHeld;

    internal static bool handleInput = true;

    private static bool mouseButtonsSwapped = false;

    internal static bool middleButtonPressed;

    private static Microsoft.Xna.Framework.Input.ButtonState lastLeftButton;

    private static Microsoft.Xna.Framework.Input.ButtonState lastRightButton;

    private static Microsoft.Xna.Framework.Input.ButtonState lastMiddleButton;

    /// <summary>
    /// Keys held this frame; Update checks it for the left- and right-click bindings and when
    /// deciding whether to reset idle time.
    /// </summary>
    internal static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> pressedKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>();

    private static double mouseSensitivity;

    private static double mouseSensitivityScale;

    /// <summary>
    /// Incremented by UpdateMousePosition whenever the position changes; Update compares it with
    /// lastMoveCount to detect movement.
    /// </summary>
    internal static int mouseMoveCount;
    private static int lastMoveCount;

    internal static Microsoft.Xna.Framework.Vector2 cursorOffset;

    internal static bool mouseEnabled = true;

    internal static bool keyboardEnabled = true;

    private static bool rawInputActive = false;

    internal static ReplayReader replayReader = null;

    internal static bool replayMode;

    internal static Score replayScore;

    internal static bool replayStarted;

    internal static int replayFrameIndex;

    internal static bool keyboardLeftPressed;

    internal static Microsoft.Xna.Framework.Input.ButtonState keyboardLeftState;

    internal static bool keyboardLeftReleased;

    internal static bool keyboardLeftHeld;

    internal static bool keyboardRightPressed;

    internal static bool keyboardRightReleased;

    internal static Microsoft.Xna.Framework.Input.ButtonState keyboardRightState;

    internal static bool keyboardRightHeld;

    internal static bool keyboardClicked;

    internal static bool keyboardRightClicked;

    internal static Sprite cursorSprite;

    internal static fenvivik.Input.ImeTextBox imeTextBox;

    internal static EmptyTextSprite activeTextInput;

    internal static fenvivik.Input.TextInputControl focusedTextInput = null;

    public static float CursorScale = 0f;

    private static bool cursorVisible = false;

    internal static bool isDragging = false;

    internal static bool dragStarted = false;

    private static bool dragMoved = false;

    internal static int dragStartTime = 0;

    internal static IMouseSource mouseSource;

    private static int lastClickTime = 0;

    internal static int clickCount;

    /// <summary>
    /// Starts at (-1, -1), so the first reported position counts as a move unless it is exactly
    /// (-1, -1).
    /// </summary>
    private static Microsoft.Xna.Framework.Vector2 lastMousePosition = -Microsoft.Xna.Framework.Vector2.One;

    internal static Sprite dragSprite;

    private static int lastFrameTime = 0;

    /// <summary>
    /// Keyed by each provider's runtime type, so AddProvider can refuse a second provider of the
    /// same type.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<System.Type, IStateProvider> handlersByType = new System.Collections.Generic.Dictionary<System.Type, IStateProvider>();

    internal static System.Collections.Generic.List<fenvivik.Input.TextInputControl> textInputControls = new System.Collections.Generic.List<fenvivik.Input.TextInputControl>();

    public static bool IgnoreInput = false;

    public static int InputFrame = 0;

    public static bool ReplayFrameReady = false;

    internal static fenvivik_common.Bancho.Objects.bReplayFrame currentFrame;

    private static bool frameProcessed = false;

    internal static Microsoft.Xna.Framework.Vector2 gamefieldPosition;

    internal static Microsoft.Xna.Framework.Vector2 lastGamefieldPosition;

    private static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> previousKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>();

    /// <summary>
    /// Kept sorted by Source in descending order; each registry holds the handlers for one priority
    /// and blocking flag.
    /// </summary>
    private static System.Collections.Generic.List<InputHandlerRegistry> registries = new System.Collections.Generic.List<InputHandlerRegistry>();

    /// <summary>
    /// Release callbacks queued by DeferRelease and run at the end of Update.
    /// </summary>
    private static System.Collections.Generic.Queue<fenvivik_common.Helpers.VoidDelegate> pendingActions = new System.Collections.Generic.Queue<fenvivik_common.Helpers.VoidDelegate>();

    internal static bool inResultsState;
    internal static bool forceCursorInReplay;
    internal static bool allowGameCursor = true;
    internal static int lastPlayPauseTime;
    internal static bool AllowInput = true;
    internal static bool IsRecording;
    internal static bool IsKeyPressed => pressedKeys.Count > 0;
    internal static bool ReplaySeen { get => replayStarted; set => replayStarted = value; }
    internal static int ReplayFrame { get => replayFrameIndex; set => replayFrameIndex = value; }
    internal static Score ReplayScore { get => replayScore; set => replayScore = value; }
    internal static Score CurrentScore => replayScore;
    internal static pButtonState ButtonState => buttonState;
    /// <summary>
    /// A button counts as held when either the mouse button or its bound key holds it; the FromKey
    /// variants are true only when the key alone holds it.
    /// </summary>
    internal static bool LeftButton => leftButtonHeld || keyboardLeftHeld;
    internal static bool RightButton => rightButtonHeld || keyboardRightHeld;
    internal static bool LeftButtonFromKey => keyboardLeftHeld && !leftButtonHeld;
    internal static bool RightButtonFromKey => keyboardRightHeld && !rightButtonHeld;
    /// <summary>
    /// mouseDelta holds the latest window position and lastGamefieldPosition the one before it
    /// (both are set by UpdateMousePosition), so this is the change between the last two reports.
    /// Example: (100, 50) then (104, 47) gives (4, -3).
    /// </summary>
    internal static Microsoft.Xna.Framework.Vector2 CursorVelocity => mouseDelta - lastGamefieldPosition;

    internal static bool IsReplaying() => replayMode;
    internal static bool IsReplayMode() => replayMode;
    internal static void SetReplaying(bool value) => replayMode = value;
    internal static void SetRecording(bool value) => KeyboardHandler.isRecording = value;
    internal static bool IsCapturing() => replayMode;
    /// <summary>
    /// Input is blocked when it is disallowed or when either suppression flag is on; SetOverride
    /// sets both flags together.
    /// </summary>
    internal static bool IsInputBlocked() => !AllowInput || suppressKeyboard || suppressMouse;
    internal static void SetOverride(bool value) => suppressKeyboard = suppressMouse = value;
    internal static bool MouseButtonsAllowed() => mouseEnabled && !mouseButtonsSwapped;

    /// <summary>
    /// Takes the replay's next frame that the song has reached as the play's input: the cursor and
    /// buttons it recorded, and its time as the play's clock.
    /// </summary>
    internal static bool NextReplayFrame(int songTime)
    {
        // No frame is taken without a reader, after the last frame, or when the next frame lies
        // beyond songTime. Each call consumes at most one frame, so a caller that is several
        // frames behind has to call repeatedly.
        if (replayReader == null || replayFrameIndex >= replayReader.Frames.Count || replayReader.Frames[replayFrameIndex].time > songTime)
            return false;
        currentFrame = replayReader.Frames[replayFrameIndex++];
        ReplayFrameReady = true;
        gamefieldPosition = new Microsoft.Xna.Framework.Vector2(currentFrame.mouseX, currentFrame.mouseY);
        buttonState = currentFrame.buttonState;
        // The Left1 and Right1 flags set the mouse-button fields and Left2 and Right2 the keyboard
        // fields. Example: Left1 together with Right2 makes leftButtonHeld and keyboardRightHeld
        // true.
        leftButtonHeld = (buttonState & pButtonState.Left1) > 0;
        keyboardLeftHeld = (buttonState & pButtonState.Left2) > 0;
        rightButtonHeld = (buttonState & pButtonState.Right1) > 0;
        keyboardRightHeld = (buttonState & pButtonState.Right2) > 0;
        return true;
    }

    /// <summary>
    /// Reads and clears the pending volume-check flag; passing false only clears it.
    /// </summary>
    internal static bool CheckVolume(bool read = true)
    {
        // Example: with the flag set, a call with read set to false returns false but still clears
        // the flag.
        bool changed = textChanged && read;
        textChanged = false;
        return changed;
    }

    /// <summary>
    /// Takes the new cursor position in window coordinates.
    /// </summary>
    internal static void UpdateMousePosition(Microsoft.Xna.Framework.Vector2 position)
    {
        // The previous position is moved to lastGamefieldPosition before the new one is stored,
        // which CursorVelocity relies on.
        lastGamefieldPosition = mouseDelta;
        mouseDelta = position;
        // Math.Round rounds halves to even, so 10.5 becomes 10 and 11.5 becomes 12.
        mousePosition = new Microsoft.Xna.Framework.Point((int)System.Math.Round(position.X), (int)System.Math.Round(position.Y));
        // The position is divided by the window ratio, then the X offset plus 64 is subtracted
        // horizontally and 56 vertically. Example: ratio 2, X offset 0 and position (400, 300)
        // give (136, 94).
        gamefieldPosition = position / fenvivik.GameBase.Window.GetRatio() - new Microsoft.Xna.Framework.Vector2(fenvivik.GameBase.Window.GetXOffset() + 64f, 56f);
        if (position != lastMousePosition)
            mouseMoveCount++;
        lastMousePosition = position;
    }

    /// <summary>
    /// Adds a handler for one kind of event. Handlers run by priority (the later MatrixElement
    /// first) and, within one priority, newest first.
    /// </summary>
    internal static void RegisterHandler(GameState kind, fenvivik.Input.InputHandlerDelegate handler, MatrixElement priority, InputMode mode)
    {
        // Take and Exclusive make the registry blocking: once one of its handlers has run,
        // TriggerEvent stops there even when the handler returned false.
        bool blocking = mode == InputMode.Take || mode == InputMode.Exclusive;
        lock (registries)
        {
            // One registry exists per priority and blocking flag; a new one is appended and the
            // list is re-sorted so higher Source values come first.
            InputHandlerRegistry registry = registries.Find(r => r.Source == priority && r.IsBlocking == blocking);
            if (registry == null)
            {
                registries.Add(registry = new InputHandlerRegistry(priority, blocking));
                registries.Sort((a, b) => b.Source.CompareTo(a.Source));
            }
            // Inside a registry, each event kind has one entry that collects its callbacks in the
            // order they were registered.
            InputHandlerRegistry.HandlerEntry entry = registry.Handlers.Find(h => h.Binding == kind);
            if (entry == null)
                registry.Handlers.Add(entry = new InputHandlerRegistry.HandlerEntry(kind));
            entry.Callbacks.Add(handler);
        }
    }

    /// <summary>
    /// Removes every registration of the handler across all registries and event kinds; entries and
    /// registries that become empty are kept.
    /// </summary>
    internal static void UnregisterHandler(fenvivik.Input.InputHandlerDelegate handler)
    {
        lock (registries)
            foreach (InputHandlerRegistry r in registries)
                foreach (InputHandlerRegistry.HandlerEntry e in r.Handlers)
                    e.Callbacks.RemoveAll(c => c == handler);
    }

    /// <summary>
    /// Raises an event to the registered handlers; returns true once one took it.
    /// </summary>
    internal static bool TriggerEvent(GameState kind)
    {
        if (!AllowInput)
            return false;
        // Calls are collected under the lock and run only after it is released, so a handler that
        // registers or unregisters does not change the lists while they are being walked.
        // Callbacks within an entry are taken newest first.
        List<KeyValuePair<bool, fenvivik.Input.InputHandlerDelegate>> calls = new List<KeyValuePair<bool, fenvivik.Input.InputHandlerDelegate>>();
        lock (registries)
            foreach (InputHandlerRegistry r in registries)
                foreach (InputHandlerRegistry.HandlerEntry e in r.Handlers)
                    if (e.Binding == kind)
                        for (int i = e.Callbacks.Count - 1; i >= 0; i--)
                            calls.Add(new KeyValuePair<bool, fenvivik.Input.InputHandlerDelegate>(r.IsBlocking, e.Callbacks[i]));
        // Handlers receive a null sender and empty arguments; the first one returning true, or any
        // handler from a blocking registry, ends the event.
        foreach (KeyValuePair<bool, fenvivik.Input.InputHandlerDelegate> c in calls)
            if (c.Value(null, System.EventArgs.Empty) || c.Key)
                return true;
        return false;
    }

    /// <summary>
    /// A left or right release that comes before any frame saw the press is applied after the next
    /// frame instead, so a quick click still counts.
    /// </summary>
    internal static bool DeferRelease(System.Windows.Forms.MouseButtons button, fenvivik_common.Helpers.VoidDelegate release)
    {
        bool left = button == System.Windows.Forms.MouseButtons.Left;
        // Buttons other than left and right are never deferred.
        if (!left && button != System.Windows.Forms.MouseButtons.Right)
            return false;
        // The release is queued only when the device still reports the button pressed while the
        // last snapshot taken by Update shows it released; otherwise false is returned and nothing
        // is queued.
        if ((left ? Input2.GetLeftButtonState() : Input2.GetRightButtonState()) != XButtonState.Pressed || (left ? leftButton : rightButton) == XButtonState.Pressed)
            return false;
        lock (pendingActions)
            pendingActions.Enqueue(release);
        return true;
    }

    /// <summary>
    /// Adds an input provider, one of each type; earlier ones take the mouse first.
    /// </summary>
    internal static void AddProvider(IStateProvider provider)
    {
        // A provider whose type is already registered is ignored.
        if (handlersByType.ContainsKey(provider.GetType()))
            return;
        handlersByType[provider.GetType()] = provider;
        inputHandlers.Add(provider);
    }

    /// <summary>
    /// Once a frame: polls the input providers, turns button edges into events and runs queued work.
    /// </summary>
    internal static void Update()
    {
        // Every provider is processed before the mouse and buttons are read.
        foreach (IStateProvider provider in inputHandlers)
            provider.Process();
        // When UpdateHandleMouseEvents returns null and a game form exists, the position is set
        // from the client-area mouse position.
        if (Input2.UpdateHandleMouseEvents(inputHandlers) == null && fenvivik.GameBase.Form != null)
            Input2.SetMousePointPosition(Input2.GetClientMousePosition());
        Input2.HandleEscapeAndSkipKeys();

        leftButton = Input2.GetLeftButtonState();
        rightButton = Input2.GetRightButtonState();
        XButtonState middle = Input2.GetMiddleButtonState();
        // Each edge compares this frame with the previous one: Released then Pressed is a press,
        // Pressed then Released a release, and each edge is true for a single frame.
        leftButtonPressed = leftButton == XButtonState.Pressed && lastLeftButton == XButtonState.Released;
        leftButtonReleased = leftButton == XButtonState.Released && lastLeftButton == XButtonState.Pressed;
        rightButtonPressed = rightButton == XButtonState.Pressed && lastRightButton == XButtonState.Released;
        rightButtonReleased = rightButton == XButtonState.Released && lastRightButton == XButtonState.Pressed;
        middleButtonPressed = middle == XButtonState.Pressed && lastMiddleButton == XButtonState.Released;
        leftButtonHeld = leftButton == XButtonState.Pressed;
        rightButtonHeld = rightButton == XButtonState.Pressed;
        // A held key bound to the left or right click action counts as that button in the combined
        // flags.
        keyboardLeftHeld = pressedKeys.Contains(KeyBindings.GetKey(InputAction.LeftClick));
        keyboardRightHeld = pressedKeys.Contains(KeyBindings.GetKey(InputAction.RightClick));
        buttonState = Input2.BuildButtonFlags(leftButtonHeld, keyboardLeftHeld, rightButtonHeld, keyboardRightHeld, false);
        // The snapshots for next frame's edge detection are stored before any events fire.
        lastLeftButton = leftButton;
        lastRightButton = rightButton;
        lastMiddleButton = middle;

        // Drag start time is stamped on any new press, before the MouseDown handlers run.
        if (leftButtonPressed || rightButtonPressed)
        {
            dragStartTime = fenvivik.GameBase.Time;
            TriggerEvent(GameState.MouseDown);
        }
        // A click is a left release; a release of either button raises MouseUp and then Click.
        leftButtonClicked = leftButtonReleased;
        if (leftButtonReleased || rightButtonReleased)
        {
            TriggerEvent(GameState.MouseUp);
            TriggerEvent(GameState.Click);
        }
        mouseWheelValue = Input2.PendingWheelDelta;
        // Any movement, button, key or wheel counts as activity.
        if (mouseMoveCount != lastMoveCount || leftButtonHeld || rightButtonHeld || pressedKeys.Count > 0 || mouseWheelValue != 0)
            fenvivik.GameBase.IdleTime = 0;
        // Remembered so that movement is compared against this frame on the next one.
        lastMoveCount = mouseMoveCount;
        Input2.ApplyMouseWheel();

        // Deferred releases run last, after this frame has already seen the press.
        lock (pendingActions)
            while (pendingActions.Count > 0)
                pendingActions.Dequeue()();
    }
}
