using Microsoft.Xna.Framework.Graphics;
using OpenTK;
using OpenTK.Graphics.ES20;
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
    /// One shader handle is shared by every ring instance.
    /// </summary>
    private static ResourceGuard progressBarShader = TextureCache.Load(ShaderAttribute.Position, PostEffect.CircularProgressBar, false);

    public ProgressRing(bool allowRounding = true)
        : base(allowRounding)
    {
        // A single quad with static usage is enough, since the ring shape is drawn by the shader
        // rather than by its vertices.
        vertexBuffer = new QuadVertexBuffer<UncolouredVertex2d>(1, BufferUsageHint.StaticDraw);
        SetForegroundStartColour(Color.White);
        SetGlowStartColour(new Color(72, 72, 72, 255));
        SetForegroundEndColour(new Color(17, 136, 170, 255));
    }
}
