/// <summary>
/// Which subsystem a debug view looks at, or none at all.
/// </summary>
public enum DebugSelector
{
    None,
    Graphics,
    Audio,
    Input,
    Network
}
