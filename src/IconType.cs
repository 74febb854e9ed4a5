/// <summary>
/// Icon glyphs of the icon font; each value is the glyph's code point.
/// </summary>
internal enum IconType
{
    chevron_down = 0xf078,
    chevron_circle_left = 0xf137
}
