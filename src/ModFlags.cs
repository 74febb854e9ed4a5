using System;

/// <summary>
/// Timing point effects.
/// </summary>
[Flags]
internal enum ModFlags
{
    None = 0,
    Kiai = 1,
    OmitFirstBarLine = 8
}
