using System;
using System.Collections.Generic;
using System.IO;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Helpers;

/// <summary>
/// Shared level list state; lookups by checksum and by id must stay consistent with loadedBeatmaps.
/// </summary>
internal static class BeatmapManager
{
    internal static string currentFolder;
    internal static List<Beatmap> loadedBeatmaps;
    private static Dictionary<string, Beatmap> beatmapsByChecksum;
    private static Dictionary<int, Beatmap> beatmapsById;
    internal static int currentIndex;
    internal static BeatmapDirectory currentSet;
    private static BeatmapListChangedHandler listChanged;
    public static int refreshCount;
    private static bool isLoading;
    internal static Beatmap currentBeatmap;
    internal static FileSystemWatcher beatmapWatcher;
    internal static int loadedCount;
    internal static int failedCount;
    private static Beatmap pendingBeatmap;
    private static Action<string> statusCallback;
    internal static List<Beatmap> sortedBeatmaps;
    internal static List<Beatmap> filteredBeatmaps;
    private static bool isProcessing;
    internal static bool isSorted;
    private static EventHandler beatmapsChanged;
    private static VoidDelegate loadComplete;
    private static bool hasChanges;
    /// <summary>
    /// Paths to scan and paths to skip are separate lists; a path should not be in both.
    /// </summary>
    internal static List<string> beatmapPaths = new List<string>();
    internal static List<string> ignoredPaths = new List<string>();
    private static List<Beatmap> pendingBeatmaps = new List<Beatmap>();

    internal delegate void BeatmapListChangedHandler(object sender, List<Beatmap> beatmaps);
}
