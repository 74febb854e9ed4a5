/*
 * Draws a fading cursor trail as a ring of up to 2048 small quads in one streamed vertex buffer.
 * Draw walks from the last placed point toward the cursor and calls AddQuad at each spacing step.
 * It then recomputes the alpha of every live quad from the quad's time and draws the whole buffer
 * with the shared trail shader.
 */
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

    /// <summary>
    /// Holds at most one point, where the last quad was left, so the trail resumes from there on
    /// the next frame.
    /// </summary>
    private Queue<Vector2> positions;

    private QuadVertexBuffer<TimedTexturedVertex2d> vertexBuffer;

    static CursorTrail3()
    {
        CursorTrail3.texture = TextureCache.GetShader(RenderResourceKind.CursorTrail, PostEffect.Texture, false);
    }

    internal CursorTrail3()
    {
        this.bufferStarts = new int[4];
        this.bufferCounts = new int[4];
        this.positions = new Queue<Vector2>();
        this.vertexBuffer = new QuadVertexBuffer<TimedTexturedVertex2d>(2048, BufferUsageHint.StreamDraw);
        this.fadeTimes = new float[2048];
        this.activeSegments = new bool[2048];
    }

    /// <summary>
    /// Leaves a quad every spacing pixels along the cursor's path since the last frame, fades each out
    /// over half a second from when it was left, and draws the live ones with the trail shader.
    /// </summary>
    internal void Draw(Vector2 cursor)
    {
        float now = fenvivik.GameBase.Time / 1000f;
        this.spacing = 6f * fenvivik.GameBase.Window.GetRatio();
        // On the first frame there is no point yet, so the trail starts at the cursor and leaves
        // no quad.
        Vector2 last = this.positions.Count > 0 ? this.positions.Dequeue() : cursor;
        // Example: with last at (0,0), the cursor at (20,0) and spacing 6, quads are left at x 6,
        // 12 and 18 and (18,0) is carried forward; the remaining 2 px wait for more movement.
        while (Vector2.Distance(last, cursor) >= this.spacing)
        {
            Vector2 step = cursor - last;
            step.Normalize();
            last += step * this.spacing;
            this.AddQuad(last, now);
        }
        this.positions.Enqueue(last);

        this.vertexCount = 0;
        for (int i = 0; i < this.activeSegments.Length; i++)
        {
            if (!this.activeSegments[i])
                continue;
            // A quad left 0.2 s ago has alpha 0.6, written as 90 of 255; once alpha reaches zero
            // the slot is marked inactive and its colour is set fully transparent.
            float alpha = 1f - (now - this.fadeTimes[i]) / 0.5f;
            this.activeSegments[i] = alpha > 0f;
            for (int v = 0; v < 4; v++)
                this.vertexBuffer.Vertices[i * 4 + v].Colour = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, (byte)(System.Math.Max(0f, alpha) * 150));
            this.vertexCount += 4;
        }
        if (this.vertexCount == 0 || !fenvivik.GameBase.WhitePixel.TextureGl.Bind())
            return;
        this.vertexBuffer.Update();
        CursorTrail3.texture.Bind();
        // Every slot is drawn, and expired slots keep the zero alpha written when they expired;
        // vertexCount only decides whether anything is drawn at all.
        this.vertexBuffer.Draw(0, this.activeSegments.Length);
        CursorTrail3.texture.Unbind();
    }

    // The quads are used in turn, the oldest making way for the newest.
    private void AddQuad(Vector2 centre, float time)
    {
        float half = 4f * fenvivik.GameBase.Window.GetRatio();
        Vector2[] corners = { new Vector2(-half, -half), new Vector2(half, -half), new Vector2(half, half), new Vector2(-half, half) };
        for (int v = 0; v < 4; v++)
        {
            this.vertexBuffer.Vertices[this.currentIndex * 4 + v].Position = centre + corners[v];
            // Corners run top-left, top-right, bottom-right, bottom-left, with texture coordinates
            // from (0,0) to (1,1); each quad is 8 px across, times the window ratio.
            this.vertexBuffer.Vertices[this.currentIndex * 4 + v].TexturePosition = new Vector2(v == 1 || v == 2 ? 1f : 0f, v >= 2 ? 1f : 0f);
            this.vertexBuffer.Vertices[this.currentIndex * 4 + v].Time = time;
        }
        this.fadeTimes[this.currentIndex] = time;
        this.activeSegments[this.currentIndex] = true;
        this.currentIndex = (this.currentIndex + 1) % this.activeSegments.Length;
    }
}
