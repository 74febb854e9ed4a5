/*
 * Draws paths as thick strokes. Each segment becomes a quad in the quad batch, and each corner
 * between consecutive segments is filled with two triangles in a separate triangle batch.
 * DrawBatch binds the colour shader, resets the counters, and feeds every segment through Draw. It
 * then flushes both batches once and records the totals. Disposal, whether explicit or from the
 * finalizer, hands both batches to the game scheduler for release instead of freeing them inline.
 */
using System;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;

internal sealed partial class BatchRenderer : IRenderable, IDisposable
{
    /// <summary>
    /// These per-call counters are zeroed at the start of each DrawBatch; quadCount and vertexCount
    /// also grow from direct Draw calls.
    /// </summary>
    private int quadCount;
    private int lineCount;
    private int vertexCount;
    private int drawCalls;
    /// <summary>
    /// These hold the counts from the most recent DrawBatch and keep them after the live counters
    /// are reset.
    /// </summary>
    private int lastQuadCount;
    private int lastLineCount;

    public BatchRenderer()
    {
        quadBatch = new QuadBatch<Vertex2d>(100, 20);
        // The join batch draws triangles, so its vertices are read in groups of three; each joint
        // adds six.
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

    private QuadBatch<Vertex2d> quadBatch;
    private LinearBatch<Vertex2d> lineBatch;
    private bool disposed;

    /// <summary>
    /// One segment as a quad of the given width around the line from start to end.
    /// </summary>
    public void Draw(PathSegment segment, float width, Microsoft.Xna.Framework.Graphics.Color colour)
    {
        Microsoft.Xna.Framework.Vector2 along = segment.End - segment.Start;
        // A zero-length segment has no direction to normalise, so it adds nothing.
        if (along.Length() == 0f)
            return;
        along.Normalize();
        // side is the unit normal scaled to half the width. For start (0,0), end (10,0) and width
        // 4 it is (0,2), which gives the corners (0,2), (10,2), (10,-2) and (0,-2).
        Microsoft.Xna.Framework.Vector2 side = new Microsoft.Xna.Framework.Vector2(-along.Y, along.X) * (width / 2f);
        quadBatch.Add(new Vertex2d { Position = segment.Start + side, Colour = colour });
        quadBatch.Add(new Vertex2d { Position = segment.End + side, Colour = colour });
        quadBatch.Add(new Vertex2d { Position = segment.End - side, Colour = colour });
        quadBatch.Add(new Vertex2d { Position = segment.Start - side, Colour = colour });
        quadCount++;
        vertexCount += 4;
    }

    /// <summary>
    /// The segments as quads, joined by triangles that fill the gap at each corner, in one go with
    /// the colour shader.
    /// </summary>
    public void DrawBatch(System.Collections.Generic.List<PathSegment> segments, PathSegment last, float width, Microsoft.Xna.Framework.Graphics.Color colour)
    {
        FenvivikGlControl.ColourShader.Bind();
        quadCount = lineCount = vertexCount = drawCalls = 0;
        for (int i = 0; i < segments.Count; i++)
        {
            Draw(segments[i], width, colour);
            // The final segment joins to last; a null next segment, or one that is the same
            // object, gets no joint.
            PathSegment next = i + 1 < segments.Count ? segments[i + 1] : last;
            if (next == null || next == segments[i])
                continue;
            Microsoft.Xna.Framework.Vector2 a = segments[i].End - segments[i].Start;
            Microsoft.Xna.Framework.Vector2 b = next.End - next.Start;
            if (a.Length() == 0f || b.Length() == 0f)
                continue;
            a.Normalize();
            b.Normalize();
            // The first triangle spans the shared end point and both segments' left edges. The
            // next three vertices mirror it on the right, so whichever side opens at the corner is
            // covered.
            lineBatch.Add(new Vertex2d { Position = segments[i].End, Colour = colour });
            lineBatch.Add(new Vertex2d { Position = segments[i].End + new Microsoft.Xna.Framework.Vector2(-a.Y, a.X) * (width / 2f), Colour = colour });
            lineBatch.Add(new Vertex2d { Position = next.Start + new Microsoft.Xna.Framework.Vector2(-b.Y, b.X) * (width / 2f), Colour = colour });
            lineBatch.Add(new Vertex2d { Position = segments[i].End, Colour = colour });
            lineBatch.Add(new Vertex2d { Position = segments[i].End - new Microsoft.Xna.Framework.Vector2(-a.Y, a.X) * (width / 2f), Colour = colour });
            lineBatch.Add(new Vertex2d { Position = next.Start - new Microsoft.Xna.Framework.Vector2(-b.Y, b.X) * (width / 2f), Colour = colour });
            lineCount++;
            vertexCount += 6;
        }

        // A batch counts as a draw call only when its Draw returns more than zero.
        drawCalls += (quadBatch.Draw() > 0 ? 1 : 0) + (lineBatch.Draw() > 0 ? 1 : 0);
        lastQuadCount = quadCount;
        lastLineCount = lineCount;
        FenvivikGlControl.ColourShader.Unbind();
    }

    public bool IsReady() => !disposed && FenvivikGlControl.ColourShader != null;

    private void Dispose(bool disposing)
    {
        if (disposed)
            return;
        disposed = true;
        // Locals capture the current batches, so the scheduled delegate releases exactly these
        // instances when the scheduler runs it.
        QuadBatch<Vertex2d> quads = quadBatch;
        LinearBatch<Vertex2d> lines = lineBatch;
        fenvivik.GameBase.Scheduler.Add(delegate
        {
            quads.Dispose();
            lines.Dispose();
        }, false);
    }
}
