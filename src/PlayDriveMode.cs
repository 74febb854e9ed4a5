/// <summary>
/// How a play is driven.
/// </summary>
internal enum PlayDriveMode
{
    Normal,
    Control
}
