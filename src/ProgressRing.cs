/*
 * Draws a circular progress indicator made of triangle-strip rings in screen space. Radius and
 * Thickness are scaled by Scale and the window ratio. Draw then draws a border ring, a background
 * ring and, when Progress is positive, a partial foreground ring, each tinted by Opacity. The
 * foreground, glow and end colours are kept both as Color and as 0-to-1 vectors. The colour
 * setters only store values, and Draw reads them on each call.
 */
using Microsoft.Xna.Framework.Graphics;
using OpenTK;
using OpenTK.Graphics.ES20;
using System;
using fenvivik.Graphics.OpenGl;
using fenvivik.Graphics.OpenGl.Buffers;

internal sealed partial class ProgressRing : Drawable2
{
    internal float StrokeWidth = 10;
    internal float Thickness = 4;
    internal float Spacing = 10;
    internal float Progress;
    private Vector4 foregroundStartColour;
    private Color foregroundStartColour2;
    private Vector4 glowStartColour;
    private Color glowStartColour2;
    private Vector4 foregroundEndColour;
    private Color foregroundEndColour2;

    /// <summary>
    /// Shared by all instances and fetched once, when the class is first used.
    /// </summary>
    private static ResourceGuard progressBarShader = TextureCache.GetShader(RenderResourceKind.Position, PostEffect.CircularProgressBar, false);

    public ProgressRing(bool allowRounding = true)
        : base(allowRounding)
    {
        // A one-quad buffer, freed in Dispose.
        vertexBuffer = new QuadVertexBuffer<UncolouredVertex2d>(1, BufferUsageHint.StaticDraw);
        SetForegroundStartColour(Color.White);
        SetGlowStartColour(new Color(72, 72, 72, 255));
        SetForegroundEndColour(new Color(17, 136, 170, 255));
    }

    internal float Radius = 50f;
    private QuadVertexBuffer<UncolouredVertex2d> vertexBuffer;
    private fenvivik.Graphics.Batches.LinearBatch<Vertex2d> batch;
    private Color backgroundColour = Color.TransparentBlack;
    private Color colour = Color.White;
    private Color borderColour = Color.Black;

    internal void SetBackgroundColour(Color c)
    {
        backgroundColour = c;
    }

    internal void SetColour(Color c)
    {
        colour = c;
    }

    internal void SetBorderColour(Color c)
    {
        borderColour = c;
    }

    internal void SetForegroundStartColour(Color c)
    {
        foregroundStartColour2 = c;
        foregroundStartColour = toVector(c);
    }

    internal void SetGlowStartColour(Color c)
    {
        glowStartColour2 = c;
        glowStartColour = toVector(c);
    }

    internal void SetForegroundEndColour(Color c)
    {
        foregroundEndColour2 = c;
        foregroundEndColour = toVector(c);
    }

    private static Vector4 toVector(Color c)
    {
        // Each byte channel becomes a value from 0 to 1; for example, 17 becomes about 0.067.
        return new Vector4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
    }

    /// <summary>
    /// The border as a full ring, the background inside it, then the filled part of the ring
    /// clockwise from the top.
    /// </summary>
    internal override void Draw(SpriteManager2 manager)
    {
        if (Opacity <= 0f)
            return;
        float ratio = fenvivik.GameBase.Window.GetRatio();
        // Velocity is used as the centre and is scaled to the window by ratio.
        Microsoft.Xna.Framework.Vector2 centre = Velocity * ratio;
        // Radius and thickness are in texture pixels, as sprite sizes are (1.6 a field unit).
        float outer = Radius * Scale * ratio / 1.6f;
        // Example: Radius 50, Thickness 4, Scale 1 and ratio 1.6 give outer 50 and inner 46
        // pixels.
        float inner = (Radius - Thickness) * Scale * ratio / 1.6f;
        FenvivikGlControl.ColourShader.Bind();
        if (batch == null)
            batch = new fenvivik.Graphics.Batches.LinearBatch<Vertex2d>(84, 1, BeginMode.TriangleStrip);
        // The border ring extends one ratio-scaled pixel past each edge, so it shows as an outline
        // around the background ring drawn over it.
        drawRing(centre, inner - ratio, outer + ratio, 1f, borderColour);
        drawRing(centre, inner, outer, 1f, backgroundColour);
        if (Progress > 0f)
            drawRing(centre, inner, outer, Math.Min(1f, Progress), colour);
        FenvivikGlControl.ColourShader.Unbind();
    }

    private void drawRing(Microsoft.Xna.Framework.Vector2 centre, float inner, float outer, float fraction, Color c)
    {
        // Opacity scales alpha only; for example, alpha 255 at opacity 0.5 gives 127.
        Color tinted = new Color(c.R, c.G, c.B, (byte)(c.A * Opacity));
        float start = -(float)Math.PI / 2f;
        float end = start + fraction * (float)Math.PI * 2f;
        // Steps of pi/20, as in ProgressArc: at most 41 pairs of outer and inner points.
        for (float angle = start; ; angle += 0.15707964f)
        {
            // The last angle is clamped to end, so the strip stops exactly at the fraction instead
            // of overshooting by part of a step.
            float a = Math.Min(angle, end);
            Microsoft.Xna.Framework.Vector2 direction = new Microsoft.Xna.Framework.Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            batch.Add(new Vertex2d { Position = centre + direction * outer, Colour = tinted });
            batch.Add(new Vertex2d { Position = centre + direction * inner, Colour = tinted });
            // The loop ends once the pair at the end angle has been added.
            if (a >= end)
                break;
        }
        // Each ring is drawn as its own strip, so separate rings are not joined.
        batch.Draw();
    }

    protected override void Dispose(bool isFinalizing)
    {
        vertexBuffer.Dispose();
        base.Dispose(isFinalizing);
    }
}
