using System.Collections.Generic;
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// Hands out the frames of a replay in order.
    /// </summary>
    public class ReplayReader
    {
        public readonly List<bReplayFrame> Frames;
        public int Position;

        public ReplayReader(SerializationReader sr)
        {
            Frames = sr.ReadBList<bReplayFrame>() ?? new List<bReplayFrame>();
        }

        public bReplayFrame Next() => Position < Frames.Count ? Frames[Position++] : null;
    }
}
