using System.Collections.Generic;
using Microsoft.Xna.Framework;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.OpenGl;
using fenvivik.Graphics.OpenGl.Buffers;

internal sealed partial class CursorTrail3
{
    private float spacing;

    private int vertexCount;

    private float[] fadeTimes;

    private bool[] activeSegments;

    private int[] bufferStarts;

    private int[] bufferCounts;

    private int currentIndex = 0;

    private int lastIndex = 0;

    private static readonly ResourceGuard texture;

    private int frameCount = 0;

    private Queue<Vector2> positions;

    private QuadVertexBuffer<TimedTexturedVertex2d> vertexBuffer;

    static CursorTrail3()
    {
        CursorTrail3.texture = TextureCache.GetShader(RenderResourceKind.CursorTrail, PostEffect.Texture, false);
    }

    /// <summary>
    /// The four start and count slots split the 2048-quad buffer into ranges; the fade and active
    /// arrays give one entry per quad.
    /// </summary>
    internal CursorTrail3()
    {
        this.bufferStarts = new int[4];
        this.bufferCounts = new int[4];
        this.positions = new Queue<Vector2>();
        this.vertexBuffer = new QuadVertexBuffer<TimedTexturedVertex2d>(2048, BufferUsageHint.StreamDraw);
        this.fadeTimes = new float[2048];
        this.activeSegments = new bool[2048];
    }
}
