internal sealed class NativeMetrics : IStateProvider
{
    internal bool isActive;
    internal bool isHidden;
    internal Microsoft.Xna.Framework.Input.ButtonState buttonState;

    /// <summary>
    /// Win32 GetSystemMetrics, which takes an SM_* index.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int GetSystemMetrics(int index);
}
