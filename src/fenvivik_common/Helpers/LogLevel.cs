/*
 * How serious a log line is. Logger.Add writes the name lower-cased in brackets.
 */
namespace fenvivik_common.Helpers
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Information,
        Important,
        Error
    }
}
