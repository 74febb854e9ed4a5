/*
 * Binds four functions of the macOS Carbon framework by their exported names: one finds a
 * display's graphics device, and the others read a control's bounds, its owning window and a
 * window's port. Handles travel as pointer-sized nint values.
 */
using System.Runtime.InteropServices;

internal sealed class CarbonInterop
{
    [DllImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "DMGetGDeviceByDisplayID")]
    internal static extern CarbonStatus DMGetGDeviceByDisplayID(nint displayId, out nint device, bool failToMain);

    [DllImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetControlBounds")]
    private static extern nint GetControlBounds(nint control, out CarbonRect bounds);

    [DllImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetControlOwner")]
    internal static extern nint GetControlOwner(nint control);

    [DllImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetWindowPort")]
    internal static extern nint GetWindowPort(nint window);

    public CarbonInterop()
    {
    }

    /// <summary>
    /// Only success has a name; any other status is an error code without a member.
    /// </summary>
    internal enum CarbonStatus
    {
        NoError = 0
    }

    /// <summary>
    /// QuickDraw's rectangle: four 16-bit edges, top first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CarbonRect
    {
        internal short Top;
        internal short Left;
        internal short Bottom;
        internal short Right;
    }
}
