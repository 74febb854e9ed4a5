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
    Playing,
    Paused,
    Leaving,
    Resumed,
    ScoreReset,
    Normal
}
