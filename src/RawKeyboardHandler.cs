/*
 * Collects raw keyboard reports from installed hooks into a locked queue and replays them as key
 * down and key up calls on KeyboardHandler when Process runs. It also records each distinct device
 * it sees, which GetProgress reports.
 */
using fenvivik.Input.Handlers;
using System.Collections.Generic;

internal sealed class RawKeyboardHandler : SingleInstanceBase
{
    /// <summary>
    /// One entry per distinct device, added when that device's first report arrives.
    /// </summary>
    private List<RawKeyboard> keyboards = new List<RawKeyboard>();

    public RawKeyboardHandler()
    {
        AttachHooks(onKey, null, null);
    }

    private readonly Queue<RawInput> reports = new Queue<RawInput>();

    private void onKey(RawInput e)
    {
        // The same lock guards the device list and the queue, which Process drains under it.
        lock (reports)
        {
            if (!keyboards.Exists(k => k.Device == e.Device))
                keyboards.Add(new RawKeyboard(e.Device));
            reports.Enqueue(e);
        }
    }

    /// <summary>
    /// Reports are passed on to the keyboard handler on the game thread.
    /// </summary>
    internal override void Process()
    {
        // Draining under the lock keeps reports in arrival order and stops onKey from adding while
        // the loop runs.
        lock (reports)
            while (reports.Count > 0)
            {
                RawInput e = reports.Dequeue();
                if (e.Pressed)
                    KeyboardHandler.OnKeyDown(e.Key);
                else
                    KeyboardHandler.OnKeyUp(e.Key);
            }
    }

    internal override bool IsRunning() => HooksInstalled;
    internal override bool IsComplete() => false;
    internal override void SetActive(bool active) { }
    /// <summary>
    /// The number of distinct keyboards seen so far.
    /// </summary>
    internal override int GetProgress() => keyboards.Count;
}
