using System;

namespace fenvivik.Input.Handlers
{
    /// <summary>
    /// A keyboard device seen by the raw input hook.
    /// </summary>
    internal sealed class RawKeyboard
    {
        internal readonly IntPtr Device;

        internal RawKeyboard(IntPtr device)
        {
            Device = device;
        }
    }
}
