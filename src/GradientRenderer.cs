using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;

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
    private float spacing;

    protected abstract TextureGl CreateTexture(Color from, Color to);

    protected abstract System.Drawing.Size GetTextureSize();

    /// <summary>
    /// Colours start gray with a white tint and 64-unit spacing; the batches are made before
    /// Initialise, which may rely on them.
    /// </summary>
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
        Initialise();
    }

    /// <summary>
    /// The finalizer passes false so only unmanaged cleanup runs; Dispose suppresses it once
    /// cleanup has been done explicitly.
    /// </summary>
    ~GradientRenderer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
