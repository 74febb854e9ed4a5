/*
 * Abstract base whose subclasses set up controls, supply the GL control and release resources. It
 * holds the game window, a visibility bindable and four event handler slots.
 */
using System;
using fenvivik.Graphics.OpenGl;

internal abstract class GlControlHost
{
    private fenvivik.Framework.GameWindow gameWindow;
    public CachedBindable<bool> Visible;

    internal abstract void SetupControls();
    public abstract FenvivikGlControl GetGlControl();
    internal abstract void ReleaseResources();

    private EventHandler onActivated;
    private EventHandler onDeactivated;
    private EventHandler onResize;
    private EventHandler onExiting;
}
