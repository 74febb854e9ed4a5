/// <summary>
/// Gathers joystick button and axis state and reports it as keyboard keys through the shared press
/// and release lists.
/// </summary>
internal sealed class JoystickInputHandler : IStateProvider
{
    private static JoystickInputHandler.KeyInputCallback onKeyPressed;

    private static JoystickInputHandler.KeyInputCallback onKeyReleased;

    /// <summary>
    /// Both button arrays hold 78 entries, matching the capacity of the pressed and released key
    /// lists below.
    /// </summary>
    private bool[] buttonStates = new bool[78];

    private bool[] lastButtonStates = new bool[78];

    /// <summary>
    /// Indexed by joystick slot; the capability and state arrays use the same 16 slots.
    /// </summary>
    private bool[] connectedJoysticks = new bool[16];

    private OpenTK.Input.JoystickCapabilities[] capabilities = new OpenTK.Input.JoystickCapabilities[16];

    private OpenTK.Input.JoystickState[] joystickStates = new OpenTK.Input.JoystickState[16];

    private OpenTK.Input.JoystickState[] lastJoystickStates = new OpenTK.Input.JoystickState[16];

    /// <summary>
    /// -1 means no joystick is selected yet.
    /// </summary>
    private int activeJoystick = -1;

    private float axisScale = 1f;

    /// <summary>
    /// Deflections below the dead zone are treated as centred; 0.5 must be passed before an axis
    /// counts as pressed.
    /// </summary>
    private float deadZone = 0.25f;

    private float axisThreshold = 0.5f;

    public JoystickInputHandler()
    {
    }

    internal static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> PressedKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>(78);

    internal static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> ReleasedKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>(78);

    internal delegate void KeyInputCallback(object sender, System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> keys);

}
