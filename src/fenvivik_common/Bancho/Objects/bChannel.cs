using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// A chat channel as the server lists it: name, topic and how many users are in it.
    /// </summary>
    public class bChannel : bSerializable
    {
        public string Name;
        public string Topic = string.Empty;
        public int UserCount;

        public bChannel()
        {
        }

        public bChannel(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            Name = sr.ReadString();
            Topic = sr.ReadString();
            UserCount = sr.ReadInt16();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(Name);
            sw.Write(Topic);
            sw.Write((short)UserCount);
        }
    }
}
