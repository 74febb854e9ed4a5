using System.Runtime.InteropServices;

internal sealed class CarbonInterop
{
    /// <summary>
    /// Absolute path to the Carbon framework binary, so these calls only resolve on macOS.
    /// </summary>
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
}
