using System;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// Buttons held in a frame: 1 and 2 are the mouse buttons, 4 and 8 the keys standing in for them.
    /// </summary>
    [Flags]
    public enum pButtonState
    {
        None = 0,
        Left1 = 1,
        Right1 = 2,
        Left2 = 4,
        Right2 = 8,
        Smoke = 16
    }
}
