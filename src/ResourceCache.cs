using System.Collections.Generic;

/// <summary>
/// Holds shared static state only; filesByKey starts out null.
/// </summary>
internal sealed class ResourceCache
{
    private static int diffCounter;
    internal static Dictionary<string, List<Score>> filesByKey;

    internal static bool isLoaded;
}
