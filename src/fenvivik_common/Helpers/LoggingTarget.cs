/*
 * Which log a line goes to. The name, lower-cased, becomes the file name, so Network writes to
 * network.log.
 */
namespace fenvivik_common.Helpers
{
    public enum LoggingTarget
    {
        Runtime,
        Network,
        Performance,
        Update
    }
}
