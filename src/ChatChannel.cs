/*
 * Adds chat state to bChannel: its messages, a topic, an unread count and flags for host, private,
 * locked, spectated and joined. It is built either from a name and privacy flag or by the base
 * reading a SerializationReader.
 */
using System.Collections.Generic;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Helpers;

internal sealed class ChatChannel : bChannel
{
    internal List<ChatMessage> members = new List<ChatMessage>();
    internal string topic = string.Empty;
    internal bool isHost;
    public bool isPrivate;
    public bool isLocked;
    private int unreadCount;
    internal bool isSpectated;
    private bool isJoined;

    internal ChatChannel(string name, bool isPrivate)
    {
        Name = name;
        this.isPrivate = isPrivate;
    }

    public ChatChannel(SerializationReader sr) : base(sr)
    {
    }
}
