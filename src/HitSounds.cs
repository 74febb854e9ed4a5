/*
 * Flags combined in one value, where each member owns one bit from 1 through 64.
 */
using System;
using fenvivik_common.Libraries.OggVorbis;
using Microsoft.Xna.Framework.Graphics;

[Flags]
internal enum HitSounds
{
    NewCombo = 1,
    Whistle = 2,
    Finish = 4,
    GridSnap = 8,
    DistSnap = 16,
    NoteLock = 32,
    Clap = 64,
}
