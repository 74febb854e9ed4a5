/// <summary>
/// Three public choices, Normal, High and Raw, numbered 0 to 2.
/// </summary>
public enum InputPollingRate
{
    Normal,
    High,
    Raw
}
