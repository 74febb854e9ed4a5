using System.Collections.Generic;

internal sealed class ThreadRunner
{
    private readonly FrameProfiler profiler;
    private readonly string name;
    private System.Threading.Thread thread;
    private readonly System.Action action;
    private readonly bool isBackground;
    private System.Exception lastException;
    private readonly IEnumerable<System.Type> ignoredExceptions;
    private long startTime;
    private System.Action<System.Exception> exceptionHandler;
    private aov scheduler;
    private bool isRunning;
    private readonly List<System.Exception> exceptions = new List<System.Exception>();
    private readonly List<(System.Diagnostics.StackTrace, long, string)> traces = new List<(System.Diagnostics.StackTrace, long, string)>();
    /// <summary>
    /// Captures where the runner was built, for diagnostics.
    /// </summary>
    private System.Diagnostics.StackTrace creationTrace = new System.Diagnostics.StackTrace();

    /// <summary>
    /// Every runner is added to the error log's list as soon as it is created.
    /// </summary>
    internal ThreadRunner(string threadName, System.Action threadAction)
    {
        name = threadName;
        action = threadAction;
        profiler = new FrameProfiler(this);
        ErrorLog.gfq().Add(this);
    }
}
