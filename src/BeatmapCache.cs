/*
 * Static cache state: current beatmap, pending lookup, last request time and an idle flag, which
 * starts true.
 */
using fenvivik.GameplayElements.Beatmaps;

internal static partial class BeatmapCache
{
    private static Beatmap currentBeatmap;
    private static PendingLookup pending;
    private static double lastRequestTime;
    private static bool isIdle = true;
}
