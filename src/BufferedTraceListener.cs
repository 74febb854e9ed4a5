/*
 * Traces by appending every message to an in-memory queue under a lock, so calls from several
 * threads are taken one at a time.
 */
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Logs debug output.
/// </summary>
internal sealed class BufferedTraceListener : TraceListener
{
    private List<string> logQueue = new List<string>();

    public override void Write(string message)
    {
        // Write and WriteLine each add their own entry; no newline is added and nothing is joined.
        lock (logQueue)
            logQueue.Add(message);
    }

    public override void WriteLine(string message)
    {
        lock (logQueue)
            logQueue.Add(message);
    }

    public override void Fail(string message)
    {
        Fail(message, null);
    }

    public override void Fail(string message, string detailMessage)
    {
        lock (logQueue)
        {
            // The message goes between two table strings; when details are given they follow as a
            // separate entry.
            logQueue.Add(StringTable.Lookup(1402560977) + message + StringTable.Lookup(1402560962));

            if (detailMessage != null)
                logQueue.Add(detailMessage);

            // Breaks into an attached debugger only while Control is held.
            if (Debugger.IsAttached && KeyboardHandler.ControlPressed)
                Debugger.Break();
        }
    }
}
