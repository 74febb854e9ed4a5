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

    private int frameBuffer = -1;
    private int renderBuffer = -1;

    internal RenderTargetBuffer(PixelTexture pixelTexture, RenderbufferInternalFormat? format = null)
    {
        SetTexture(pixelTexture);
        depthFormat = format;
        textureBounds = new Rectangle(0, 0, GetWidth(), GetHeight());
        // Allocates the empty texture storage before it is attached as the colour target.
        GetTexture().SetData(new byte[0], 0, PixelFormat.Rgba);
        GetTexture().Upload();

        // Without framebuffer support no framebuffer is created, and the handles stay at -1.
        if (FenvivikGlControl.SupportsBaseExtension)
        {
            // The previous binding is saved and restored, so building this buffer does not change
            // the framebuffer used by the caller.
            previousFramebuffer = currentFramebuffer;
            currentFramebuffer = frameBuffer = GL.GenFramebuffer();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBuffer);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, All.ColorAttachment0, TextureTarget2d.Texture2D, GetTexture().TextureId, 0);
            FenvivikGlControl.BindTextureIfChanged(0);

            // The depth buffer always uses DepthComponent16; the format argument only decides
            // whether one is created.
            if (format.HasValue)
            {
                renderBuffer = GL.GenRenderbuffer();
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, renderBuffer);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16, GetWidth(), GetHeight());
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, All.DepthAttachment, RenderbufferTarget.Renderbuffer, renderBuffer);
                // The static totals count live GL objects across all instances.
                SetRenderbufferTotal(GetRenderbufferTotal() + 1);
            }

            currentFramebuffer = previousFramebuffer;
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, previousFramebuffer);
            SetFramebufferTotal(GetFramebufferTotal() + 1);
        }

        Prepare(null, null);
    }

    private static Stack<int> framebufferStack = new Stack<int>();

    /// <summary>
    /// The finalizer passes false, so the dispose path can tell it is not running from an explicit
    /// Dispose call.
    /// </summary>
    ~RenderTargetBuffer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
