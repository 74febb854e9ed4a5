/*
 * Draws each point as a square of PointSize pixels: DrawPoint queues its four corners into a quad
 * batch, and End draws the queue. Calls must run Begin, then DrawPoint any number of times, then
 * End. Begin creates the batch on its first call, so DrawPoint needs a prior Begin. Begin binds
 * the colour shader and End unbinds it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;

/// <summary>
/// Points in window pixels, each a small square, drawn with the colour shader between Begin and End.
/// </summary>
internal sealed class PrimitiveBatch
{
    private QuadBatch<Vertex2d> batch;

    internal float PointSize = 2f;

    internal void Begin()
    {
        if (batch == null)
            batch = new QuadBatch<Vertex2d>(1000, 4);
        FenvivikGlControl.ColourShader.Bind();
    }

    internal void DrawPoint(float x, float y, Color colour)
    {
        // With the default PointSize of 2, half is 1, so a point at (10, 10) spans 9 to 11 on both
        // axes.
        float half = PointSize / 2f;
        // The corners are added in order around the square, with no diagonal jumps, so the four
        // form one quad.
        batch.Add(new Vertex2d { Position = new Vector2(x - half, y + half), Colour = colour });
        batch.Add(new Vertex2d { Position = new Vector2(x + half, y + half), Colour = colour });
        batch.Add(new Vertex2d { Position = new Vector2(x + half, y - half), Colour = colour });
        batch.Add(new Vertex2d { Position = new Vector2(x - half, y - half), Colour = colour });
    }

    internal void End()
    {
        // The draw comes before Unbind, so the queued quads render with the colour shader still
        // bound.
        batch.Draw();
        FenvivikGlControl.ColourShader.Unbind();
    }
}
