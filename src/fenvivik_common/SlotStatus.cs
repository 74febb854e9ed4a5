using System;

namespace fenvivik_common
{
    /// <summary>
    /// State of a match slot; HasPlayer covers every state in which a player sits in the slot.
    /// </summary>
    [Flags]
    public enum SlotStatus
    {
        Open = 1,
        Locked = 2,
        NotReady = 4,
        Ready = 8,
        NoMap = 16,
        Playing = 32,
        HasPlayer = NotReady | Ready | NoMap | Playing
    }
}
