/*
 * Provides graphics contexts that do nothing. Buffer swaps, updates and loading are empty, every
 * function lookup returns zero, and a context only keeps its window, swap interval and disposed
 * flag. Each context gets a distinct handle from a shared counter, and the window info comes from
 * OpenTK's dummy-window helper.
 */
using System;
using System.Threading;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Platform;

internal sealed class DummyContextProvider : GraphicsContextBase
{
    public DummyContextProvider()
    {
    }

    public IGraphicsContext CreateContext(int major, int minor, GraphicsContextFlags flags)
    {
        return new DummyGraphicsContext();
    }

    public IWindowInfo Info
    {
        get { return Utilities.CreateDummyWindowInfo(); }
    }

    private sealed class DummyGraphicsContext : IGraphicsContext, IDisposable, IGraphicsContextInternal
    {
        static int contextCount;
        IWindowInfo window;
        bool disposed;
        int swapInterval;
        /// <summary>
        /// Interlocked keeps handles distinct even when contexts are made on several threads; the
        /// first context gets 1, the next 2, and so on.
        /// </summary>
        readonly ContextHandle handle = new ContextHandle(new IntPtr(Interlocked.Increment(ref contextCount)));

        public DummyGraphicsContext()
        {
        }

        public void SwapBuffers()
        {
        }

        public void MakeCurrent(IWindowInfo window)
        {
            this.window = window;
        }

        public bool IsCurrent
        {
            // Current only means a window was last passed to MakeCurrent; passing null makes the
            // context not current.
            get { return window != null; }
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public bool VSync
        {
            get { return SwapInterval != 0; }
            // VSync maps to interval 1 or 0; any nonzero interval reads as on.
            set { SwapInterval = value ? 1 : 0; }
        }

        public int SwapInterval
        {
            get { return swapInterval; }
            set { swapInterval = value; }
        }

        public void Update(IWindowInfo window)
        {
        }

        public GraphicsMode GraphicsMode
        {
            get { return GraphicsMode.Default; }
        }

        public bool ErrorChecking
        {
            get { return false; }
            // The setter ignores its value; error checking is always off.
            set { }
        }

        public void LoadAll()
        {
        }

        public void Dispose()
        {
            disposed = true;
        }

        public ContextHandle Context
        {
            get { return handle; }
        }

        public nint GetAddress(nint function)
        {
            // No function can be loaded through this context, whatever the name or pointer.
            return IntPtr.Zero;
        }

        public nint GetAddress(string function)
        {
            return IntPtr.Zero;
        }

        public IGraphicsContext Implementation
        {
            get { return this; }
        }
    }
}
