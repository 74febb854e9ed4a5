using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using OpenTK.Graphics.ES20;

internal sealed partial class ShaderObject : IDisposable
{
    internal string Source;
    internal bool HasErrors;
    internal bool IsCompiled;
    internal ShaderType Kind;
    internal StringBuilder Log = new StringBuilder();
    private int handle = -1;
    private List<string> sourceParts = new List<string>();
    private Regex includePattern = new Regex(StringTable.Lookup(1402556698));

    internal ShaderObject(string source, byte[] data, ShaderType kind)
    {
        Source = source;
        Kind = kind;
        // Decoded data is the only source part; blank parts are then removed.
        sourceParts.Add(Decode(data));
        sourceParts.RemoveAll(IsBlank);
        // HasErrors is set only when no non-blank source remains after decoding.
        if (sourceParts.Count != 0)
            return;
        HasErrors = true;
    }

    /// <summary>
    /// Returns the raw handle, which stays -1 until one is assigned.
    /// </summary>
    public static implicit operator int(ShaderObject shader)
    {
        return shader.handle;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private static string Decode(byte[] data)
    {
        return data == null ? string.Empty : Encoding.UTF8.GetString(data);
    }

    private static bool IsBlank(string part)
    {
        return string.IsNullOrWhiteSpace(part);
    }

    /// <summary>
    /// Compiles once, on the thread with the current context; the driver's log is kept in Log.
    /// </summary>
    internal bool Compile()
    {
        if (IsCompiled)
            return !HasErrors;
        handle = GL.CreateShader(Kind);
        GL.ShaderSource(handle, string.Join("\n", sourceParts));
        GL.CompileShader(handle);
        int status;
        GL.GetShader(handle, ShaderParameter.CompileStatus, out status);
        Log.Append(GL.GetShaderInfoLog(handle));
        HasErrors = status == 0;
        IsCompiled = true;
        return !HasErrors;
    }

    private void Dispose(bool disposing)
    {
        if (handle < 0)
            return;
        // The finalizer thread has no context, so the deletion waits for the game thread.
        int old = handle;
        handle = -1;
        IsCompiled = false;
        fenvivik.GameBase.Scheduler.Add(delegate { GL.DeleteShader(old); }, false);
    }
}
