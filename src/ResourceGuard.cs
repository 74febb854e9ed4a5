using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.OpenGl;

/// <summary>
/// A linked shader program. Bind makes it current until the matching Unbind, which returns to the
/// program bound before it; the program is linked the first time it is bound.
/// </summary>
internal sealed class ResourceGuard : IDisposable
{
    /// <summary>
    /// The attribute names of the vertex formats, at the locations their Bind methods use.
    /// </summary>
    internal static readonly string[] AttributeNames = { "m_Position", "m_Colour", "m_TexCoord", "m_Time", "m_Direction" };

    private static readonly Stack<ResourceGuard> bound = new Stack<ResourceGuard>();
    private static readonly Dictionary<string, Matrix4> globalUniforms = new Dictionary<string, Matrix4>();
    private static int uniformVersion;

    private readonly ShaderObject vertexShader;
    private readonly ShaderObject fragmentShader;
    private int program = -1;
    private int appliedVersion = -1;
    internal bool IsLinked;
    internal bool HasErrors;

    internal ResourceGuard(ShaderObject vertex, ShaderObject fragment)
    {
        vertexShader = vertex;
        fragmentShader = fragment;
    }

    internal static ResourceGuard Current => bound.Count > 0 ? bound.Peek() : null;

    /// <summary>
    /// A uniform every program gets; the bound program takes it at once, the others when bound.
    /// </summary>
    internal static void SetUniform(string name, Matrix4 value)
    {
        globalUniforms[name] = value;
        uniformVersion++;
        if (Current != null)
        {
            FlushPending();
            Current.Use();
        }
    }

    /// <summary>
    /// The GLSL name of a uniform: the shader sources declare uniforms under this name.
    /// </summary>
    internal static string UniformName(string name) => "u_" + name;

    internal void Bind()
    {
        if (Current != this)
            FlushPending();
        bound.Push(this);
        Use();
    }

    internal void Unbind()
    {
        if (bound.Count == 0 || bound.Peek() != this)
            return;
        FlushPending();
        bound.Pop();
        if (Current != null)
            Current.Use();
        else
            GL.UseProgram(0);
    }

    /// <summary>
    /// Quads queued for the sprites were meant for the program bound when they were added.
    /// </summary>
    private static void FlushPending()
    {
        if (SpriteManager2.Latest != null)
            SpriteManager2.Latest.GetBatch().Draw();
    }

    private void Use()
    {
        if (!IsLinked)
            Link();
        GL.UseProgram(program);
        if (appliedVersion == uniformVersion)
            return;
        appliedVersion = uniformVersion;
        foreach (KeyValuePair<string, Matrix4> uniform in globalUniforms)
        {
            int location = GL.GetUniformLocation(program, UniformName(uniform.Key));
            Matrix4 value = uniform.Value;
            if (location >= 0)
                GL.UniformMatrix4(location, false, ref value);
        }
    }

    private void Link()
    {
        IsLinked = true;
        program = GL.CreateProgram();
        HasErrors = !vertexShader.Compile() | !fragmentShader.Compile();
        GL.AttachShader(program, vertexShader);
        GL.AttachShader(program, fragmentShader);
        for (int i = 0; i < AttributeNames.Length; i++)
            GL.BindAttribLocation(program, i, AttributeNames[i]);
        GL.LinkProgram(program);
        int status;
        GL.GetProgram(program, GetProgramParameterName.LinkStatus, out status);
        if (status == 0 || HasErrors)
        {
            HasErrors = true;
            fenvivik_common.Helpers.Logger.Log(vertexShader.Log + GL.GetProgramInfoLog(program) + fragmentShader.Log, fenvivik_common.Helpers.LoggingTarget.Runtime, fenvivik_common.Helpers.LogLevel.Important);
        }
    }

    public void Dispose()
    {
        if (program > 0)
            GL.DeleteProgram(program);
        program = -1;
        IsLinked = false;
    }
}
