using System;

namespace fenvivik_common.Bancho.Objects
{
    [Flags]
    public enum MultiSpecialModes
    {
        None = 0,
        FreeMod = 1
    }
}
