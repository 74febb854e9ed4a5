using Microsoft.Xna.Framework;

namespace fenvivik.Input.Handlers
{
    /// <summary>
    /// A touch report in window coordinates: Down starts a contact, Up ends it, neither moves it.
    /// </summary>
    internal sealed class RawTouchInput : RawInput
    {
        internal int TouchId;
        internal Vector2 Position;
        internal bool Down;
        internal bool Up;
    }
}
