/// <summary>
/// Countdown setting: off, or at normal, half or double speed.
/// </summary>
internal enum CountdownSpeed
{
    Disabled = 0,
    Normal = 1,
    Half = 2,
    Double = 3
}
