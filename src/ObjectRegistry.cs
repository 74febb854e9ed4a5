/*
 * Static store for user presence data: packets by user id and as a list, lists of requested and
 * pending ids, counters, timestamps, and busy and dirty flags; the class declares only these
 * fields.
 */
using System.Collections.Generic;

internal static class ObjectRegistry
{
    private static int requestCount;
    private static bool isUpdating;
    private static bool isDirty;
    private static int lastRequestTime;
    private static int lastUpdateTime;
    private static int pendingCount;
    private static int sentCount;
    private static int receivedCount;
    private static Dictionary<int, UserPresencePacket> presenceById = new Dictionary<int, UserPresencePacket>();
    private static List<UserPresencePacket> presenceList = new List<UserPresencePacket>();
    private static List<int> requestedIds = new List<int>();
    private static List<int> pendingIds = new List<int>();
}
