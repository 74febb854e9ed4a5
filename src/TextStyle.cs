/// <summary>
/// Rendering style of a TextSprite; small text is drawn fitted to the pixel grid.
/// </summary>
internal enum TextStyle
{
    Small,
    Normal,
    Large
}
