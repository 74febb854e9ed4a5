/*
 * Holds one GL buffer id, generated the first time the class is used.
 */
using OpenTK.Graphics.ES20;

internal static class BufferHolder
{
    public static readonly int bufferId;
    public static int bufferCount;

    static BufferHolder()
    {
        GL.GenBuffers(1, out bufferId);
    }
}
