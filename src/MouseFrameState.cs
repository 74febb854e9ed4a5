/*
 * A single mouse sample holding a time, a position and two button states, built either from two
 * XNA button states or by unpacking a button flag value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using fenvivik_common.Bancho.Objects;

internal struct MouseFrameState
{
    internal ButtonState PrimaryButton;
    internal Vector2 Position;
    internal ButtonState SecondaryButton;
    internal int Timestamp;

    internal MouseFrameState(int time, Vector2 position, ButtonState button, ButtonState leftButton)
    {
        this.Position = position;
        this.PrimaryButton = button;
        // The second button argument fills SecondaryButton.
        this.SecondaryButton = leftButton;
        this.Timestamp = time;
    }

    internal MouseFrameState(int time, Vector2 position, pButtonState state)
    {
        this.Position = position;
        // Bit value 1 of the flags sets the primary button and bit value 2 the secondary; for
        // example 3 presses both, and 2 presses only the secondary.
        this.PrimaryButton = ((int)state & 1) > 0 ? ButtonState.Pressed : ButtonState.Released;
        this.SecondaryButton = ((int)state & 2) > 0 ? ButtonState.Pressed : ButtonState.Released;
        this.Timestamp = time;
    }
}
