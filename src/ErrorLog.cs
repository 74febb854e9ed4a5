using System.Collections.Generic;

internal static class ErrorLog
{
    private static ThreadRunner mainRunner;
    private static ThreadRunner updateRunner;
    private static readonly List<ThreadRunner> runners = new List<ThreadRunner>();

    internal static List<ThreadRunner> GetRunners() => runners;

    /// <summary>
    /// Makes the runner the main one and runs it on the calling thread until its action returns.
    /// </summary>
    internal static void RunThread(ThreadRunner runner)
    {
        mainRunner = runner;
        runner.Run();
    }

    internal static ThreadRunner GetThread() => mainRunner;

    /// <summary>
    /// The runner of the calling thread, or the main one when the thread has none.
    /// </summary>
    internal static ThreadRunner Current()
    {
        System.Threading.Thread current = System.Threading.Thread.CurrentThread;
        lock (runners)
            foreach (ThreadRunner runner in runners)
                if (runner.Thread == current)
                    return runner;
        return updateRunner ?? mainRunner;
    }

    internal static ThreadRunner GetCurrent() => Current();
}
