/*
 * Wraps a texture as an offscreen GL render target. The constructor attaches the texture to a new
 * framebuffer, optionally adds a depth renderbuffer, and restores the earlier framebuffer binding.
 * Static counters track how many framebuffers and renderbuffers are alive; they rise on creation
 * and fall when the scheduled deletion runs. Prepare sets the draw region and offset, defaulting
 * to the whole texture. Disposal hands the GL names and the texture to the game scheduler.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.OpenGl;
using Rectangle = System.Drawing.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed partial class RenderTargetBuffer : IDisposable
{
    private static int framebufferTotal;
    private static int renderbufferTotal;
    private TextureGl texture;
    /// <summary>
    /// The framebuffer id last recorded as bound, shared by all instances.
    /// </summary>
    private static int currentFramebuffer;
    private int previousFramebuffer;
    private Rectangle previousViewport;
    private Rectangle previousScissor;
    private Rectangle textureBounds;
    private Rectangle drawBounds;
    private Vector2 offset;
    private bool bound;
    private bool disposed;
    private RenderbufferInternalFormat? depthFormat;

    internal RenderTargetBuffer(int width, int height, RenderbufferInternalFormat? format = null)
        : this(new PixelTexture(width, height), format)
    {
    }

    /// <summary>
    /// -1 means no GL object was created, and disposal checks for it before deleting.
    /// </summary>
    private int frameBuffer = -1;
    private int renderBuffer = -1;

    internal RenderTargetBuffer(PixelTexture pixelTexture, RenderbufferInternalFormat? format = null)
    {
        SetTexture(pixelTexture);
        depthFormat = format;
        textureBounds = new Rectangle(0, 0, GetWidth(), GetHeight());
        GetTexture().SetData(new byte[0], 0, PixelFormat.Rgba);
        GetTexture().Upload();

        // Without the extension no framebuffer is made and frameBuffer stays -1, but the texture
        // is still kept and later disposed.
        if (FenvivikGlControl.SupportsBaseExtension)
        {
            previousFramebuffer = currentFramebuffer;
            currentFramebuffer = frameBuffer = GL.GenFramebuffer();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBuffer);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, All.ColorAttachment0, TextureTarget2d.Texture2D, GetTexture().TextureId, 0);
            FenvivikGlControl.BindTextureIfChanged(0);

            if (format.HasValue)
            {
                renderBuffer = GL.GenRenderbuffer();
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, renderBuffer);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16, GetWidth(), GetHeight());
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, All.DepthAttachment, RenderbufferTarget.Renderbuffer, renderBuffer);
                SetRenderbufferTotal(GetRenderbufferTotal() + 1);
            }

            // Restores the binding saved above, so building a target leaves the current render
            // target unchanged.
            currentFramebuffer = previousFramebuffer;
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebuffer);
            SetFramebufferTotal(GetFramebufferTotal() + 1);
        }

        // The default region is the whole texture with no offset.
        Prepare(null, null);
    }

    private static Stack<int> framebufferStack = new Stack<int>();

    ~RenderTargetBuffer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void SetTexture(PixelTexture pixelTexture) => texture = pixelTexture;

    internal TextureGl GetTexture() => texture;

    internal int GetWidth() => texture.Width;

    internal int GetHeight() => texture.Height;

    internal static int GetFramebufferTotal() => framebufferTotal;

    private static void SetFramebufferTotal(int total) => framebufferTotal = total;

    internal static int GetRenderbufferTotal() => renderbufferTotal;

    private static void SetRenderbufferTotal(int total) => renderbufferTotal = total;

    /// <summary>
    /// The part of the texture drawn into (all of it when null) and the offset of what is drawn.
    /// </summary>
    internal void Prepare(Rectangle? bounds, Vector2? drawOffset)
    {
        drawBounds = bounds ?? textureBounds;
        offset = drawOffset ?? Vector2.Zero;
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
            return;
        disposed = true;
        // The ids are copied to locals because the delegate runs later; the disposed flag makes a
        // second Dispose return before scheduling again.
        int oldFrame = frameBuffer;
        int oldRender = renderBuffer;
        TextureGl oldTexture = texture;
        // GL objects are freed on the game thread, which owns the context.
        fenvivik.GameBase.Scheduler.Add(delegate
        {
            // Each counter drops only for an object that was actually created.
            if (oldFrame >= 0)
            {
                GL.DeleteFramebuffer(oldFrame);
                SetFramebufferTotal(GetFramebufferTotal() - 1);
            }

            if (oldRender >= 0)
            {
                GL.DeleteRenderbuffer(oldRender);
                SetRenderbufferTotal(GetRenderbufferTotal() - 1);
            }

            oldTexture.Dispose();
        }, false);
    }
}
