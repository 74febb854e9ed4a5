using System;

/// <summary>
/// A video file's frames as a texture. No video decoder is available here, so this stand-in
/// decodes nothing and reports no frames (zero size).
/// </summary>
internal sealed class VideoTexture : IDisposable
{
    internal readonly string Filename;
    internal readonly fenvivik.Graphics.Skinning.SkinSource Source;

    /// <summary>
    /// Where the first frame starts, in milliseconds.
    /// </summary>
    internal int FirstFrameTime;

    internal bool IsPaused;

    internal VideoTexture(string filename, fenvivik.Graphics.Skinning.SkinSource source, Origin2 field)
    {
        Filename = filename;
        Source = source;
    }

    internal int FrameCount => 0;

    internal int GetWidth() => 0;

    internal int GetHeight() => 0;

    internal void Pause() => IsPaused = true;

    public void Dispose()
    {
    }
}
