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
}
