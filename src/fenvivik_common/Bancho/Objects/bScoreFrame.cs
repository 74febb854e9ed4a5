/*
 * Holds a player's running counts, score, combo, pass state and health, and turns them into bytes
 * and back. ReadFromStream and WriteToStream walk the fields in the same fixed order. The reading
 * constructor lets a frame be built straight from a stream.
 */
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// A player's running score in a match, sent by the player and passed on to the others.
    /// </summary>
    public class bScoreFrame : bSerializable
    {
        public int time;
        public byte id;
        public ushort Count300;
        public ushort Count100;
        public ushort Count50;
        public ushort CountGeki;
        public ushort CountKatu;
        public ushort CountMiss;
        public int TotalScore;
        public ushort MaxCombo;
        public ushort CurrentCombo;
        public bool pass;
        public byte currentHp;

        public bScoreFrame()
        {
        }

        /// <summary>
        /// Fills every field from the reader's current position. The stream must hold a whole
        /// frame, or the reader throws part way through.
        /// </summary>
        public bScoreFrame(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            // The order and sizes here must match WriteToStream exactly. A frame is 27 bytes: 4 +
            // 1 + 6×2 + 4 + 2×2 + 1 + 1.
            time = sr.ReadInt32();
            id = sr.ReadByte();
            Count300 = sr.ReadUInt16();
            Count100 = sr.ReadUInt16();
            Count50 = sr.ReadUInt16();
            CountGeki = sr.ReadUInt16();
            CountKatu = sr.ReadUInt16();
            CountMiss = sr.ReadUInt16();
            TotalScore = sr.ReadInt32();
            MaxCombo = sr.ReadUInt16();
            CurrentCombo = sr.ReadUInt16();
            // BinaryReader reads one byte for a bool, and any non-zero byte counts as true.
            pass = sr.ReadBoolean();
            currentHp = sr.ReadByte();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(time);
            sw.Write(id);
            sw.Write(Count300);
            sw.Write(Count100);
            sw.Write(Count50);
            sw.Write(CountGeki);
            sw.Write(CountKatu);
            sw.Write(CountMiss);
            sw.Write(TotalScore);
            sw.Write(MaxCombo);
            sw.Write(CurrentCombo);
            sw.Write(pass);
            sw.Write(currentHp);
        }
    }
}
