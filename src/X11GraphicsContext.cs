/*
 * Builds an OpenGL context for a Windows Forms control on X11 by reading and writing private
 * static fields of the XplatUIX11 backend type through reflection. The constructor reads that
 * type's display handle, root window and screen number, and wraps the control's handle as OpenTK
 * window info. CreateContext then creates the context from the stored mode and window info. It
 * looks up the X visual chosen for the resulting mode and writes that visual, plus a new colormap
 * for it, back into the backend's CustomVisual and CustomColormap fields. The constructor
 * therefore has to have filled display, screen and windowInfo before CreateContext runs.
 */
using OpenTK.Graphics;
using OpenTK.Platform;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class X11GraphicsContext : GraphicsContextBase
{
    /// <summary>
    /// Holds the requested mode with alpha cleared until CreateContext replaces it with the mode
    /// the new context reports, whose Index supplies the visual id.
    /// </summary>
    private GraphicsMode WindowBound;
    private IWindowInfo windowInfo;
    private IntPtr display, screen;

    [DllImport("libX11")]
    private static extern IntPtr XCreateColormap(IntPtr display, IntPtr window, IntPtr visual, int alloc);

    [DllImport("libX11")]
    private static extern IntPtr XGetVisualInfo(IntPtr display, IntPtr vinfo_mask, ref XVisualInfo template, out int nitems);

    [DllImport("libX11")]
    private static extern int XPending(IntPtr display);

    /// <summary>
    /// This is null when the Windows Forms assembly has no such backend type, and the constructor
    /// then throws PlatformNotSupportedException.
    /// </summary>
    private Type type = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");

    internal X11GraphicsContext(GraphicsMode windowBound, Control control)
    {
        if (windowBound == null)
            throw new ArgumentNullException("windowBound");
        if (control == null)
            throw new ArgumentNullException("control");

        // Copies the requested mode but forces the alpha channel to 0 bits, keeping depth,
        // stencil, samples, accumulator format, buffers and stereo unchanged.
        WindowBound = new GraphicsMode(new ColorFormat(windowBound.ColorFormat.Red, windowBound.ColorFormat.Green, windowBound.ColorFormat.Blue, 0), windowBound.Depth, windowBound.Stencil, windowBound.Samples, windowBound.AccumulatorFormat, windowBound.Buffers, windowBound.Stereo);
        if (type == null)
            throw new PlatformNotSupportedException();
        display = (IntPtr)GetField(type, "DisplayHandle");
        screen = (IntPtr)GetField(type, "RootWindow");
        // ScreenNo is passed as the screen number, while the screen field itself holds the
        // RootWindow handle.
        int address = (int)GetField(type, "ScreenNo");

        windowInfo = Utilities.CreateX11WindowInfo(display, address, control.Handle, screen, IntPtr.Zero);
    }

    private static IntPtr GetVisualInfo(IntPtr display, int mask, ref XVisualInfo template, out int nitems)
    {
        return XGetVisualInfo(display, (IntPtr)mask, ref template, out nitems);
    }

    public IGraphicsContext CreateContext(int GLMajor, int GLMinor, GraphicsContextFlags flags)
    {
        GraphicsContext graphicsContext = new GraphicsContext(WindowBound, Info, GLMajor, GLMinor, flags);
        WindowBound = graphicsContext.GraphicsMode;
        XVisualInfo x11VisualInfo = new XVisualInfo();
        // Only the visual id is filled in, and mask 1 (VisualIDMask in Xlib) below makes
        // XGetVisualInfo match on that field alone.
        x11VisualInfo.VisualId = (IntPtr)WindowBound.Index.Value;
        int nitems;
        x11VisualInfo = (XVisualInfo)Marshal.PtrToStructure(GetVisualInfo(display, 1, ref x11VisualInfo, out nitems), typeof(XVisualInfo));
        SetField(type, "CustomVisual", x11VisualInfo.Visual);
        // Creates a colormap with alloc 0 (AllocNone) for the chosen visual on the root window, so
        // the backend uses it for windows built with that visual.
        SetField(type, "CustomColormap", XCreateColormap(display, screen, x11VisualInfo.Visual, 0));

        return graphicsContext;
    }

    public bool IsQueueEmpty
    {
        // True when no X events are waiting on the display connection.
        get { return XPending(display) == 0; }
    }

    public IWindowInfo Info
    {
        get { return windowInfo; }
    }

    private static object GetField(Type type, String name)
    {
        // Reads a non-public static field, so the instance argument is null.
        return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    private static void SetField(Type type, String name, Object value)
    {
        type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>
    /// Managed mirror of Xlib's XVisualInfo, filled by Marshal.PtrToStructure, so field order and
    /// types set how the native bytes map.
    /// </summary>
    private struct XVisualInfo
    {
        public IntPtr Visual;
        public IntPtr VisualId;
        public int Screen;
        public int Depth;
        public int Class;
        public long RedMask;
        public long GreenMask;
        public long BlueMask;
        public int ColormapSize;
        public int BitsPerRgb;

        public override String ToString()
        {
            return String.Format("ID: {0} (Depth: {1}, RGB:{2}, Pad:{3})", VisualId,
                                 Screen, Depth, Class);
        }
    }
}
