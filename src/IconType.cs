/// <summary>
/// Icon glyphs of the icon font; each value is the glyph's code point.
/// </summary>
internal enum IconType
{
    gear = 0xf013,
    star = 0xf005,
    star_o = 0xf006,
    chevron_down = 0xf078,
    chevron_circle_left = 0xf137
}
