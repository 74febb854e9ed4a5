/*
 * Stores one GL buffer name in BufferId when the class is first used.
 */
using OpenTK.Graphics.ES20;

internal static class BufferHandles
{
    public static readonly int BufferId;

    public static int BufferCount;

    static BufferHandles()
    {
        GL.GenBuffers(1, out BufferHandles.BufferId);
    }
}
