/*
 * Draws lists of path segments as textured strips whose colour runs across their width, from the
 * edges to the centre line. Subclasses supply CreateTexture, which may use CreateGradient, and the
 * texture size; the base keeps a primary texture from colour A to colour B, one texture per colour
 * in the set list, each fading to colour A, and a cached secondary texture for one colour pair.
 * Setters that change texture colours only mark them dirty, and UpdateTextures rebuilds them on
 * the next DrawSegments call. DrawWith fills the quad and triangle batches and draws them
 * together, and Dispose hands every GL object to the game scheduler.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal abstract partial class GradientRenderer : IColourGradient, IRenderable, IDisposable
{
    private int sizeX;
    private int sizeY;
    private int stepX;
    private int stepY;
    private int vertexCount;
    private int lastFrame;
    protected TextureGl[] Textures;
    protected TextureGl PrimaryTexture;
    protected TextureGl SecondaryTexture;
    private Vector3[] vertices;
    private bool needsUpdate;
    private bool initialised;
    private List<Color> colours;
    private Color startColour;
    private Color endColour;
    private Color tint;
    /// <summary>
    /// Width used whenever a draw asks for zero or less; 64 until set.
    /// </summary>
    private float spacing;

    protected abstract TextureGl CreateTexture(Color from, Color to);

    protected abstract System.Drawing.Size GetTextureSize();

    public GradientRenderer()
    {
        colours = new List<Color>();
        startColour = Color.Gray;
        endColour = Color.Gray;
        tint = Color.White;
        spacing = 64f;
        pendingQuadBatches = new Queue<QuadBatch<TexturedVertex3d>>();
        pendingLinearBatches = new Queue<LinearBatch<TexturedVertex3d>>();
        quadBatch = new QuadBatch<TexturedVertex3d>(200, 10);
        triangleBatch = new LinearBatch<TexturedVertex3d>(7200, 10, BeginMode.Triangles);
        // Initialise is virtual and runs here, so an override runs before the subclass
        // constructor's body.
        Initialise();
    }

    ~GradientRenderer()
    {
        // A finalised renderer still schedules its GL objects for release.
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected LinearBatch<Vertex2d> Batch;
    private QuadBatch<TexturedVertex3d> quadBatch;
    private LinearBatch<TexturedVertex3d> triangleBatch;
    private Queue<QuadBatch<TexturedVertex3d>> pendingQuadBatches;
    private Queue<LinearBatch<TexturedVertex3d>> pendingLinearBatches;
    private Color secondaryFrom;
    private Color secondaryTo;

    protected virtual void Initialise()
    {
        Textures = new TextureGl[0];
        needsUpdate = true;
        initialised = true;
    }

    /// <summary>
    /// DrawWith returns without drawing until this is true.
    /// </summary>
    public bool IsReady() => initialised && FenvivikGlControl.Texture3dShader != null;

    public void SetColours(List<Color> colours)
    {
        // Keeps the caller's list, not a copy; its contents are read when the textures are next
        // rebuilt.
        this.colours = colours;
        needsUpdate = true;
    }

    public void SetColours(List<Color> colours, Color colourA, Color colourB, Color colourC, float offset)
    {
        this.colours = colours;
        startColour = colourA;
        endColour = colourB;
        tint = colourC;
        spacing = offset;
        needsUpdate = true;
    }

    public Color GetColourA() => startColour;

    public void SetColourA(Color colour)
    {
        startColour = colour;
        needsUpdate = true;
    }

    public Color GetColourB() => endColour;

    public void SetColourB(Color colour)
    {
        endColour = colour;
        needsUpdate = true;
    }

    public Color GetColourC() => tint;

    /// <summary>
    /// Tint and width need no rebuild: tint goes into each vertex and width is read at draw time.
    /// </summary>
    public void SetColourC(Color colour) => tint = colour;

    public void SetWidth(float width) => spacing = width;

    /// <summary>
    /// One full-width pass with a flat texture, since both ends of its gradient are colour.
    /// </summary>
    public void Draw(PathSegment segment, float width, Color colour) => DrawSegmentsColoured(new List<PathSegment> { segment }, segment, width, 1, colour, 1);

    public void DrawBatch(List<PathSegment> segments, PathSegment last, float width, Color colour) => DrawSegmentsColoured(segments, last, width, 1, colour, segments.Count);

    /// <summary>
    /// Each pass draws narrower than the one before, with the next of the set colours when there
    /// are any, else with the gradient from colour A to colour B.
    /// </summary>
    public void DrawSegments(List<PathSegment> segments, PathSegment last, float width, int passes, int count)
    {
        UpdateTextures();
        // Passes narrow linearly: width 10 over 3 passes draws 10, 6.67 and 3.33, and with two set
        // colours they use textures 0, 1, 0. With passes of 0 it still draws once, at width 0,
        // which DrawWith replaces with spacing.
        for (int pass = 0; pass < Math.Max(1, passes); pass++)
            DrawWith(Textures.Length > 0 ? Textures[pass % Textures.Length] : PrimaryTexture, segments, width * (passes - pass) / Math.Max(1, passes), count);
    }

    public void DrawSegmentsGradient(List<PathSegment> segments, PathSegment last, float width, Color startColour, Color endColour, int count)
    {
        DrawWith(GetSecondaryTexture(startColour, endColour), segments, width, count);
    }

    public void DrawSegmentsColoured(List<PathSegment> segments, PathSegment last, float width, int passes, Color colour, int count)
    {
        // A gradient from a colour to itself gives a uniform texture.
        TextureGl texture = GetSecondaryTexture(colour, colour);
        for (int pass = 0; pass < Math.Max(1, passes); pass++)
            DrawWith(texture, segments, width * (passes - pass) / Math.Max(1, passes), count);
    }

    private void UpdateTextures()
    {
        if (!needsUpdate)
            return;
        needsUpdate = false;
        // Old textures are released before they are replaced.
        PrimaryTexture?.Dispose();
        PrimaryTexture = CreateTexture(startColour, endColour);
        foreach (TextureGl texture in Textures)
            texture.Dispose();
        // Each set colour fades to colour A, so the edges carry the set colour and the centre
        // carries colour A.
        Textures = colours.ConvertAll(c => CreateTexture(c, startColour)).ToArray();
    }

    private TextureGl GetSecondaryTexture(Color from, Color to)
    {
        // Recreated only when the pair differs from the last one asked for; alternating between
        // two pairs rebuilds it on every call.
        if (SecondaryTexture == null || !secondaryFrom.Equals(from) || !secondaryTo.Equals(to))
        {
            SecondaryTexture?.Dispose();
            SecondaryTexture = CreateTexture(from, to);
            secondaryFrom = from;
            secondaryTo = to;
        }

        return SecondaryTexture;
    }

    /// <summary>
    /// A texture of GetTextureSize whose columns go from one colour at the left to the other at the
    /// right; the drawn paths use the left for their edges and the right for their centre.
    /// </summary>
    protected TextureGl CreateGradient(Color from, Color to)
    {
        System.Drawing.Size size = GetTextureSize();
        PixelTexture texture = new PixelTexture(size.Width, size.Height);
        byte[] data = new byte[size.Width * size.Height * 4];
        for (int x = 0; x < size.Width; x++)
        {
            // 0 at the first column and 1 at the last; a 1-wide texture uses the from colour. E.g.
            // with 5 columns, x = 2 gives 0.5, so a channel going from 0 to 255 becomes 127 after
            // truncation.
            float amount = size.Width > 1 ? x / (float)(size.Width - 1) : 0f;
            for (int y = 0; y < size.Height; y++)
            {
                // Row-major RGBA, four bytes per pixel.
                int i = (y * size.Width + x) * 4;
                data[i] = (byte)(from.R + (to.R - from.R) * amount);
                data[i + 1] = (byte)(from.G + (to.G - from.G) * amount);
                data[i + 2] = (byte)(from.B + (to.B - from.B) * amount);
                data[i + 3] = (byte)(from.A + (to.A - from.A) * amount);
            }
        }

        texture.SetData(data);
        return texture;
    }

    /// <summary>
    /// Each segment as two quads from its edges to its centre line, and a round cap of 16
    /// triangles at its end so that the joints are filled.
    /// </summary>
    private void DrawWith(TextureGl texture, List<PathSegment> segments, float width, int count)
    {
        // Nothing is batched or drawn if the renderer isn't ready or the texture fails to bind.
        if (!IsReady() || texture == null || !texture.Bind())
            return;
        if (width <= 0f)
            width = spacing;
        FenvivikGlControl.Texture3dShader.Bind();
        float half = width / 2f;
        // count caps how many segments are drawn, counted from the start of the list.
        for (int i = 0; i < Math.Min(count, segments.Count); i++)
        {
            Vector2 start = segments[i].Start;
            Vector2 end = segments[i].End;
            Vector2 along = end - start;
            // A zero-length segment gets no quads, only its end disc.
            if (along.Length() > 0f)
            {
                along.Normalize();
                // Perpendicular of length half: a segment along (1,0) with width 10 gives (0,5).
                Vector2 side = new Vector2(-along.Y, along.X) * half;
                AddQuad(start + side, end + side, end, start);
                AddQuad(start - side, end - side, end, start);
            }

            // 16 steps of π/8 make a full circle: a fan whose centre has u = 1 and whose rim has u
            // = 0, like the quads.
            for (int step = 0; step < 16; step++)
            {
                float a = step * (float)Math.PI / 8f;
                float b = (step + 1) * (float)Math.PI / 8f;
                triangleBatch.Add(Vertex(end, 1f));
                triangleBatch.Add(Vertex(end + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * half, 0f));
                triangleBatch.Add(Vertex(end + new Vector2((float)Math.Cos(b), (float)Math.Sin(b)) * half, 0f));
            }
        }

        // The quads draw before the joint fans, once per call.
        quadBatch.Draw();
        triangleBatch.Draw();
        FenvivikGlControl.Texture3dShader.Unbind();
    }

    private void AddQuad(Vector2 edgeStart, Vector2 edgeEnd, Vector2 centreEnd, Vector2 centreStart)
    {
        quadBatch.Add(Vertex(edgeStart, 0f));
        quadBatch.Add(Vertex(edgeEnd, 0f));
        quadBatch.Add(Vertex(centreEnd, 1f));
        quadBatch.Add(Vertex(centreStart, 1f));
    }

    private TexturedVertex3d Vertex(Vector2 position, float across)
    {
        // u is 0 at the edges and 1 at the centre; v stays mid-texture, as the gradient does not
        // vary by row.
        return new TexturedVertex3d { Position = new Vector3(position.X, position.Y, 0f), Colour = tint, TexturePosition = new Vector2(across, 0.5f) };
    }

    protected virtual void Dispose(bool disposing)
    {
        // Only the first call schedules any release.
        if (!initialised)
            return;
        initialised = false;
        pendingQuadBatches.Enqueue(quadBatch);
        pendingLinearBatches.Enqueue(triangleBatch);
        // Snapshot of the current textures; PrimaryTexture and SecondaryTexture may be null, hence
        // the null checks in the scheduled work.
        List<TextureGl> textures = new List<TextureGl>(Textures) { PrimaryTexture, SecondaryTexture };
        // The GL objects go on the game thread, which owns the context.
        fenvivik.GameBase.Scheduler.Add(delegate
        {
            while (pendingQuadBatches.Count > 0)
                pendingQuadBatches.Dequeue().Dispose();
            while (pendingLinearBatches.Count > 0)
                pendingLinearBatches.Dequeue().Dispose();
            Batch?.Dispose();
            foreach (TextureGl texture in textures)
                texture?.Dispose();
        }, false);
    }
}
