/*
 * Pairs a font family with a style but carries no size.
 */
using System.Drawing;

internal struct FontInfo
{
    internal FontFamily Family;
    internal FontStyle Style;
}
