/// <summary>
/// How a handler takes part in dispatch: Take and Exclusive stop later handlers even when the
/// handler returns false.
/// </summary>
internal enum InputMode
{
    Default,
    Mouse,
    Keyboard,
    Take,
    Exclusive,
    Fade
}
