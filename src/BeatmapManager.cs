/*
 * Keeps the in-memory beatmap library: a list plus two lookup tables, one by checksum and one by
 * set id. Initialize fills them from a database file, ScanBeatmapFiles reconciles them with the
 * .osu files under the Songs folder, and a file watcher queues folders that change while the game
 * runs. Initialize must run first, because it creates the collections that most other methods test
 * for null. Add and Remove keep the list and both tables in step under a lock on the list.
 * SaveBeatmapDatabase writes the same header-count-entries layout that ReadBeatmapDatabase reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Helpers;

internal static class BeatmapManager
{
    /// <summary>
    /// The Songs folder beside the executable, set by Initialize; files lying directly in it are
    /// ignored by the watcher handler.
    /// </summary>
    internal static string currentFolder;
    /// <summary>
    /// Null until Initialize. It also serves as the lock object for Add, Remove and
    /// SaveBeatmapDatabase.
    /// </summary>
    internal static List<Beatmap> loadedBeatmaps;
    /// <summary>
    /// Keyed by fileHash; beatmaps with a null hash are not indexed, and when two share a hash the
    /// one assigned last wins.
    /// </summary>
    private static Dictionary<string, Beatmap> beatmapsByChecksum;
    /// <summary>
    /// Keyed by beatmapSetId, and only for ids above zero; beatmaps of one set share an id, so this
    /// holds only the last one assigned.
    /// </summary>
    private static Dictionary<int, Beatmap> beatmapsById;
    /// <summary>
    /// First integer of the database header, read back by ReadBeatmapDatabase.
    /// </summary>
    internal static int currentIndex;
    internal static BeatmapDirectory currentSet;
    private static BeatmapListChangedHandler listChanged;
    public static int refreshCount;
    private static bool isLoading;
    internal static Beatmap currentBeatmap;
    internal static FileSystemWatcher beatmapWatcher;
    /// <summary>
    /// Both counters only grow as ProcessFolder parses files, and ScanBeatmapFiles logs them.
    /// </summary>
    internal static int loadedCount;
    internal static int failedCount;
    private static Beatmap pendingBeatmap;
    /// <summary>
    /// Set by ScanBeatmapFiles and kept afterwards, so later ProcessFolder calls from the watcher
    /// also report each file name.
    /// </summary>
    private static Action<string> statusCallback;
    internal static List<Beatmap> sortedBeatmaps;
    internal static List<Beatmap> filteredBeatmaps;
    private static bool isProcessing;
    internal static bool isSorted;
    private static EventHandler beatmapsChanged;
    private static VoidDelegate loadComplete;
    private static bool hasChanges;
    /// <summary>
    /// Folders queued for reading: OnSongsChanged adds them and ProcessQueue reads and clears them.
    /// ignoredPaths holds exact folder strings that the scan skips until the next ProcessQueue.
    /// </summary>
    internal static List<string> beatmapPaths = new List<string>();
    internal static List<string> ignoredPaths = new List<string>();
    /// <summary>
    /// In this class it is used only as the lock that guards the watcher thread's updates to
    /// beatmapPaths.
    /// </summary>
    private static List<Beatmap> pendingBeatmaps = new List<Beatmap>();

    internal delegate void BeatmapListChangedHandler(object sender, List<Beatmap> beatmaps);

    /// <summary>
    /// The trailing separator is trimmed so that GetDirectoryName yields the parent of Songs:
    /// "C:\game\Songs\" becomes "C:\game\Songs", whose parent gives "C:\game\Failed".
    /// </summary>
    internal static string MalformedBeatmapsDirectory => Path.Combine(Path.GetDirectoryName(currentFolder.TrimEnd(Path.DirectorySeparatorChar)), "Failed");

    static string DatabasePath => Path.Combine(fenvivik.FenvivikMain.GetExecutableDirectory(), "fenvivik.db");

    internal static Beatmap GetCurrent() => currentBeatmap;

    /// <summary>
    /// The beatmap's background image shows behind the screens, the skin's where its folder has no such
    /// file; the database keeps no background name, so a beatmap known only from there is read first.
    /// </summary>
    internal static void SetCurrent(Beatmap beatmap)
    {
        currentBeatmap = beatmap;
        if (beatmap != null && !beatmap.isParsed)
            beatmap.LoadFromFile();
        fenvivik.Graphics.pTexture background = TextureLoader.Load(beatmap?.backgroundFile, fenvivik.Graphics.Skinning.SkinSource.Beatmap);
        // A texture that came from another source is dropped, so the Skin mode is picked and no
        // texture is passed.
        if (background?.Source != fenvivik.Graphics.Skinning.SkinSource.Beatmap)
            background = null;
        fenvivik.GameBase.Background?.ChangeBackground(background != null ? BackgroundLayer.BackgroundMode.Beatmap : BackgroundLayer.BackgroundMode.Skin, background);
    }

    /// <summary>
    /// beatmapsChanged fires without detail after a scan or a watcher-driven read; listChanged
    /// carries the beatmaps passed to RefreshChangedBeatmaps.
    /// </summary>
    internal static void Subscribe(EventHandler handler) => beatmapsChanged += handler;

    internal static void Unsubscribe(EventHandler handler) => beatmapsChanged -= handler;

    internal static void Subscribe(BeatmapListChangedHandler handler) => listChanged += handler;

    internal static void Unsubscribe(BeatmapListChangedHandler handler) => listChanged -= handler;

    /// <summary>Called when loading completes.</summary>
    internal static void SetLoadCompleteHandler(VoidDelegate callback) => loadComplete = callback;

    /// <summary>Re-reads the given beatmaps' metadata after they were changed on disk.</summary>
    internal static void RefreshChangedBeatmaps(List<Beatmap> beatmaps)
    {
        // Each beatmap is indexed again under its current hash and set id. An entry under an
        // earlier hash stays unless UpdateBeatmapCache removed it before the hash changed.
        foreach (Beatmap b in beatmaps)
            AssignBeatmapCache(b);
        hasChanges = true;
        listChanged?.Invoke(null, beatmaps);
    }

    /// <summary>Sets the Songs folder and reads the database written on the last exit.</summary>
    internal static void Initialize(bool reload)
    {
        // A second call is a no-op unless reload is set; a reload discards all three collections
        // and reads the database again.
        if (loadedBeatmaps != null && !reload)
            return;
        currentFolder = Path.Combine(fenvivik.FenvivikMain.GetExecutableDirectory(), "Songs");
        // Does nothing when the folder exists; it guarantees the folder is there for the watcher
        // and for Directory.GetDirectories in the scan.
        Directory.CreateDirectory(currentFolder);
        loadedBeatmaps = new List<Beatmap>();
        beatmapsByChecksum = new Dictionary<string, Beatmap>();
        beatmapsById = new Dictionary<int, Beatmap>();
        ReadBeatmapDatabase();
        // The watcher is created once and survives reloads. It handles only Created and Changed;
        // files that have gone are dropped at the next ScanBeatmapFiles through its File.Exists
        // check.
        if (beatmapWatcher == null)
        {
            beatmapWatcher = new FileSystemWatcher(currentFolder) { IncludeSubdirectories = true };
            beatmapWatcher.Created += OnSongsChanged;
            beatmapWatcher.Changed += OnSongsChanged;
            beatmapWatcher.EnableRaisingEvents = true;
        }
    }

    /// <summary>
    /// A beatmap file or a folder added or changed under the Songs folder while the game runs: its
    /// folder is queued and read on the game's thread, and the lists showing the beatmaps refresh. A new
    /// folder is read whole, since its files may be written before the watcher watches it. A file lying in
    /// the Songs folder itself, as a download lands, is the importer's, which moves it into a folder and
    /// reads it; while the importer runs, its scan reads the queued folders.
    /// </summary>
    static void OnSongsChanged(object sender, FileSystemEventArgs e)
    {
        // A directory maps to itself, an .osu file maps to its folder, and anything else maps to
        // null. For example "Songs\12 X\a.osu" gives "Songs\12 X", while "Songs\a.osu" gives the
        // Songs folder itself and is ignored.
        string dir = Directory.Exists(e.FullPath) ? e.FullPath : e.FullPath.EndsWith(".osu", StringComparison.OrdinalIgnoreCase) ? Path.GetDirectoryName(e.FullPath) : null;
        if (dir == null || dir == currentFolder)
            return;
        // FileSystemWatcher raises events on a thread-pool thread, hence the lock. The Contains
        // check collapses the several Changed events that a single write can raise.
        lock (pendingBeatmaps)
        {
            hasChanges = true;
            if (!beatmapPaths.Contains(dir))
                beatmapPaths.Add(dir);
        }
        // The folder stays in beatmapPaths even after being read here, so ProcessQueue reads it
        // again later; that second pass is cheap because files with unchanged write times are
        // skipped.
        fenvivik.GameBase.Scheduler.Add(delegate
        {
            if (fenvivik.GameModes.Select.BeatmapImportNew.IsTaskRunning())
                return;
            ProcessFolder(dir);
            beatmapsChanged?.Invoke(null, EventArgs.Empty);
        }, false);
    }

    /// <summary>
    /// The layout is three integers (current index, refresh count, entry count) followed by each
    /// beatmap's own serialized data. Any failure empties all three collections, so the next scan
    /// parses every file from disk.
    /// </summary>
    static void ReadBeatmapDatabase()
    {
        if (!File.Exists(DatabasePath))
            return;
        try
        {
            using (SerializationReader sr = new SerializationReader(File.OpenRead(DatabasePath)))
            {
                currentIndex = sr.ReadInt32();
                refreshCount = sr.ReadInt32();
                int count = sr.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    Beatmap b = new Beatmap();
                    b.ReadFromStream(sr);
                    Add(b);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log("Beatmap database could not be read: " + e.Message, LoggingTarget.Runtime, LogLevel.Error);
            loadedBeatmaps.Clear();
            beatmapsByChecksum.Clear();
            beatmapsById.Clear();
        }
        isSorted = false;
    }

    /// <summary>
    /// The file is written to a .tmp file first, so a failure while writing leaves the previous
    /// database intact. The old file is deleted before the move because File.Move throws when the
    /// destination exists.
    /// </summary>
    internal static void SaveBeatmapDatabase(bool needsPrompt, bool askConfirm)
    {
        if (loadedBeatmaps == null)
            return;
        // Holding the list lock keeps Add and Remove from changing the list while it is
        // enumerated.
        lock (loadedBeatmaps)
        {
            string tmp = DatabasePath + ".tmp";
            using (SerializationWriter sw = new SerializationWriter(File.Create(tmp)))
            {
                sw.Write(BuildInfo.buildStamp);
                sw.Write(refreshCount);
                sw.Write(loadedBeatmaps.Count);
                foreach (Beatmap b in loadedBeatmaps)
                    b.WriteToStream(sw);
            }
            if (File.Exists(DatabasePath))
                File.Delete(DatabasePath);
            File.Move(tmp, DatabasePath);
        }
        hasChanges = false;
    }

    static void Add(Beatmap b)
    {
        lock (loadedBeatmaps)
        {
            loadedBeatmaps.Add(b);
            AssignBeatmapCache(b);
        }
    }

    internal static void Remove(Beatmap b)
    {
        lock (loadedBeatmaps)
        {
            loadedBeatmaps.Remove(b);
            // A table entry is removed only while it still points at this beatmap. For example,
            // with two difficulties of set 42, the table holds the one assigned last, and removing
            // the other leaves that entry in place.
            if (b.fileHash != null && beatmapsByChecksum.TryGetValue(b.fileHash, out Beatmap c) && c == b)
                beatmapsByChecksum.Remove(b.fileHash);
            if (beatmapsById.TryGetValue(b.beatmapSetId, out c) && c == b)
                beatmapsById.Remove(b.beatmapSetId);
        }
    }

    /// <summary>Drops the beatmap's old checksum entry; true when it was indexed.</summary>
    internal static bool UpdateBeatmapCache(Beatmap b)
    {
        // False when there is no hash, when Initialize has not run, or when the hash maps to
        // another beatmap; only this beatmap's own entry is ever removed.
        if (b.fileHash == null || beatmapsByChecksum == null || !beatmapsByChecksum.TryGetValue(b.fileHash, out Beatmap c) || c != b)
            return false;
        beatmapsByChecksum.Remove(b.fileHash);
        return true;
    }

    /// <summary>
    /// Overwrites any earlier holder of the same hash or set id. Calls that come through Add hold
    /// the list lock.
    /// </summary>
    internal static void AssignBeatmapCache(Beatmap b)
    {
        if (b.fileHash != null)
            beatmapsByChecksum[b.fileHash] = b;
        if (b.beatmapSetId > 0)
            beatmapsById[b.beatmapSetId] = b;
    }

    internal static Beatmap GetBeatmapByChecksum(string checksum)
    {
        if (checksum == null || beatmapsByChecksum == null) return null;
        return beatmapsByChecksum.TryGetValue(checksum, out Beatmap b) ? b : null;
    }

    /// <summary>
    /// The id is a set id; ids of zero or below are never indexed, so they always return null.
    /// </summary>
    internal static Beatmap FromBeatmapId(int id)
    {
        if (beatmapsById == null) return null;
        return beatmapsById.TryGetValue(id, out Beatmap b) ? b : null;
    }

    /// <summary>
    /// A linear search that compares the bare file name only, case-sensitively; if two folders hold
    /// the same name, the first in list order wins.
    /// </summary>
    internal static Beatmap GetBeatmapByFileName(string fileName) => loadedBeatmaps?.Find(b => b.fileName == fileName);

    /// <summary>Checks every beatmap file under the Songs folder: new or changed files are parsed,
    /// entries whose file is gone are dropped.</summary>
    internal static void ScanBeatmapFiles(Action<string> status)
    {
        statusCallback = status;
        // A case-insensitive lookup by full path, so each file on disk is matched to its entry
        // without searching the list.
        Dictionary<string, Beatmap> known = new Dictionary<string, Beatmap>(StringComparer.OrdinalIgnoreCase);
        // A snapshot, because Remove changes the list inside the loop. Package entries are always
        // dropped here, and ProcessFolder, which only looks for *.osu, does not re-add them.
        foreach (Beatmap b in loadedBeatmaps.ToArray())
        {
            string path = Path.Combine(b.GetFolderPath(), b.fileName);
            if (b.isOsz2Package || !File.Exists(path))
                Remove(b);
            else
                known[path] = b;
        }
        // Only the top-level subfolders are listed; ProcessFolder searches each of them
        // recursively.
        foreach (string dir in Directory.GetDirectories(currentFolder))
        {
            if (ignoredPaths.Contains(dir)) continue;
            ProcessFolder(dir, known);
        }
        // Picks up folders that the watcher queued during the scan, then clears both path lists.
        ProcessQueue();
        Logger.Log("Beatmap library: " + loadedBeatmaps.Count + " beatmaps (" + loadedCount + " loaded, " + failedCount + " failed)", LoggingTarget.Runtime, LogLevel.Important);
        isSorted = false;
        beatmapsChanged?.Invoke(null, EventArgs.Empty);
        loadComplete?.Invoke();
    }

    /// <summary>
    /// Without the lookup table, each file's existing entry is found by a linear search over the
    /// list.
    /// </summary>
    internal static void ProcessFolder(string dir) => ProcessFolder(dir, null);

    static void ProcessFolder(string dir, Dictionary<string, Beatmap> known)
    {
        if (!Directory.Exists(dir)) return;
        foreach (string file in Directory.GetFiles(dir, "*.osu", SearchOption.AllDirectories))
        {
            Beatmap existing = null;
            if (known != null)
                known.TryGetValue(file, out existing);
            else
                existing = loadedBeatmaps.Find(b => string.Equals(Path.Combine(b.GetFolderPath(), b.fileName), file, StringComparison.OrdinalIgnoreCase));
            // Any difference from the stored UTC write time, earlier or later, causes the file to
            // be parsed again.
            if (existing != null && existing.lastWriteTime == File.GetLastWriteTimeUtc(file))
            {
                // A database of an older version keeps no star ratings.
                if (existing.DifficultyTomStars(existing.GetPlayMode()) < 0)
                    existing.ComputeDifficultiesForMode(existing.GetPlayMode());
                continue;
            }
            // The old entry goes first, so a file that no longer parses drops out of the library
            // and counts as failed.
            if (existing != null)
                Remove(existing);
            statusCallback?.Invoke(Path.GetFileName(file));
            Beatmap b = new Beatmap(file);
            if (b.hasStream)
            {
                // Difficulty is computed only for the beatmap's own play mode.
                b.ComputeDifficultiesForMode(b.GetPlayMode());
                Add(b);
                loadedCount++;
            }
            else
                failedCount++;
        }
    }

    /// <summary>Loads the folders queued by the importer.</summary>
    internal static void ProcessQueue()
    {
        // A no-op before Initialize. The snapshot is read first and both lists are cleared
        // afterwards, so any ignoring lasts only until this point.
        if (loadedBeatmaps == null) return;
        foreach (string dir in beatmapPaths.ToArray())
            ProcessFolder(dir);
        beatmapPaths.Clear();
        ignoredPaths.Clear();
    }
}
