/// <summary>
/// Game actions that KeyBindings maps to keys; Player looks up Pause's key.
/// </summary>
internal enum InputAction
{
    Skip,
    Pause,
    QuickRetry,
    ToggleChat,
    Screenshot,
    VolumeUp,
    VolumeDown,
    LeftClick,
    RightClick
}
