/// <summary>
/// How a play is driven.
/// </summary>
internal enum ann
{
    Normal,
    Control
}
