/*
 * Holds one user's identity, standing, mode and activity, and turns them into bytes and back.
 * Reading and writing follow the same field order. The three strings use SerializationReader's
 * presence byte, so any of them can arrive as null.
 */
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// Who a user is and what they are doing, as the server sends it for each online user.
    /// </summary>
    public class bUserPresence : bSerializable
    {
        public int userId;
        public string username;
        public string location;
        public Permissions permissions;
        public PlayModes playMode;
        public int rank;
        public long score;
        public float accuracy;
        public int playCount;
        public bStatus status;
        public string statusText;

        public bUserPresence()
        {
        }

        /// <summary>
        /// Reads a whole presence from the stream's current position, so the stream must hold every
        /// field.
        /// </summary>
        public bUserPresence(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            userId = sr.ReadInt32();
            // A leading zero byte gives null here, so the name and location may be null after
            // reading.
            username = sr.ReadString();
            location = sr.ReadString();
            // The enums travel as single bytes, so only values from 0 to 255 survive the trip.
            permissions = (Permissions)sr.ReadByte();
            playMode = (PlayModes)sr.ReadByte();
            rank = sr.ReadInt32();
            score = sr.ReadInt64();
            accuracy = sr.ReadSingle();
            playCount = sr.ReadInt32();
            status = (bStatus)sr.ReadByte();
            statusText = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(userId);
            sw.Write(username);
            sw.Write(location);
            // Each enum is narrowed to a byte to match the single-byte reads in ReadFromStream.
            sw.Write((byte)permissions);
            sw.Write((byte)playMode);
            sw.Write(rank);
            sw.Write(score);
            sw.Write(accuracy);
            sw.Write(playCount);
            sw.Write((byte)status);
            sw.Write(statusText);
        }
    }
}
