using System.IO;
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Requests
{
    /// <summary>
    /// A packet waiting to be sent: its kind and what it carries (nothing, a value or an object).
    /// On the wire it is the kind (ushort), the payload's length (int), then the payload.
    /// </summary>
    public class Request
    {
        public readonly RequestType Type;
        public readonly byte[] Payload;

        public Request(RequestType type, byte[] payload = null)
        {
            Type = type;
            Payload = payload ?? new byte[0];
        }

        public Request(RequestType type, bSerializable item) : this(type, Serialize(w => item.WriteToStream(w)))
        {
        }

        public Request(RequestType type, int value) : this(type, Serialize(w => w.Write(value)))
        {
        }

        public Request(RequestType type, string value) : this(type, Serialize(w => w.Write(value)))
        {
        }

        public static byte[] Serialize(System.Action<SerializationWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            SerializationWriter writer = new SerializationWriter(stream);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        public void WriteTo(SerializationWriter writer)
        {
            writer.Write((ushort)Type);
            writer.Write(Payload.Length);
            writer.Write(Payload);
        }
    }
}
