/*
 * Wraps a named action that runs on whichever thread calls Run and records what it throws. The
 * constructor registers the runner in ErrorLog's list. Run binds the runner to the calling thread,
 * timestamps the start and flags it running until the action ends. SetPriority acts only on the
 * thread that last called Run, and only while that thread is alive.
 */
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
    private fenvivik.Helpers.Scheduler scheduler;
    private bool isRunning;
    private readonly List<System.Exception> exceptions = new List<System.Exception>();
    private readonly List<(System.Diagnostics.StackTrace, long, string)> traces = new List<(System.Diagnostics.StackTrace, long, string)>();
    private System.Diagnostics.StackTrace creationTrace = new System.Diagnostics.StackTrace();

    internal ThreadRunner(string threadName, System.Action threadAction)
    {
        name = threadName;
        action = threadAction;
        profiler = new FrameProfiler(this);
        ErrorLog.GetRunners().Add(this);
    }

    internal System.Threading.Thread Thread => thread;

    internal string Name => name;

    internal FrameProfiler Timings() => profiler;

    internal FrameProfiler GetStatistics() => profiler;

    /// <summary>
    /// Runs the action on the calling thread; an exception is recorded and passed on to the
    /// handler, or rethrown to the process's error handlers when there is none.
    /// </summary>
    internal void Run()
    {
        thread = System.Threading.Thread.CurrentThread;
        // A thread's name can be set only once, so an existing name is kept.
        if (thread.Name == null)
            thread.Name = name;
        startTime = System.Diagnostics.Stopwatch.GetTimestamp();
        isRunning = true;
        try
        {
            action();
        }
        catch (System.Exception e) when (!IsIgnored(e))
        {
            lastException = e;
            lock (exceptions)
                exceptions.Add(e);
            if (exceptionHandler == null)
                throw;
            exceptionHandler(e);
        }
        finally
        {
            isRunning = false;
        }
    }

    internal void SetPriority(System.Threading.ThreadPriority priority)
    {
        if (thread != null && thread.IsAlive)
            thread.Priority = priority;
    }

    /// <summary>
    /// True when the exception is an instance of any listed type, subclasses included; a null list
    /// ignores nothing.
    /// </summary>
    private bool IsIgnored(System.Exception e)
    {
        if (ignoredExceptions != null)
            foreach (System.Type type in ignoredExceptions)
                if (type.IsInstanceOfType(e))
                    return true;
        return false;
    }
}
