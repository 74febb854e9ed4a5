using System.Collections.Generic;

internal static partial class TextureCache
{
    /// <summary>
    /// Shaders are cached by name and kept for the whole process.
    /// </summary>
    private static Dictionary<string, ShaderObject> shaders = new Dictionary<string, ShaderObject>();
}
