/// <summary>
/// How a themed element is drawn; kept as a number in its setting.
/// </summary>
internal enum DisplayMode
{
    Default
}
