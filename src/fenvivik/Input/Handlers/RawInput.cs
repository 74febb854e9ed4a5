using System;
using Microsoft.Xna.Framework.Input;

namespace fenvivik.Input.Handlers
{
    /// <summary>
    /// One report of a device as the window's native input hook delivers it; a keyboard report
    /// carries the key and whether it went down.
    /// </summary>
    internal class RawInput
    {
        internal IntPtr Device;
        internal long Timestamp;
        internal Keys Key;
        internal bool Pressed;
    }
}
