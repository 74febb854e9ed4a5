/*
 * Draws a filled pie slice with GL. Fraction, clamped to at most 1, sets how much of a full turn
 * is swept from the start angle. Draw emits a triangle fan from Center around that arc, scaling
 * centre and radius by the window ratio. The vertex batch is built on first use and reused.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;
using fenvivik;
using fenvivik.Framework;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class ProgressArc : DrawableGameComponent
{
    internal Vector2 Center;
    internal Color Colour;
    internal float StartAngle;
    internal float Fraction;
    internal float Opacity = 1f;
    internal float Thickness = 10f;

    public ProgressArc() : base(GameBase.Game)
    {
        Initialize();
    }

    public override void Draw()
    {
        // A negative Fraction passes this check and sweeps backwards from the start angle.
        if (Opacity <= 0f || Fraction == 0f)
            return;

        // The clamp is written back, so a caller that set 1.5 reads 1 afterwards.
        Fraction = Math.Min(Fraction, 1f);

        try
        {
            float endAngle = (float)(Fraction * Math.PI * 2 + GetStartAngle());
            // Thickness serves as the slice's radius.
            float radius = Thickness * GameBase.Window.GetRatio();
            Vector2 centre = Center * GameBase.Window.GetRatio();

            float from;
            float to;
            if (endAngle < GetStartAngle())
            {
                from = endAngle;
                to = GetStartAngle();
            }
            else
            {
                from = GetStartAngle();
                to = endAngle;
            }

            if (to > from)
            {
                FenvivikGlControl.ColourShader.Bind();

                if (batch == null)
                    batch = new LinearBatch<Vertex2d>(42, 1, BeginMode.TriangleFan);

                batch.Add(new Vertex2d { Position = centre, Colour = Colour });

                // Steps of π/20: a full turn gives about 40 rim vertices, which with the centre
                // and the closing vertex makes the 42 the batch is created with.
                for (float angle = from; angle < to; angle += 0.15707964f)
                {
                    Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
                    batch.Add(new Vertex2d { Position = centre + offset, Colour = Colour });
                }

                Vector2 last = new Vector2((float)Math.Cos(to), (float)Math.Sin(to)) * radius;
                batch.Add(new Vertex2d { Position = centre + last, Colour = Colour });

                batch.Draw();
                FenvivikGlControl.ColourShader.Unbind();
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    private LinearBatch<Vertex2d> batch;

    // StartAngle is measured from the top, clockwise.
    private float GetStartAngle()
    {
        return StartAngle - (float)Math.PI / 2f;
    }
}
