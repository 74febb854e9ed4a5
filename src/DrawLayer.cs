/// <summary>
/// Horizontal alignment of text inside its box.
/// </summary>
internal enum DrawLayer
{
    Left,
    Centre,
    Right,
    Overlay,
    Foreground,
    Fixed
}
