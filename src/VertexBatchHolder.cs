using System;
using OpenTK.Graphics.ES20;
using fenvivik;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;
using fenvivik_common.Helpers;

internal sealed partial class VertexBatchHolder : IDisposable
{
    internal VertexBatchHolder(BeginMode mode)
    {
        batch = new LinearBatch<Vertex2d>(4000, 1, mode);
    }

    /// <summary>
    /// The finalizer runs off the render thread, so the batch release is passed to the scheduler
    /// rather than done here.
    /// </summary>
    ~VertexBatchHolder()
    {
        GameBase.Scheduler.Add(new VoidDelegate(ReleaseBatch), false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private LinearBatch<Vertex2d> batch;

    private void ReleaseBatch()
    {
        batch?.Dispose();
        batch = null;
    }

    private void Dispose(bool disposing)
    {
        // Dispose runs on the game thread, which owns the context, so the release is made at once.
        if (disposing)
            ReleaseBatch();
    }
}
