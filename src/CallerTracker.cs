using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Static table from a string key to a (string, long) pair, guarded by a lock object; the static
/// constructor creates both and calls LoadOpCodes.
/// </summary>
internal static class CallerTracker
{
    private static StackTrace trace;
    private static Dictionary<string, (string, long)> callers;
    private static readonly object syncRoot;

    static CallerTracker()
    {
        callers = new Dictionary<string, (string, long)>();
        syncRoot = new object();
        Helpers.Debugger.DGlobals.LoadOpCodes();
    }
}
