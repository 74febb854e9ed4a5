using System;

/// <summary>
/// Which groups of mods a mod selection overlay offers.
/// </summary>
[Flags]
internal enum ActiveModFlags
{
    None = 0,
    /// <summary>Mods that change the playback rate (HalfTime, DoubleTime).</summary>
    RateChanging = 2,
    /// <summary>Mods for solo play only (Perfect, Target, Autoplay).</summary>
    SoloOnly = 4,
    /// <summary>The other mods, allowed as free mods in a match.</summary>
    Basic = 8,
    All = RateChanging | SoloOnly | Basic
}
