/*
 * Presents a rectangle of a larger PixelTexture as a texture of its own. SetData only stores pixel
 * data, under a lock on the instance. The next Upload, Draw or Bind writes that data into the
 * wrapped texture at the clip rectangle, uploads it, and then drops it. Drawing hands the wrapped
 * texture a rectangle inside this region.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.OpenGl;

/// <summary>
/// Wraps around a core texture
/// </summary>
internal sealed class TextureRegion : TextureGl
{
    private PixelTexture wrapped;
    private Rectangle clipRectangle;
    private int uploadIndex;
    private OpenTK.Graphics.ES20.PixelFormat uploadFormat;
    private byte[] uploadPixels;

    public TextureRegion(Rectangle clip, PixelTexture core)
    {
        clipRectangle = clip;
        wrapped = core;
    }

    /// <summary>
    /// The Width and Height setters resize the region and keep its position, which changes where
    /// later uploads land.
    /// </summary>
    public override int Height
    {
        get
        {
            return clipRectangle.Height;
        }
        set
        {
            clipRectangle.Height = value;
        }
    }

    public override int Width
    {
        get
        {
            return clipRectangle.Width;
        }
        set
        {
            clipRectangle.Width = value;
        }
    }

    public override bool Loaded
    {
        get
        {
            // Counts as loaded while data is waiting to be uploaded, even if the wrapped texture
            // is not loaded yet.
            return wrapped.Loaded || uploadPixels != null;
        }
    }

    public override int TextureId
    {
        get
        {
            // The region has no texture of its own, so it shares the wrapped texture's id.
            return wrapped.TextureId;
        }
    }

    public override void SetData(byte[] data, int start = 0, OpenTK.Graphics.ES20.PixelFormat format = OpenTK.Graphics.ES20.PixelFormat.Rgba)
    {
        // The lock matches the one in Upload, so data, start and format are always taken together.
        // A second SetData before an upload replaces the first.
        lock (this)
        {
            uploadFormat = format;
            uploadIndex = start;
            uploadPixels = data;
        }
    }

    public override void Draw(Vector2 topLeft, Vector2 size, Color color,
        Vector2 origin, float rotation, Rectangle? clipRectangle, fenvivik.Graphics.Batches.VertexBatch<fenvivik.Graphics.OpenGl.TexturedVertex2d> batch = null)
    {
        Upload();

        var rectangle = this.clipRectangle;

        // The clip's offset moves the region's origin, and its size is capped at the region's
        // size. For example, region (100,50,32,32) with clip (4,4,64,16) draws (104,54,32,16).
        if (clipRectangle != null)
        {
            var clip = (Rectangle)clipRectangle;
            rectangle.X += clip.X;
            rectangle.Y += clip.Y;
            rectangle.Width = Math.Min(clip.Width, this.clipRectangle.Width);
            rectangle.Height = Math.Min(clip.Height, this.clipRectangle.Height);
        }

        wrapped.Draw(topLeft, size, color, origin, rotation, rectangle, batch);
    }

    public override bool Upload()
    {
        // A disposed region uploads nothing and keeps any pending data.
        if (isDisposed)
            return false;

        lock (this)
        {
            if (uploadPixels != null)
            {
                wrapped.UpdateData(uploadPixels, clipRectangle, uploadIndex, uploadFormat);
                wrapped.Upload();
                // Clearing the data makes later draws skip the upload. True is returned only when
                // data was written.
                uploadPixels = null;
                return true;
            }
        }
        return false;
    }

    public override bool Bind()
    {
        Upload();
        return wrapped.Bind();
    }
}
