/*
 * Lists three named release streams, valued 0 to 2 by declaration order.
 */
namespace fenvivik_common.Updater
{
    public enum ReleaseStream
    {
        Stable,
        Cuttingedge,
        WebTest
    }
}
