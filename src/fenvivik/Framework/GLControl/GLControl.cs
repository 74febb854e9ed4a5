/*
 * Hosts an OpenTK GL context inside a WinForms control. When the handle is created, the control
 * picks a context provider by platform (X11, macOS, otherwise a dummy provider). It creates a
 * context of the requested version and flags, adopts the mode the context actually got, makes it
 * current and loads its entry points. Resizes pass the provider's window info on to the context,
 * and destroying the handle disposes it. MakeCurrent and SwapBuffers need the context, so they are
 * called only while the handle exists.
 */
using System;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;

namespace fenvivik.Framework.GLControl
{
    /// <summary>
    /// A WinForms control carrying an OpenTK context, made through the platform's context provider
    /// once the control's handle exists.
    /// </summary>
    public class GLControl : UserControl
    {
        private readonly int major;
        private readonly int minor;
        private GraphicsContextBase provider;
        private double opacity = 1;

        public GraphicsContextFlags GraphicsContextFlags { get; private set; }

        public GraphicsMode GraphicsMode { get; private set; }

        public IGraphicsContext Context { get; private set; }

        public GLControl(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
        {
            // With Opaque and AllPaintingInWmPaint set and OnPaintBackground left empty, WinForms
            // never erases over a frame that GL has drawn.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            // Frames are shown through the context's SwapBuffers, so the control keeps no GDI back
            // buffer of its own.
            DoubleBuffered = false;
            GraphicsMode = mode;
            GraphicsContextFlags = flags;
            this.major = major;
            this.minor = minor;
        }

        /// <summary>
        /// Fades the form hosting the control.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set
            {
                // If the control has no form yet, the value is stored but nothing fades.
                opacity = value;
                Form form = FindForm();
                if (form != null)
                    form.Opacity = value;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            Toolkit.Init();
            if (OpenTK.Configuration.RunningOnX11)
                provider = new X11GraphicsContext(GraphicsMode, this);
            else if (OpenTK.Configuration.RunningOnMacOS)
                provider = new MacOsWindowContext(GraphicsMode, this);
            else
                provider = new DummyContextProvider();
            // GameBase asks for version 2.0 with default flags.
            Context = provider.CreateContext(major, minor, GraphicsContextFlags);
            // The context can differ from the requested mode, so the property is updated to the
            // mode it really has.
            GraphicsMode = Context.GraphicsMode;
            // The context must be current before LoadAll loads its entry points.
            MakeCurrent();
            ((IGraphicsContextInternal)Context).LoadAll();
            // The base call comes last, so HandleCreated subscribers see a context that is ready.
            base.OnHandleCreated(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (Context != null)
            {
                Context.Dispose();
                Context = null;
            }
            base.OnHandleDestroyed(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // A resize can arrive before the handle exists; the update is skipped while Context is
            // null.
            if (Context != null)
                Context.Update(provider.Info);
            base.OnResize(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        // Arrows and Tab go to the game instead of moving the focus.
        protected override bool IsInputKey(Keys keyData) => true;

        public void MakeCurrent()
        {
            Context.MakeCurrent(provider.Info);
        }

        public virtual void SwapBuffers()
        {
            Context.SwapBuffers();
        }
    }
}
