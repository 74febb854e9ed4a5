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
        // HasErrors is set only when non-blank source remains after decoding.
        if (sourceParts.Count == 0)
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
}
