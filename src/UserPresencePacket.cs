/*
 * Serializable pair of a user presence and a last-seen time. Reading builds the presence from the
 * stream and then reads the time, and writing emits the two in the same order.
 */
using fenvivik_common.Bancho;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Helpers;
using System;

internal sealed class UserPresencePacket : bSerializable
{
    internal bUserPresence presence;
    internal DateTime lastSeen;

    public UserPresencePacket()
    {
    }

    public void ReadFromStream(SerializationReader reader)
    {
        presence = new bUserPresence(reader);
        lastSeen = reader.ReadDateTime();
    }

    public void WriteToStream(SerializationWriter writer)
    {
        // The presence must already be set, and the write order has to match ReadFromStream.
        presence.WriteToStream(writer);
        writer.Write(lastSeen);
    }
}
