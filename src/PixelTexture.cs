/*
 * Holds a GL texture filled from raw byte arrays. SetData and UpdateData only queue the bytes and
 * the target rectangle under a lock; Upload, run from Bind and from reading TextureId, creates or
 * grows the GL texture to the sizes GetPowerOfTwoSize gives, copies the queued bytes in and then
 * clears the queue. Draw adds one quad for a source rectangle of the image to a vertex batch,
 * mapping it into the larger allocated texture and flipping it for negative scale. Unload drops
 * the id at once and deletes the GL texture later on the game thread.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;
using fenvivik;
using fenvivik.Graphics.OpenGl;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using RectangleF = fenvivik.Graphics.Primitives.RectangleF;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed partial class PixelTexture : TextureGl
{
    /// <summary>
    /// Shared by all instances and only ever grown; it gives the GL storage its initial contents
    /// when only part of a texture is uploaded.
    /// </summary>
    private static byte[] paddingBuffer = new byte[0];

    private int textureHeight;
    private int textureWidth;
    private int height;
    private int width;
    /// <summary>
    /// Image size the current GL storage was made for; a larger width or height forces a new
    /// allocation.
    /// </summary>
    private int allocatedWidth;
    private int allocatedHeight;
    private TextureWrapMode currentWrapMode;
    private int textureId;
    private int level;
    private PixelFormat format;
    private Rectangle uploadBounds;
    private byte[] pendingData;

    public PixelTexture(int width, int height)
    {
        Width = width;
        Height = height;
    }

    public override int Height
    {
        get { return height; }
        set { height = value; }
    }

    public override int Width
    {
        get { return width; }
        set { width = value; }
    }

    public override bool Loaded
    {
        // Data that is queued but not yet sent counts as loaded.
        get { return textureId > 0 || pendingData != null; }
    }

    public override int TextureId
    {
        get
        {
            // Reading the id sends queued data first, so the id refers to current contents.
            if (pendingData != null)
                Upload();
            return textureId;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Unload();
    }

    public override void Draw(Vector2 position, Vector2 origin, Color colour, Vector2 scale, float rotation, Rectangle? sourceRectangle, VertexBatch<TexturedVertex2d> batch = null)
    {
        if (!Bind())
            return;

        Rectangle source = sourceRectangle ?? new Rectangle(0, 0, Width, Height);

        float drawHeight = source.Height * Math.Abs(scale.Y);
        float drawWidth = source.Width * Math.Abs(scale.X);
        // Origin is in source pixels and is scaled with the draw: a 64-wide source at scale 2 is
        // 128 wide, and an origin of 32 becomes 64.
        Vector2 scaledOrigin = new Vector2(origin.X * drawWidth / source.Width, origin.Y * drawHeight / source.Height);

        Vector2 topLeft = new Vector2(0f, 0f) - scaledOrigin;
        Vector2 topRight = new Vector2(drawWidth, 0f) - scaledOrigin;
        Vector2 bottomLeft = new Vector2(0f, drawHeight) - scaledOrigin;
        Vector2 bottomRight = new Vector2(drawWidth, drawHeight) - scaledOrigin;

        // The corners are still relative to the origin, so rotation turns the quad about it.
        if (rotation != 0f)
        {
            float sin = (float)Math.Sin(rotation);
            float cos = (float)Math.Cos(rotation);
            RotateVector(ref topLeft, sin, cos);
            RotateVector(ref topRight, sin, cos);
            RotateVector(ref bottomLeft, sin, cos);
            RotateVector(ref bottomRight, sin, cos);
        }

        topLeft += position;
        topRight += position;
        bottomLeft += position;
        bottomRight += position;

        // Divides by the allocated size, since the image fills only part of it: with textureWidth
        // 128, a 64-wide source spans 0 to 0.5.
        RectangleF texCoords = new RectangleF((float)source.X / textureWidth, (float)source.Y / textureHeight, (float)source.Width / textureWidth, (float)source.Height / textureHeight);

        // Negative scale mirrors the image by starting at the far edge with a negative extent.
        if (scale.Y < 0f)
        {
            texCoords.Y = texCoords.Bottom;
            texCoords.Height = -texCoords.Height;
        }

        if (scale.X < 0f)
        {
            texCoords.X = texCoords.Right;
            texCoords.Width = -texCoords.Width;
        }

        if (batch == null)
            batch = DefaultBatch;

        // Vertices go bottom-left, bottom-right, top-right, top-left.
        batch.Add(new TexturedVertex2d { Position = bottomLeft, TexturePosition = new Vector2(texCoords.Left, texCoords.Bottom), Colour = colour });
        batch.Add(new TexturedVertex2d { Position = bottomRight, TexturePosition = new Vector2(texCoords.Right, texCoords.Bottom), Colour = colour });
        batch.Add(new TexturedVertex2d { Position = topRight, TexturePosition = new Vector2(texCoords.Right, texCoords.Top), Colour = colour });
        batch.Add(new TexturedVertex2d { Position = topLeft, TexturePosition = new Vector2(texCoords.Left, texCoords.Top), Colour = colour });
    }

    public override void SetData(byte[] data, int level = 0, PixelFormat format = PixelFormat.Rgba)
    {
        // Queues the whole image, at level 0 unless another is given.
        UpdateData(data, new Rectangle(0, 0, width, height), level, format);
    }

    public override bool Bind()
    {
        // Queued data goes up before any bind; false means nothing was bound, either because there
        // is no texture yet or because IsTransparent is set.
        Upload();

        if (textureId <= 0)
            return false;

        if (IsTransparent)
            return false;

        FenvivikGlControl.BindTextureIfChanged(textureId);

        // Wrap mode is stored per GL texture, so it is reapplied only when WrapMode has changed
        // since it was last set.
        if (currentWrapMode != WrapMode)
            ApplyWrapMode();

        return true;
    }

    public override bool Upload()
    {
        // These two early exits happen before the try, so queued data stays queued.
        if (ConfigBindings.DebugSkipLoading)
            return false;

        if (isDisposed)
            return false;

        // Pairs with the lock in UpdateData, so bytes and bounds are taken together.
        lock (this)
        {
            if (pendingData == null)
                return false;

            GCHandle? dataHandle = null;
            IntPtr dataPointer = IntPtr.Zero;

            // An empty array uploads with a null pointer: storage is allocated but not filled.
            if (pendingData.Length > 0)
            {
                dataHandle = GCHandle.Alloc(pendingData, GCHandleType.Pinned);
                dataPointer = dataHandle.Value.AddrOfPinnedObject();
            }

            try
            {
                // Nonzero levels are not sent; the finally block still drops the queued bytes.
                if (level > 0)
                    return false;

                // New storage is needed when there is no texture yet, or when the image has
                // outgrown what was allocated.
                if (textureId <= 0 || allocatedWidth < width || allocatedHeight < height)
                {
                    ErrorLog.GetCurrent().GetStatistics().Add(Counter.TextureGen);

                    allocatedWidth = width;
                    allocatedHeight = height;
                    textureWidth = TextureGl.GetPowerOfTwoSize(width);
                    textureHeight = TextureGl.GetPowerOfTwoSize(height);

                    if (textureId <= 0)
                    {
                        int[] textures = new int[1];
                        GL.GenTextures(1, textures);
                        textureId = textures[0];

                        FenvivikGlControl.BindTextureIfChanged(textureId);
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                        ApplyWrapMode();
                    }
                    else
                        FenvivikGlControl.BindTextureIfChanged(textureId);

                    // A single TexImage2D suffices when the bounds cover the whole allocated
                    // texture or there is no data; otherwise the storage is first filled from
                    // paddingBuffer and the bounds are then written over it.
                    if ((textureWidth == uploadBounds.Width && textureHeight == uploadBounds.Height) || dataPointer == IntPtr.Zero)
                    {
                        GL.TexImage2D(TextureTarget2d.Texture2D, level, TextureComponentCount.Rgba, textureWidth, textureHeight, 0, format, PixelType.UnsignedByte, dataPointer);
                    }
                    else
                    {
                        if (paddingBuffer.Length < textureWidth * textureHeight * 4)
                            paddingBuffer = new byte[textureWidth * textureHeight * 4];

                        GCHandle paddingHandle = GCHandle.Alloc(paddingBuffer, GCHandleType.Pinned);
                        GL.TexImage2D(TextureTarget2d.Texture2D, level, TextureComponentCount.Rgba, textureWidth, textureHeight, 0, format, PixelType.UnsignedByte, paddingHandle.AddrOfPinnedObject());
                        // The pin is released right after the call that reads it.
                        paddingHandle.Free();

                        GL.TexSubImage2D(TextureTarget2d.Texture2D, level, uploadBounds.X, uploadBounds.Y, uploadBounds.Width, uploadBounds.Height, format, PixelType.UnsignedByte, dataPointer);
                    }
                }
                else if (dataPointer != IntPtr.Zero)
                {
                    // The storage is already big enough, so only the rectangle is rewritten.
                    ErrorLog.GetCurrent().GetStatistics().Add(Counter.TextureUpload);

                    FenvivikGlControl.BindTextureIfChanged(textureId);
                    GL.TexSubImage2D(TextureTarget2d.Texture2D, level, uploadBounds.X, uploadBounds.Y, uploadBounds.Width, uploadBounds.Height, format, PixelType.UnsignedByte, dataPointer);
                }

                return true;
            }
            finally
            {
                // Runs on every path inside the try: it unpins the data, passes the array to
                // TextureGl.ReturnBuffer and clears the queue.
                if (dataHandle.HasValue)
                    dataHandle.Value.Free();

                if (pendingData != null)
                    TextureGl.ReturnBuffer(pendingData);

                pendingData = null;
            }
        }
    }

    /// <summary>
    /// Queues pixels for the given area; they reach the card at the next bind or upload.
    /// </summary>
    internal void UpdateData(byte[] data, Rectangle bounds, int level = 0, PixelFormat format = PixelFormat.Rgba)
    {
        lock (this)
        {
            // A second call before the upload replaces the first, so only the last bytes reach the
            // card.
            pendingData = data;
            uploadBounds = bounds;
            this.level = level;
            this.format = format;
        }
    }

    private void ApplyWrapMode()
    {
        // Acts on the texture currently bound; both callers bind this texture first.
        currentWrapMode = WrapMode;
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)WrapMode);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)WrapMode);
    }

    private void Unload()
    {
        if (textureId > 0)
        {
            // The id is cleared at once, so Bind fails from now on; the copy lets the scheduled
            // delete on the game thread remove the right texture.
            int id = textureId;
            textureId = 0;
            GameBase.Scheduler.Add(delegate { GL.DeleteTextures(1, new int[] { id }); }, false);
        }
    }

    private static void RotateVector(ref Vector2 v, float sin, float cos)
    {
        v = new Vector2(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
    }
}
