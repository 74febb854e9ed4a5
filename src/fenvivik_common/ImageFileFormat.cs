/*
 * Image file formats Jpg, Png and Bmp, numbered 0 to 2.
 */
namespace fenvivik_common
{
    public enum ImageFileFormat
    {
        Jpg,
        Png,
        Bmp
    }
}
