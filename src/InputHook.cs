using fenvivik.Input.Handlers;

/// <summary>
/// A native hook on the game window's raw keyboard, mouse or touch messages; each report it
/// receives is passed on to Received. The raw input APIs exist only on Windows: under Mono the
/// hook is never installed and the window's own events drive input.
/// </summary>
internal sealed class InputHook
{
    internal readonly bool Installed;

    internal event RawInputHandler Received;

    internal InputHook()
    {
        Installed = false;
    }

    internal void Raise(RawInput report)
    {
        Received?.Invoke(report);
    }
}
