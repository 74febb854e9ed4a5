using System;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;

internal sealed partial class BatchRenderer : IRenderable, IDisposable
{
    private int quadCount;
    private int lineCount;
    private int vertexCount;
    private int drawCalls;
    private int lastQuadCount;
    private int lastLineCount;

    public BatchRenderer()
    {
        // Capacities for the quad and line batches; the line batch draws as triangles.
        quadBatch = new QuadBatch<Vertex2d>(100, 20);
        lineBatch = new LinearBatch<Vertex2d>(4500, 20, BeginMode.Triangles);
    }

    ~BatchRenderer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
