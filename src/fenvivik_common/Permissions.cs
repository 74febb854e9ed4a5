using System;

namespace fenvivik_common
{
    /// <summary>
    /// Rights the server grants a user; 32 lets the drawings screen run.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        None = 0,
        Normal = 1,
        Tournament = 32
    }
}
