using System;
using System.Threading;
using Microsoft.Xna.Framework;

internal abstract partial class SingleInstanceBase : IStateProvider
{
    /// <summary>
    /// Static state shared by every instance of the process.
    /// </summary>
    protected static Rectangle WindowBounds;
    static FallbackPaths.Win32.WindowPlacement windowPlacement;
    static RawPointerInputHandler pointerHandler;
    static RawTouchInputHandler touchHandler;
    static InputHook keyboardHook;
    static InputHook mouseHook;
    static InputHook touchHook;

    protected SingleInstanceBase()
    {
    }

    static Mutex instanceMutex = new Mutex();
    protected static nint MainWindowHandle = IntPtr.Zero;
    static int instanceCount = 0;
}
