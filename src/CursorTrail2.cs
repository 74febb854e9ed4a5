/// <summary>
/// Collects raw mouse positions from pointer 0 of an input hook into a pending list, scaled by a
/// factor that starts at one. On each Process call it moves them, in arrival order, into a circular
/// buffer created with capacity 1024, records how many arrived, and measures the milliseconds since
/// the previous call, which is zero on the first call. The hook callback and Process share the
/// pending list under one lock, which also guards the buffer for SetPosition, which appends a
/// position directly, and GetPosition, which returns the newest stored position or a zero vector
/// when the buffer is empty. It counts as running while its hooks are installed and as complete
/// when the last Process moved any samples, and it reports that sample count as its progress. It
/// returns null for every button state.
/// </summary>
internal sealed class CursorTrail2 : SingleInstanceBase, IMouseSource
{
    private bool isActive;

    private long lastTimestamp;

    private double elapsed;

    private readonly fenvivik.Helpers.HighPerformanceCircularBuffer<Microsoft.Xna.Framework.Vector2> positions = new fenvivik.Helpers.HighPerformanceCircularBuffer<Microsoft.Xna.Framework.Vector2>(1024);

    private readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2> pendingPositions = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2>();

    private int sampleCount;

    private Microsoft.Xna.Framework.Vector2 scale = Microsoft.Xna.Framework.Vector2.One;

    private readonly object syncRoot = new object();

    public CursorTrail2()
    {
        AttachHooks(null, onPointer, null);
    }

    /// <summary>
    /// The raw mouse is pointer 0 of the mouse hook; positions are scaled and kept in order of arrival.
    /// </summary>
    private void onPointer(fenvivik.Input.Handlers.RawPointerInput e)
    {
        if (e.PointerId != 0)
            return;
        lock (syncRoot)
            pendingPositions.Add(e.Position * scale);
    }

    internal override void Process()
    {
        long now = System.Diagnostics.Stopwatch.GetTimestamp();
        elapsed = lastTimestamp == 0 ? 0 : (now - lastTimestamp) * 1000d / System.Diagnostics.Stopwatch.Frequency;
        lastTimestamp = now;
        lock (syncRoot)
        {
            sampleCount = pendingPositions.Count;
            foreach (Microsoft.Xna.Framework.Vector2 p in pendingPositions)
                positions.Add(p);
            pendingPositions.Clear();
        }
    }

    internal override bool IsRunning() => HooksInstalled;
    internal override bool IsComplete() => sampleCount > 0;
    internal override void SetActive(bool active) => isActive = active;
    internal override int GetProgress() => sampleCount;

    public void SetPosition(Microsoft.Xna.Framework.Vector2 position)
    {
        lock (syncRoot)
            positions.Add(position);
    }

    public Microsoft.Xna.Framework.Vector2 GetPosition()
    {
        lock (syncRoot)
            return System.Linq.Enumerable.LastOrDefault(positions);
    }

    public Microsoft.Xna.Framework.Input.ButtonState? GetLeftButton() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetRightButton() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetMiddleButton() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetXButton1() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetXButton2() => null;
}
