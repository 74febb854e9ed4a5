/*
 * Wraps a Windows Forms control for OpenTK on macOS. The constructor builds Carbon window info
 * from the control's handle, and CreateContext makes a graphics context on that window.
 */
using OpenTK.Graphics;
using OpenTK.Platform;
using System.Windows.Forms;

internal sealed class MacOsWindowContext : GraphicsContextBase
{
    private GraphicsMode mode;
    private Control control;
    private IWindowInfo windowInfo;
    private bool isCurrent;

    internal MacOsWindowContext(GraphicsMode mode, Control control)
    {
        this.mode = mode;
        this.control = control;
        windowInfo = Utilities.CreateMacOSCarbonWindowInfo(this.control.Handle, false, true);
    }

    public IGraphicsContext CreateContext(int major, int minor, GraphicsContextFlags flags)
    {
        GraphicsContext context = new GraphicsContext(mode, windowInfo, major, minor, flags);
        // Keeps the mode the context actually received, so the next CreateContext call requests
        // that mode instead of the one first passed in.
        mode = context.GraphicsMode;
        return context;
    }

    public IWindowInfo Info
    {
        get { return windowInfo; }
    }
}
