/// <summary>
/// Turns every connected joystick into key events once per Process call. Buttons and axis
/// directions from all connected sticks are merged into one table of 78 slots, and each slot that
/// changed since the previous call becomes a pressed or released key. Those keys go first to the
/// static callbacks and then, one by one, to KeyboardHandler.OnKeyDown or OnKeyUp. PressedKeys and
/// ReleasedKeys are static and are rebuilt on every call, so their contents hold only until the
/// next Process. AddCallback and RemoveCallback affect only the pressed-key callback. Once any
/// stick has been found connected, the handler reports itself as running.
/// </summary>
internal sealed class JoystickInputHandler : IStateProvider
{
    private static JoystickInputHandler.KeyInputCallback onKeyPressed;

    private static JoystickInputHandler.KeyInputCallback onKeyReleased;

    /// <summary>
    /// Slots 0 to 31 hold buttons and slots from 40 hold axis directions, two per axis, combined
    /// with OR across all sticks.
    /// </summary>
    private bool[] buttonStates = new bool[78];

    private bool[] lastButtonStates = new bool[78];

    private bool[] connectedJoysticks = new bool[16];

    private OpenTK.Input.JoystickCapabilities[] capabilities = new OpenTK.Input.JoystickCapabilities[16];

    private OpenTK.Input.JoystickState[] joystickStates = new OpenTK.Input.JoystickState[16];

    private OpenTK.Input.JoystickState[] lastJoystickStates = new OpenTK.Input.JoystickState[16];

    private int activeJoystick = -1;

    private float axisScale = 1f;

    /// <summary>
    /// Axis values smaller in magnitude than 0.25 are ignored; beyond that they must reach 0.5 to
    /// set a slot.
    /// </summary>
    private float deadZone = 0.25f;

    private float axisThreshold = 0.5f;

    public JoystickInputHandler()
    {
    }

    internal static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> PressedKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>(78);

    internal static System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> ReleasedKeys = new System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys>(78);

    internal delegate void KeyInputCallback(object sender, System.Collections.Generic.List<Microsoft.Xna.Framework.Input.Keys> keys);

    internal static void AddCallback(JoystickInputHandler.KeyInputCallback callback) => onKeyPressed += callback;
    internal static void RemoveCallback(JoystickInputHandler.KeyInputCallback callback) => onKeyPressed -= callback;

    /// <summary>
    /// Polls every joystick slot; each button is a key from JoystickInputCode.Button0 on, and an axis
    /// past the threshold is its Min or Max key.
    /// </summary>
    internal override void Process()
    {
        PressedKeys.Clear();
        ReleasedKeys.Clear();
        // The previous call's table is copied before being cleared, so edges compare the previous
        // call with this one.
        System.Array.Copy(buttonStates, lastButtonStates, buttonStates.Length);
        System.Array.Clear(buttonStates, 0, buttonStates.Length);
        for (int j = 0; j < connectedJoysticks.Length; j++)
        {
            lastJoystickStates[j] = joystickStates[j];
            joystickStates[j] = OpenTK.Input.Joystick.GetState(j);
            connectedJoysticks[j] = joystickStates[j].IsConnected;
            if (!connectedJoysticks[j])
                continue;
            // The first connected slot becomes the active one, and the shown code never resets it.
            if (activeJoystick < 0)
                activeJoystick = j;
            capabilities[j] = OpenTK.Input.Joystick.GetCapabilities(j);
            // At most 32 buttons are read from each stick.
            for (int b = 0; b < System.Math.Min(32, capabilities[j].ButtonCount); b++)
                buttonStates[b] |= joystickStates[j].IsButtonDown((OpenTK.Input.JoystickButton)b);
            // At most 11 axes are read; the negative direction of axis a is slot 40+2a and the
            // positive one 41+2a. Example: axis 2 at -0.7 sets slot 44, while at 0.3 it passes the
            // dead zone but sets neither slot.
            for (int a = 0; a < System.Math.Min(11, capabilities[j].AxisCount); a++)
            {
                float v = joystickStates[j].GetAxis((OpenTK.Input.JoystickAxis)a) * axisScale;
                if (System.Math.Abs(v) < deadZone)
                    continue;
                buttonStates[40 + a * 2] |= v <= -axisThreshold;
                buttonStates[41 + a * 2] |= v >= axisThreshold;
            }
        }
        for (int i = 0; i < buttonStates.Length; i++)
        {
            Microsoft.Xna.Framework.Input.Keys key = (Microsoft.Xna.Framework.Input.Keys)((int)JoystickInputCode.Button0 + i);
            // A slot set now but clear last time is a press, one clear now but set last time is a
            // release, and unchanged slots produce nothing.
            if (buttonStates[i] && !lastButtonStates[i])
                PressedKeys.Add(key);
            else if (!buttonStates[i] && lastButtonStates[i])
                ReleasedKeys.Add(key);
        }
        if (PressedKeys.Count > 0)
        {
            // The callbacks get the whole list before KeyboardHandler receives each key.
            onKeyPressed?.Invoke(this, PressedKeys);
            foreach (Microsoft.Xna.Framework.Input.Keys k in PressedKeys)
                KeyboardHandler.OnKeyDown(k);
        }
        if (ReleasedKeys.Count > 0)
        {
            onKeyReleased?.Invoke(this, ReleasedKeys);
            foreach (Microsoft.Xna.Framework.Input.Keys k in ReleasedKeys)
                KeyboardHandler.OnKeyUp(k);
        }
    }

    internal override bool IsRunning() => activeJoystick >= 0;
    internal override void SetActive(bool active) { }
    internal override bool IsComplete() => false;
    /// <summary>
    /// Progress is the number of presses found by the last call.
    /// </summary>
    internal override int GetProgress() => PressedKeys.Count;
}
