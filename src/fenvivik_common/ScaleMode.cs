/*
 * Scaling choices Fit, Fill and Stretch, numbered 0 to 2.
 */
namespace fenvivik_common
{
    public enum ScaleMode
    {
        Fit,
        Fill,
        Stretch
    }
}
