/*
 * Abstract base that creates a SpriteManager2 in its constructor and releases it through the
 * dispose pattern, at most once.
 */
using System;

internal abstract partial class ComponentHost : IDisposable
{
    internal SpriteManager2 host;
    private bool isDisposed;

    public ComponentHost(bool widescreen = false)
    {
        host = new SpriteManager2(widescreen);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (isDisposed)
            return;
        // The flag is set before any release so a repeat call returns early; the sprite manager is
        // disposed only on the disposing path.
        isDisposed = true;
        if (disposing)
            host.Dispose();
    }
}
