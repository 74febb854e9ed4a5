using Microsoft.Xna.Framework;

namespace fenvivik.Input.Handlers
{
    /// <summary>
    /// A pen or tablet pointer report, in device units; InContact means the tip touches the surface.
    /// </summary>
    internal sealed class RawPointerInput : RawInput
    {
        internal int PointerId;
        internal Vector2 Position;
        internal bool InContact;
    }
}
