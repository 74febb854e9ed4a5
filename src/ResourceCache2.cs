using System.Collections.Generic;

internal sealed class ResourceCache2
{
    /// <summary>
    /// The static state is shared by every instance.
    /// </summary>
    private static int loadedCount;

    private static SortedDictionary<string, List<string>> entries;

    private static bool initialised;

    public ResourceCache2()
    {
    }

    /// <summary>
    /// The named collections, each a list of beatmap checksums.
    /// </summary>
    internal static SortedDictionary<string, List<string>> GetEntries() => entries ?? (entries = new SortedDictionary<string, List<string>>());

    /// <summary>
    /// The names of the collections holding a beatmap checksum; null when none does.
    /// </summary>
    internal static List<string> GetInfoMarkerIds(string checksum)
    {
        List<string> ids = null;
        foreach (KeyValuePair<string, List<string>> entry in GetEntries())
        {
            if (entry.Value.Contains(checksum))
                (ids ?? (ids = new List<string>())).Add(entry.Key);
        }
        return ids;
    }

    /// <summary>
    /// Takes a checksum (of a beatmap's old version) out of a collection.
    /// </summary>
    internal static void MergeInfoMarkers(string id, string checksum)
    {
        List<string> list;
        if (GetEntries().TryGetValue(id, out list))
            list.Remove(checksum);
    }

    /// <summary>
    /// Puts a checksum into a collection, making the collection when it is new.
    /// </summary>
    internal static void PinInfoMarkers(string id, string checksum)
    {
        List<string> list;
        if (!GetEntries().TryGetValue(id, out list))
            entries[id] = list = new List<string>();
        if (!list.Contains(checksum))
            list.Add(checksum);
    }
}
