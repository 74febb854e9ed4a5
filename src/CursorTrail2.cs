/// <summary>
/// Mouse source that records cursor positions, guarded by syncRoot because they may be written from
/// another thread.
/// </summary>
internal sealed class CursorTrail2 : SingleInstanceBase, IMouseSource
{
    private bool isActive;

    private long lastTimestamp;

    private double elapsed;

    /// <summary>
    /// Holds up to 1024 recent positions; pendingPositions gathers new ones until they are moved
    /// into it.
    /// </summary>
    private readonly fenvivik.Helpers.RingBuffer<Microsoft.Xna.Framework.Vector2> positions = new fenvivik.Helpers.RingBuffer<Microsoft.Xna.Framework.Vector2>(1024, false);

    private readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2> pendingPositions = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2>();

    private int sampleCount;

    private Microsoft.Xna.Framework.Vector2 scale = Microsoft.Xna.Framework.Vector2.One;

    private readonly object syncRoot = new object();

    public CursorTrail2()
    {
    }
}
