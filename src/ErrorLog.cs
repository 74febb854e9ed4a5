using System.Collections.Generic;

internal static class ErrorLog
{
    private static ThreadRunner mainRunner;
    private static ThreadRunner updateRunner;
    private static readonly List<ThreadRunner> runners = new List<ThreadRunner>();
}
