/*
 * A gradient renderer that draws through a line-strip batch of Vertex2d and makes each gradient
 * texture with CreateGradient at a size of 64 by 1 pixels.
 */
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;

internal sealed class Vertex2dBatchHolder : GradientRenderer
{
    public Vertex2dBatchHolder()
    {
        Batch = new LinearBatch<Vertex2d>(8, 1, BeginMode.LineStrip);
    }

    protected override TextureGl CreateTexture(Microsoft.Xna.Framework.Graphics.Color from, Microsoft.Xna.Framework.Graphics.Color to)
    {
        return CreateGradient(from, to);
    }

    protected override System.Drawing.Size GetTextureSize()
    {
        return new System.Drawing.Size(64, 1);
    }

}
