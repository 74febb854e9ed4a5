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

    /// <summary>
    /// The first provider makes the window hooks; their reports then reach every attached provider.
    /// Mouse hook reports are pointer reports, pointer 0 being the mouse.
    /// </summary>
    internal static void AttachHooks(RawInputHandler keyboard, RawPointerInputHandler pointer, RawTouchInputHandler touch)
    {
        instanceMutex.WaitOne();
        try
        {
            if (instanceCount++ == 0)
            {
                keyboardHook = new InputHook();
                mouseHook = new InputHook();
                touchHook = new InputHook();
                mouseHook.Received += e => pointerHandler?.Invoke((fenvivik.Input.Handlers.RawPointerInput)e);
                touchHook.Received += e => touchHandler?.Invoke((fenvivik.Input.Handlers.RawTouchInput)e);
            }
            keyboardHook.Received += keyboard;
            pointerHandler += pointer;
            touchHandler += touch;
        }
        finally
        {
            instanceMutex.ReleaseMutex();
        }
    }

    internal static void DetachHooks(RawInputHandler keyboard, RawPointerInputHandler pointer, RawTouchInputHandler touch)
    {
        instanceMutex.WaitOne();
        keyboardHook.Received -= keyboard;
        pointerHandler -= pointer;
        touchHandler -= touch;
        instanceCount--;
        instanceMutex.ReleaseMutex();
    }

    /// <summary>
    /// Whether the native hooks run; never under Mono, where the window's events drive input.
    /// </summary>
    internal static bool HooksInstalled => keyboardHook != null && keyboardHook.Installed;
}
