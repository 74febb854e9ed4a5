/*
 * Flags for where a skin element may come from; ExceptBeatmap is 3 and All is 7.
 */
using System;

namespace fenvivik.Graphics.Skinning
{
    [Flags]
    public enum SkinSource
    {
        None = 0,
        Fenvivik = 1,
        Skin = 1 << 1,
        Beatmap = 1 << 2,
        Temporal = 1 << 3,
        ExceptBeatmap = Fenvivik | Skin,
        All = ExceptBeatmap | Beatmap
    }
}
