/// <summary>
/// The kind of input event a handler is registered for.
/// </summary>
internal enum GameState
{
    MouseUp,
    MouseDown,
    Click,
    Drag,
    KeyDown,
    KeyPress,
    KeyRelease,
    MouseWheel,
    Next,
    Previous,
    Confirm,
    Random,
    Overlay,
    MatchSetup,
    Results,
    Leaving,
    Resumed,
    ScoreReset,
    Normal,
    // The wheel turned up (Playing) or down (Paused): both reach the MouseWheel handlers, which
    // read the direction from InputState.mouseWheelValue.
    Playing = MouseWheel,
    Paused = MouseWheel
}
