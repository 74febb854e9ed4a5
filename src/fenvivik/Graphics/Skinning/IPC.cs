/*
 * Mania skin style choices; ManiaNoteBodyStyle skips 1, so RepeatTop is 2.
 */
namespace fenvivik.Graphics.Skinning
{
    internal enum ManiaSpecialStyle
    {
        None,
        Left,
        Right
    }

    internal enum ManiaNoteBodyStyle
    {
        Stretch,
        RepeatTop = 2,
        RepeatBottom,
        RepeatTopAndBottom
    }
}
