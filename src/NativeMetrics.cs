/// <summary>
/// Reports whether the session is limited: Process sets isHidden from IsLimited and resets
/// buttonState to released. IsLimited asks GetSystemMetrics for the remote-session flag on Windows
/// NT, elsewhere treats a non-interactive process or no primary screen as limited, and counts any
/// exception as limited. SetActive sets isActive, which IsRunning returns; IsComplete is its
/// negation, and GetProgress gives 100 or 0.
/// </summary>
internal sealed class NativeMetrics : IStateProvider
{
    internal bool isActive;
    internal bool isHidden;
    internal Microsoft.Xna.Framework.Input.ButtonState buttonState;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int GetSystemMetrics(int index);

    private const int SM_REMOTESESSION = 0x1000;

    /// <summary>
    /// True on a remote session or where no interactive screen is present.
    /// </summary>
    internal static bool IsLimited()
    {
        try
        {
            if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
                return GetSystemMetrics(SM_REMOTESESSION) != 0;
            return !System.Environment.UserInteractive || System.Windows.Forms.Screen.PrimaryScreen == null;
        }
        catch
        {
            return true;
        }
    }

    internal override bool IsRunning() => isActive;

    internal override void Process()
    {
        isHidden = IsLimited();
        buttonState = Microsoft.Xna.Framework.Input.ButtonState.Released;
    }

    internal override void SetActive(bool active) => isActive = active;

    internal override bool IsComplete() => !isActive;

    internal override int GetProgress() => isActive ? 100 : 0;
}
