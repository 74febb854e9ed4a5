/*
 * Builds simple GL ES 2.0 programs from generated source and caches the compiled shaders.
 * GetShader writes a vertex shader for the vertex kind and a fragment shader for the effect, then
 * pairs them in a new ResourceGuard. GetShaderObject keeps one ShaderObject per shader type and
 * name.
 */
using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES20;

internal static partial class TextureCache
{
    private static Dictionary<string, ShaderObject> shaders = new Dictionary<string, ShaderObject>();

    /// <summary>
    /// The precision line only takes effect under GL ES; both shaders declare the shared varyings.
    /// </summary>
    private const string header = "#ifdef GL_ES\nprecision mediump float;\n#endif\nvarying vec4 v_Colour;\nvarying vec2 v_TexCoord;\n";

    /// <summary>
    /// The program for one vertex kind and one effect; the shaders are compiled when it is first
    /// bound, or now when linkNow is set.
    /// </summary>
    internal static ResourceGuard GetShader(RenderResourceKind kind, PostEffect effect, bool linkNow)
    {
        // Only the 3D kind takes a three-float position; unused inputs read GL's default values.
        string position = kind == RenderResourceKind.Texture3D ? "vec4(m_Position, 1.0)" : "vec4(m_Position, 0.0, 1.0)";
        string projection = ResourceGuard.UniformName(StringTable.Lookup(1402558986));
        string vertex = header + "attribute vec" + (kind == RenderResourceKind.Texture3D ? "3" : "2") + " m_Position;\nattribute vec4 m_Colour;\nattribute vec2 m_TexCoord;\nuniform mat4 " + projection +
            ";\nvoid main()\n{\n    gl_Position = " + projection + " * " + position + ";\n    v_Colour = m_Colour;\n    v_TexCoord = m_TexCoord;\n}\n";
        // Colour and CircularProgressBar output the vertex colour alone; every other effect
        // multiplies the sampled texture by that colour.
        bool textured = effect != PostEffect.Colour && effect != PostEffect.CircularProgressBar;
        string fragment = header + "uniform sampler2D m_Sampler;\nvoid main()\n{\n    gl_FragColor = " + (textured ? "texture2D(m_Sampler, v_TexCoord) * v_Colour" : "v_Colour") + ";\n}\n";
        ResourceGuard guard = new ResourceGuard(GetShaderObject(kind.ToString(), vertex, ShaderType.VertexShader), GetShaderObject(effect.ToString(), fragment, ShaderType.FragmentShader));
        if (linkNow)
        {
            guard.Bind();
            guard.Unbind();
        }

        return guard;
    }

    private static ShaderObject GetShaderObject(string name, string source, ShaderType type)
    {
        // Keyed by shader type plus name, so after a key's first use any new source passed for it
        // is ignored and the cached shader is returned.
        string key = type + name;
        ShaderObject shader;
        // The lock lets all threads share a single dictionary entry per key.
        lock (shaders)
        {
            if (!shaders.TryGetValue(key, out shader))
                shaders[key] = shader = new ShaderObject(name, Encoding.UTF8.GetBytes(source), type);
        }

        return shader;
    }
}
