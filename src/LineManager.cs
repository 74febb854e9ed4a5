/*
 * DrawLines turns every segment into triangles in one batch, made on first use and reused, which
 * it draws once after all segments are added; Triangle puts three vertices into that batch. The
 * colour shader is bound only for the call, and additive blending, when asked for, is switched
 * back to ordinary alpha blending after the draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;

/// <summary>
/// Thick lines in window pixels: each segment a quad twice the radius wide, with round caps of
/// capSteps triangles when asked, so that a segment of no length is drawn as a dot.
/// </summary>
internal sealed class LineManager
{
    /// <summary>
    /// Made on the first call that has something to draw and kept for every later call.
    /// </summary>
    private LinearBatch<Vertex2d> batch;

    internal void DrawLines(List<PathSegment> lines, float radius, Color colour, float depth, string name, bool roundCaps, bool additive, int capSteps)
    {
        // Returning here, before the shader is bound or blending changes, leaves no GL state to
        // undo.
        if (lines.Count == 0 || radius <= 0f)
            return;
        if (batch == null)
            batch = new LinearBatch<Vertex2d>(6000, 4, BeginMode.Triangles);
        FenvivikGlControl.ColourShader.Bind();
        if (additive)
            FenvivikGlControl.SetBlendFunction(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
        foreach (PathSegment line in lines)
        {
            Vector2 along = line.End - line.Start;
            // Skipping the body for a segment of no length avoids normalising a zero vector; with
            // roundCaps off, such a segment draws nothing. Example: Start (0,0), End (10,0),
            // radius 2 gives along (1,0), side (0,2), and the corners (0,2), (10,2), (10,-2),
            // (0,-2).
            if (along.Length() > 0f)
            {
                along.Normalize();
                Vector2 side = new Vector2(-along.Y, along.X) * radius;
                Triangle(line.Start + side, line.End + side, line.End - side, colour);
                Triangle(line.End - side, line.Start - side, line.Start + side, colour);
            }

            if (!roundCaps)
                continue;
            // At least three slices, so capSteps 0 or 1 still draws a triangle fan of three
            // 120-degree slices; each cap is a full disc around the end point.
            for (int i = 0; i < Math.Max(3, capSteps); i++)
            {
                float a = i * 2f * (float)Math.PI / Math.Max(3, capSteps);
                float b = (i + 1) * 2f * (float)Math.PI / Math.Max(3, capSteps);
                Vector2 from = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * radius;
                Vector2 to = new Vector2((float)Math.Cos(b), (float)Math.Sin(b)) * radius;
                Triangle(line.Start, line.Start + from, line.Start + to, colour);
                // A segment whose ends coincide gets a single disc rather than two on the same
                // spot.
                if (line.End != line.Start)
                    Triangle(line.End, line.End + from, line.End + to, colour);
            }
        }

        batch.Draw();
        if (additive)
            FenvivikGlControl.SetBlendFunction(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        FenvivikGlControl.ColourShader.Unbind();
    }

    private void Triangle(Vector2 a, Vector2 b, Vector2 c, Color colour)
    {
        batch.Add(new Vertex2d { Position = a, Colour = colour });
        batch.Add(new Vertex2d { Position = b, Colour = colour });
        batch.Add(new Vertex2d { Position = c, Colour = colour });
    }
}
