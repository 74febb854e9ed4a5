/*
 * Holds the metadata for one beatmap difficulty and handles its work outside gameplay.
 * LoadFromFile parses the text file section by section into object counts, durations, settings and
 * timing points. ReadFromStream and WriteToStream persist the same fields to a binary cache, and
 * they must keep one shared field order. Star ratings come from mode-specific calculators, run
 * inline or queued on a SmartThreadPool, and are cached per mode and per mod mask, with formula
 * estimates as a fallback. Files are read from a plain folder or from a map package held by
 * GetMapPackage, and the editor prefers a local extracted folder when one exists. Online scores
 * come from a debounced web request whose response fills onlineScores and then fires one-shot
 * handlers on the game scheduler.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Amib.Threading;
using fenvivik.GameModes.Edit.AiMod;
using fenvivik.GameModes.Edit.Forms;
using fenvivik.GameModes.Select;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Bancho;
using fenvivik_common.Helpers;
using fenvivik_common.Libraries.Osz2;

namespace fenvivik.GameplayElements.Beatmaps
{
    public partial class Beatmap : BeatmapBase, bSerializable, IComparable<Beatmap>
    {
        /// <summary>
        /// Format version assumed when the first line has no version header, because LoadFromFile
        /// resets formatVersion to this value before it reads anything.
        /// </summary>
        public const int BEATMAP_VERSION = 14;
        #region Fields

        /// <summary>
        /// Package handle returned by GetMapPackage. SetMapPackage sets it for a package passed in
        /// from outside, GetMapPackage sets it when it opens one itself, and ClosePackage clears
        /// it.
        /// </summary>
        MapPackage mapPackage;
        internal bool widescreenStoryboard;
        internal String audioFilename;
        internal String audioPath;
        internal int previewTime;
        /// <summary>
        /// LoadFromFile sets this to whether the file named by audioPath exists, and ReadFromStream
        /// forces it to true. GetFileStream and GetFileBytes return null while it is false and
        /// clear it when the package lacks that entry.
        /// </summary>
        bool storyboardEnabled = true;
        internal Color comboColour;
        internal String backgroundFile;
        internal String fileHash;
        internal int beatmapSetId;
        internal bool isUpdated, allowsSubmission, hasStream;
        /// <summary>
        /// -1 marks an unknown id; the metadata key that fills this field only takes effect while
        /// it is still -1, and CreateMapPackage turns any value of zero or below into -1.
        /// </summary>
        internal int beatmapId = -1;
        internal int onlineScoreCount;
        internal int playCount;
        internal int formatVersion;
        internal int collectionIndex;
        internal String folderName;
        internal CountdownSpeed countdownSpeed;
        internal int countdown;
        /// <summary>
        /// The three per-kind counters are ushort and are incremented unchecked, so a count above
        /// 65535 wraps to zero; hitObjectCount is an int and does not wrap.
        /// </summary>
        internal ushort hitCircleCount;
        internal ushort sliderCount;
        internal ushort spinnerCount;
        internal String creator = string.Empty;
        /// <summary>
        /// Reset to false at the start of LoadFromFile and set to true by every line read while the
        /// current section is Colours.
        /// </summary>
        internal bool isDirty;
        internal bool hasCustomLoad;
        internal DateTime rankedDate;
        internal DateTime lastWriteTime;
        internal HitObjectItem sampleSet;
        internal string displayName;
        internal string fullDisplayName;
        internal string shortDisplayName;
        /// <summary>
        /// Whole seconds from the first hit object to the last start time (drain) or last end time
        /// (total), minus break time; see the calculation at the end of LoadFromFile.
        /// </summary>
        internal int drainTimeSeconds, totalTimeSeconds;
        /// <summary>
        /// Per-formula star caches where zero means not computed, so a formula that yields zero is
        /// recomputed on every call. ClearDifficultyCache resets all three, and
        /// ResetFenvivikStarCache resets the first one after a reload.
        /// </summary>
        double fenvivikStarCache, taikoStarCache, maniaStarCache;
        /// <summary>
        /// One dictionary per play mode, indexed by (int)PlayModes, so every mode value must be
        /// below the number of enum names. Keys are int mod masks after MaskRelevantMods and values
        /// are star ratings; DifficultyTomStars reads a missing key as -1.
        /// </summary>
        Dictionary<int, double>[] difficultyCache = new Dictionary<int, double>[Enum.GetNames(typeof(PlayModes)).Length];
        /// <summary>
        /// Cleared when a background computation is queued or the caches are cleared, and set under
        /// lock on this beatmap when DifficultyJob.Run finishes.
        /// </summary>
        bool difficultyComputed;
        internal String fileName = string.Empty;
        /// <summary>
        /// Set only when LoadFromFile gets through parsing; an early return for a missing package
        /// or stream leaves it unchanged.
        /// </summary>
        internal bool isParsed;
        internal bool submissionPending, isOsz2Package;
        internal bool letterboxInBreaks;
        internal bool useSkinSprites, isDownloaded;
        internal int hitObjectCount;
        /// <summary>
        /// Message text taken from the third line of a score response, with '|' turned into
        /// newlines; it is persisted through the binary cache.
        /// </summary>
        internal String serverMessage = string.Empty;
        internal int onlineRank;
        internal Score personalBest;
        internal float onlineRating;
        internal RankingType rankingType;
        internal int rankChange;
        /// <summary>
        /// Cleared at the start of every score request and refilled by OnScoresResponse, sorted by
        /// descending total score.
        /// </summary>
        internal List<Score> onlineScores = new List<Score>();
        /// <summary>
        /// One stored rank per mode, all N until set; GetRankForMode and SetRankForMode choose
        /// among them by Player.GetCurrentMode().
        /// </summary>
        internal Ranks rankCatch = Ranks.N, rankFenvivik = Ranks.N, rankTaiko = Ranks.N, rankMania = Ranks.N;
        /// <summary>
        /// Written only through SetPlayMode, so it always holds a defined PlayModes value.
        /// </summary>
        private PlayModes playMode;
        /// <summary>
        /// LoadFromFile sets this to -1, and it stays -1 unless the PreviewTime key assigns it.
        /// </summary>
        internal int trackStartOffset;
        /// <summary>
        /// Passed to ParseTimingPoint as each timing line is read, so a SampleVolume key only
        /// affects timing lines after it in the file. LoadFromFile does not reset it, so a reload
        /// starts from the previous value.
        /// </summary>
        internal int defaultVolume = 100;
        internal String skinFolder = string.Empty;
        internal String displayTitle;
        internal String source = string.Empty;
        internal bool useComboColours = true;
        internal float sampleVolume;
        internal SubmissionStatus submissionStatus;
        internal float playbackRate = 1.0f;
        internal int lastObjectTime;
        internal bool isFavourite;
        internal string difficultyName = string.Empty;
        internal int editorTimeOffset;
        internal bool useStoryboardBreaks;
        internal int gameplayFlags;
        internal bool useHitCircleOutline;
        /// <summary>
        /// Replaced as a whole at the end of LoadFromFile or by ReadFromStream. The BPM and lookup
        /// methods below take list order as time order, and FindTimingPointAt relies on it through
        /// BinarySearch.
        /// </summary>
        internal List<TimingPoint> timingPoints = new List<TimingPoint>();
        internal List<Beatmap> SaveBeatmaps = new List<Beatmap>();
        /// <summary>
        /// Extracted copy of a package's files on disk; GetLocalFolder drops the value once the
        /// directory no longer exists.
        /// </summary>
        string localFolder;
        internal long onlineSizeBytes;
        internal bool isWaitingSubmission;
        internal bool isDisabled;
        /// <summary>
        /// Set once GetMapPackage has opened a package itself. After that, each GetMapPackage call
        /// runs Osz2Factory.TryOpen again instead of returning the stored handle.
        /// </summary>
        bool packageOpened;
        /// <summary>
        /// The single current score request: a delayed Send performs only if it is still this
        /// request, a new request aborts it, and OnScoresResponse clears it.
        /// </summary>
        pWebRequest scoresRequest;
        /// <summary>
        /// Record the beatmap and mode of the most recent score request; RequestOnlineScores sets
        /// both before it builds the query.
        /// </summary>
        static Beatmap lastScoresBeatmap;
        static PlayModes lastScoresMode;
        /// <summary>
        /// One-shot handlers: OnOnlineScoresReceived invokes and then clears them, and
        /// CancelOnlineRequests clears them without invoking.
        /// </summary>
        GotOnlineScoresHandler gotOnlineScores;
        internal SkinOverrideMode skinOverride;

        public bool EpilepsyWarning;
        public bool DisableSamples;
        public bool DisableSkin;
        public bool DisableComboColors;
        public bool DisableStoryboard;
        public bool DisableVideo;
        public bool VisualSettingsOverride;
        public int? DimLevel;
        public object BackgroundVisible = true;

        #endregion Fields


        /// <summary>
        /// Initialize beatmap with empty values and defaults.
        /// </summary>
        public Beatmap()
        {
            // Array elements start out null, so each mode slot gets its own empty dictionary
            // before any cache read or write indexes into it.
            for (int i = 0; i < difficultyCache.Length; i++)
                difficultyCache[i] = new Dictionary<int, double>();
        }

        /// <summary>
        /// Construct empty beatmap and attempt to load metadata from the specified path.
        /// </summary>
        /// <param name="file">The path of the .fenvivik file.</param>
        internal Beatmap(string file) : this()
        {
            // The directory is stored relative to the songs root by SetFolderName. The result of
            // LoadFromFile is ignored, so a missing file yields a beatmap with hasStream false and
            // beatmapId -1.
            fileName = Path.GetFileName(file);
            SetFolderName(Path.GetDirectoryName(file));

            LoadFromFile();
        }

        /// <summary>
        /// Per-mode thresholds used by ReadFromStream: the difficulty table at index i is kept only
        /// when BeatmapManager.currentIndex is at least entry i, and otherwise it is read to
        /// advance the stream and then discarded.
        /// </summary>
        private static readonly int[] VERSIONS_REQUIRED_FOR_DIFFS = new int[] { 20150404, 20140610, 20141123, 20150110 };

        internal bool IsStoryboardEnabled() => storyboardEnabled;
        internal void SetStoryboardEnabled(bool enabled) => storyboardEnabled = enabled;

        internal bool IsEditorActive()
        {
            // True in the editor, or while the inactive mode is a StatisticsOverlay; HasLocalFile
            // and GetBeatmapFilePath use only the local extracted folder when this holds.
            return (GameBase.Mode == FenvivikModes.Edit || GameBase.InactiveMode is StatisticsOverlay);
        }

        internal string GetFolderPath()
        {
            // folderName is relative to the songs root, so the full path is rebuilt from
            // BeatmapManager.currentFolder on every call.
            return Path.Combine(BeatmapManager.currentFolder, folderName);
        }

        internal void SetFolderName(string name)
        {
            // Example with root C:\Songs: "C:\Songs\123 A - B\" contains a separator, so
            // everything through the root is cut, leaving "\123 A - B\", and the trim gives "123 A
            // - B". A name with no separator is only trimmed.
            name = GeneralHelper.PathSanitise(name);
            if (name.LastIndexOf(Path.DirectorySeparatorChar) >= 0)
            {
                int idx = name.IndexOf(BeatmapManager.currentFolder);

                if (idx >= 0)
                    name = name.Substring(idx + BeatmapManager.currentFolder.Length);
            }
            folderName = name.Trim(Path.DirectorySeparatorChar);
        }

        internal PlayModes GetPlayMode()
        {
            return playMode;
        }

        internal void SetPlayMode(PlayModes value)
        {
            // A cast integer outside the enum, as read from a file or the cache, falls back to
            // Fenvivik instead of being stored.
            if (Enum.IsDefined(typeof(PlayModes), value))
                playMode = value;
            else
                playMode = PlayModes.Fenvivik;
        }

        internal List<TimingPoint> FindInheritedTimingPoints()
        {
            // Returns null for a null list; otherwise it returns a new list of the points whose
            // IsTimingChange() is false. The delegate is built once and kept in PredicateCache.
            if (timingPoints == null)
                return null;
            return timingPoints.FindAll(PredicateCache.cachedPredicate ?? (PredicateCache.cachedPredicate = PredicateCache.instance.IsInherited));
        }

        internal string GetLocalFolder()
        {
            if (localFolder == null)
                return null;

            // A stale path is forgotten here, so later calls return null at once until
            // SetLocalFolder or EnsureLocalFolder sets a folder again.
            if (!Directory.Exists(localFolder))
            {
                localFolder = null;
                return null;
            }
            return localFolder;
        }

        internal void SetLocalFolder(string path)
        {
            localFolder = path;
        }

        internal bool IsSubmitted()
        {
            // True only for status values 1 and 2 when cast to int; 0 and anything from 3 up count
            // as not submitted.
            return (int)submissionStatus > 0 && (int)submissionStatus < 3;
        }

        internal Beatmap ReloadFromDisk()
        {
            // Builds a fresh instance from the same folder and file name; ranks, online scores and
            // cached difficulties of this instance are not carried over.
            return new Beatmap(Path.Combine(GetFolderPath(), fileName));
        }

        /// <summary>
        /// Returns false only when a package beatmap has no package or no main stream could be
        /// opened. A malformed line stops parsing early but still returns true, with the fields
        /// read so far.
        /// </summary>
        internal bool LoadFromFile()
        {
            List<TimingPoint> parsedTimingPoints = new List<TimingPoint>();
            // When this beatmap is TimingHelper's active one, the shared timing state is reset
            // here and the sample set is chosen again from the file below.
            bool reloadStatus = TimingHelper.GetActiveBeatmap() == this;

            if (reloadStatus)
            {
                TimingHelper.ResetTiming();
                TimingHelper.SetCustomSet(CustomSet.Default);
            }

            // Counts, durations and settings are reset before parsing so a reload does not add to
            // the previous values. Title, Artist, ids and defaultVolume are not reset.
            trackStartOffset = -1;
            previewTime = 0;
            hitObjectCount = 0;
            drainTimeSeconds = 0;
            sliderCount = 0;
            hitCircleCount = 0;
            spinnerCount = 0;
            formatVersion = BEATMAP_VERSION;
            editorTimeOffset = 0;
            sampleVolume = 0.7f;
            countdownSpeed = CountdownSpeed.Normal;
            skinOverride = SkinOverrideMode.NoChange;
            isDirty = false;
            backgroundFile = null;
            SetPlayMode(PlayModes.Fenvivik);
            sampleSet = HitObjectItem.Normal;
            submissionPending = false;

            // Records whether an ApproachRate key has been seen, so a later OverallDifficulty key
            // does not overwrite it.
            bool readApproachRate = false;

            if (isOsz2Package)
            {
                // A package beatmap with no openable package cannot be read at all, so it returns
                // before any stream is opened.
                if (GetMapPackage() == null)
                    return false;

                // The package's set id metadata fills beatmapId only when no positive id is known;
                // Convert.ToInt32 throws on a non-numeric value.
                if (beatmapId <= 0)
                    beatmapId = Convert.ToInt32(GetMapPackage().GetMetadata(MapMetaType.SetID));

                Title = GetMapPackage().GetMetadata(MapMetaType.Title);

                // The local extracted folder path is beatmapId, " - " and Title, stripped of
                // characters Windows forbids, under the executable directory and two table-named
                // subfolders; EnsureLocalFolder builds the same path.
                SetLocalFolder(Path.Combine(FenvivikMain.GetExecutableDirectory(), StringTable.Lookup(1402496359), StringTable.Lookup(1402512092), GeneralHelper.WindowsFilenameStrip(beatmapId + @" - " + Title)));
            }

            // Opens the main file from the folder, the local folder or the package; see
            // OpenFileStream for the order.
            Stream Reader = OpenMainStream();

            try
            {
                // Without a stream the ids are reset and an empty timing list is installed, so
                // later timing lookups return their empty-list defaults.
                if (Reader == null)
                {
                    hasStream = false;
                    beatmapId = -1;
                    beatmapSetId = 0;
                    timingPoints = parsedTimingPoints;
                    return false;
                }

                hasStream = true;

                using (StreamReader sr = new StreamReader(Reader))
                {
                    // The file hash is recomputed before parsing, so fileHash and the resource
                    // markers match the contents about to be read. This reads the whole file a
                    // second time through ReadFileBytes.
                    CheckHashChanges();

                    // A package's timestamp is taken from the package path and a plain beatmap's
                    // from its own file; without a folder name the time is DateTime.MinValue.
                    lastWriteTime = folderName != null ? File.GetLastWriteTimeUtc(isOsz2Package ? GetFolderPath() : GetBeatmapFilePath()) : DateTime.MinValue;

                    BeatmapSection currentSection = BeatmapSection.Unknown;
                    // -1 means no hit object seen yet. st and et hold the start and end time
                    // strings of the last object processed and are parsed after the loop.
                    int firstObjectTime = -1, lastStartTime = -1, lastEndTime = -1;

                    string str;
                    string var;
                    string value;
                    string[] split;

                    string st = string.Empty, et = string.Empty;
                    // Sum of all break lengths in milliseconds, subtracted from both durations.
                    int breakTime = 0;

                    char[] splitCharSeparator = new char[] { ',' };

                    // Counts physical lines, including blank ones and the header, so the value
                    // logged on a failure points at the line being read.
                    int lineIndex = 1;

                    // Any exception inside this loop, such as an unknown enum name, an empty value
                    // indexed with [0] or a short comma list, ends parsing for the whole file. The
                    // code after the catch still runs with what was read.
                    try
                    {
                        // Only the very first line is checked for the version header; if it is
                        // anything else it is consumed and ignored, and formatVersion stays
                        // BEATMAP_VERSION.
                        if (!sr.EndOfStream)
                        {
                            str = sr.ReadLine();
                            if (str.IndexOf(@"fenvivik file format v") == 0)
                            {
                                // The version is the text after the last 'v', so a header ending
                                // in "v14" gives 14; int.Parse throws on trailing text.
                                formatVersion = int.Parse(str.Remove(0, str.LastIndexOf('v') + 1));
                                if (reloadStatus)
                                    TimingHelper.SetCustomSet(formatVersion < 4 ? CustomSet.Custom1 : CustomSet.Default);

                                // Files older than version 5 get a 24 ms shift while the editor is
                                // open, which ParseTimingPoint applies to every timing line.
                                editorTimeOffset = formatVersion < 5 && GameBase.Mode == FenvivikModes.Edit ? 24 : 0;
                            }
                        }

                        while (!sr.EndOfStream)
                        {
                            // Lines are trimmed, so indentation and trailing spaces never reach
                            // the key or value checks.
                            str = sr.ReadLine().Trim();

                            lineIndex++;

                            if (str.Length == 0) continue;

                            var = string.Empty;
                            value = string.Empty;

                            // Inside HitObjects no key/value or header parsing happens, so every
                            // later non-empty line, section headers included, goes to the
                            // hit-object parser.
                            if (currentSection != BeatmapSection.HitObjects)
                            {
                                // The split is at the first colon only, so values may contain
                                // colons: "Tags: a:b" gives key "Tags" and value "a:b".
                                int index = str.IndexOf(':');

                                if (index >= 0)
                                {
                                    var = str.Remove(index).Trim();
                                    value = str.Remove(0, index + 1).Trim();
                                }
                                else if (str[0] == '[')
                                {
                                    try
                                    {
                                        currentSection = (BeatmapSection)Enum.Parse(typeof(BeatmapSection), str.Trim(new char[] { '[', ']' }));
                                    }
                                    catch
                                    {
                                    }

                                    continue;
                                }
                            }

                            switch (currentSection)
                            {
                                case BeatmapSection.TimingPoints:
                                    TimingPoint tp;
                                    // ParseTimingPoint returns null for lines it rejects, and
                                    // those lines are skipped rather than ending the parse.
                                    if ((tp = HitObjectManager.ParseTimingPoint(str, editorTimeOffset, defaultVolume, sampleSet)) != null)
                                        parsedTimingPoints.Add(tp);
                                    break;
                                case BeatmapSection.General:
                                    if (var == null)
                                        break;
                                    switch (var)
                                    {
                                        case "Mode":
                                            // The numeric mode goes through SetPlayMode, so an
                                            // undefined number becomes Fenvivik.
                                            SetPlayMode((PlayModes)int.Parse(value));
                                            break;
                                        case "SampleSet":
                                            // The value must be an exact HitObjectItem name;
                                            // anything else throws and ends parsing. The shared
                                            // TimingHelper sample set follows only for the active
                                            // beatmap.
                                            sampleSet = (HitObjectItem)Enum.Parse(typeof(HitObjectItem), value);
                                            if (reloadStatus)
                                                TimingHelper.CurrentSampleSet = sampleSet;
                                            break;
                                        case "CustomSamples":
                                            if (reloadStatus)
                                                TimingHelper.SetCustomSet(value[0] == '1' ? CustomSet.Custom1 : CustomSet.Default);
                                            break;
                                        // Keys that come from StringTable are matched with when
                                        // guards, because a case label must be a compile-time
                                        // constant.
                                        case string overrideKey when overrideKey == StringTable.Lookup(1402512034):
                                            // Parsed without regard to case, so "nochange" and
                                            // "NoChange" give the same SkinOverrideMode.
                                            skinOverride = (SkinOverrideMode)Enum.Parse(typeof(SkinOverrideMode), value, true);
                                            break;
                                        case "Countdown":
                                            countdownSpeed = (CountdownSpeed)int.Parse(value);
                                            break;
                                        case "AudioFilename":
                                            // An empty value leaves the previous audioPath in
                                            // place instead of clearing it.
                                            if (value.Length <= 0)
                                                break;
                                            audioPath = value;
                                            break;
                                        case "AudioHash":
                                            audioFilename = value;
                                            break;
                                        case "AudioLeadIn":
                                            previewTime = int.Parse(value);
                                            break;
                                        case "PreviewTime":
                                            trackStartOffset = int.Parse(value);
                                            break;
                                        case "SampleVolume":
                                            defaultVolume = int.Parse(value);
                                            break;
                                        case "StackLeniency":
                                            // Parsed with GameBase.NumberFormat rather than the
                                            // thread culture and clamped to 0..1, so 1.5 is stored
                                            // as 1.
                                            sampleVolume = Math.Max(0f, Math.Min(1f, float.Parse(value, GameBase.NumberFormat)));
                                            break;
                                        case "LetterboxInBreaks":
                                            letterboxInBreaks = (value[0] == '1');
                                            break;
                                        case "WidescreenStoryboard":
                                            useSkinSprites = (value[0] == '1');
                                            break;
                                        case string skinKey when skinKey == StringTable.Lookup(1402512272):
                                            skinFolder = value;
                                            break;
                                        case "AlwaysShowPlayfield":
                                            widescreenStoryboard = (value[0] == '1');
                                            break;
                                        case "EpilepsyWarning":
                                            EpilepsyWarning = (value[0] == '1');
                                            break;
                                        case string countdownKey when countdownKey == StringTable.Lookup(1402511990):
                                            // Clamped to 0..3, so 7 becomes 3 and -2 becomes 0.
                                            countdown = Math.Max(Math.Min(int.Parse(value), 3), 0);
                                            break;
                                        case "SpecialStyle":
                                            useStoryboardBreaks = (value[0] == '1');
                                            break;
                                        case "TimelineZoom":
                                            // Stored without clamping.
                                            playbackRate = float.Parse(value, GameBase.NumberFormat);
                                            break;
                                        case "SamplesMatchPlaybackRate":
                                            useHitCircleOutline = (value[0] == '1');
                                            break;
                                    }
                                    break;
                                case BeatmapSection.Metadata:
                                    if (var == null)
                                        break;
                                    switch (var)
                                    {
                                        case "Title":
                                            Title = value;
                                            break;
                                        case "Artist":
                                            Artist = value;
                                            break;
                                        case string creatorKey when creatorKey == StringTable.Lookup(1402512136):
                                            creator = value;
                                            break;
                                        case "Version":
                                            difficultyName = value;
                                            break;
                                        case "TitleUnicode":
                                            TitleUnicode = value;
                                            break;
                                        case "ArtistUnicode":
                                            ArtistUnicode = value;
                                            break;
                                        case "Tags":
                                            Tags = value;
                                            break;
                                        case "Source":
                                            source = value;
                                            break;
                                        case "BeatmapID":
                                            // Only the first value counts: once beatmapSetId is
                                            // non-zero, whether from the cache, an earlier load or
                                            // an earlier line, later values are ignored.
                                            if (beatmapSetId != 0)
                                                break;
                                            beatmapSetId = Convert.ToInt32(value);
                                            break;
                                        case "BeatmapSetID":
                                            // Filled only while beatmapId is still -1, so an id
                                            // already set from package metadata or a previous load
                                            // wins over the file.
                                            if (beatmapId != -1)
                                                break;
                                            beatmapId = Convert.ToInt32(value);
                                            break;
                                    }
                                    break;
                                case BeatmapSection.Difficulty:
                                    switch (var)
                                    {
                                        case "HPDrainRate":
                                            // Version 13 and later store fractional values read
                                            // with GameBase.NumberFormat; older versions must hold
                                            // whole numbers, and a value such as "5.5" makes
                                            // byte.Parse throw. Both paths clamp to 0..10.
                                            if (formatVersion >= 13)
                                                DifficultyHpDrainRate = Math.Min(10f, Math.Max(0f, float.Parse(value, GameBase.NumberFormat)));
                                            else
                                                DifficultyHpDrainRate = Math.Min((byte)10, Math.Max((byte)0, byte.Parse(value)));
                                            break;
                                        case "CircleSize":
                                            if (formatVersion >= 13)
                                            {
                                                // The mania range is 1..18 rather than 0..10, and
                                                // the check uses the mode already read, so the Mode
                                                // key must come before CircleSize.
                                                if (GetPlayMode() == PlayModes.FenvivikMania)
                                                    DifficultyCircleSize = Math.Min(18f, Math.Max(1f, float.Parse(value, GameBase.NumberFormat)));
                                                else
                                                    DifficultyCircleSize = Math.Min(10f, Math.Max(0f, float.Parse(value, GameBase.NumberFormat)));
                                            }
                                            else
                                                DifficultyCircleSize = Math.Min((byte)10, Math.Max((byte)0, byte.Parse(value)));
                                            break;
                                        case "OverallDifficulty":
                                            if (formatVersion >= 13)
                                                DifficultyOverall = Math.Min(10f, Math.Max(0f, float.Parse(value, GameBase.NumberFormat)));
                                            else
                                                DifficultyOverall = Math.Min((byte)10, Math.Max((byte)0, byte.Parse(value)));
                                            // Approach rate follows overall difficulty unless an
                                            // ApproachRate key came earlier; an ApproachRate line
                                            // after this one overrides it either way.
                                            if (readApproachRate) break;
                                            DifficultyApproachRate = DifficultyOverall;
                                            break;
                                        case "SliderMultiplier":
                                            // Clamped to 0.4..3.6, so 5 becomes 3.6.
                                            DifficultySliderMultiplier = Math.Max(0.4, Math.Min(3.6, double.Parse(value, GameBase.NumberFormat)));
                                            break;
                                        case "SliderTickRate":
                                            // Clamped to 0.5..8, so 0.2 becomes 0.5.
                                            DifficultySliderTickRate = Math.Max(0.5, Math.Min(8, double.Parse(value, GameBase.NumberFormat)));
                                            break;
                                        case "ApproachRate":
                                            if (formatVersion >= 13)
                                                DifficultyApproachRate = Math.Min(10f, Math.Max(0f, float.Parse(value, GameBase.NumberFormat)));
                                            else
                                                DifficultyApproachRate = Math.Min((byte)10, Math.Max((byte)0, byte.Parse(value)));
                                            readApproachRate = true;
                                            break;
                                    }

                                    break;
                                case BeatmapSection.Events:
                                    // Event lines are chosen by their first character; any other
                                    // first character is ignored.
                                    switch (str[0])
                                    {
                                        case '0':
                                            split = str.Split(',');
                                            // The background name is the third comma field without
                                            // quotes: 0,0,"bg.jpg",0,0 gives bg.jpg.
                                            backgroundFile = split[2].Trim('"');
                                            break;
                                        case '2':
                                            split = str.Split(',');
                                            // A break adds its third field minus its second:
                                            // 2,10000,25000 adds 15000 ms.
                                            breakTime += int.Parse(split[2]) - int.Parse(split[1]);
                                            break;
                                        case '3':
                                            split = str.Split(',');
                                            // The second to fourth values after the type become
                                            // red, green and blue; a value above 255 makes
                                            // byte.Parse throw.
                                            comboColour = new Color(byte.Parse(split[2]), byte.Parse(split[3]), byte.Parse(split[4]));
                                            break;
                                        case 'S':
                                            // An 'S' line gives the background only when it starts
                                            // with "SP" and none was found yet, using its fourth
                                            // field.
                                            if (backgroundFile != null || str[1] != 'P')
                                                break;
                                            split = str.Split(',');
                                            backgroundFile = split[3].Trim('"');
                                            break;
                                    }
                                    break;
                                case BeatmapSection.HitObjects:

                                    // The split limit of 7 keeps everything after the sixth comma
                                    // in the last element, so trailing fields with commas stay
                                    // joined.
                                    split = str.Split(splitCharSeparator, 7);
                                    if (firstObjectTime == -1)
                                        firstObjectTime = int.Parse(split[2]);
                                    // Only bits 1, 2, 8 and 128 of the type field count. 5 masks
                                    // to 1, a circle, and 12 masks to 8, a spinner. A value that
                                    // keeps two of these bits, such as 3, matches no case: it is
                                    // counted in hitObjectCount but leaves st and et unchanged.
                                    switch (Convert.ToInt32(split[3]) & 139)
                                    {
                                        case 1:
                                            hitCircleCount++;

                                            st = split[2];
                                            et = st; // hit circles have no length
                                            break;
                                        case 2:
                                            sliderCount++;

                                            st = split[2];
                                            et = st;
                                            break;

                                        // Only spinners get an end time, from the sixth field, so
                                        // totalTimeSeconds exceeds drainTimeSeconds only when the
                                        // last object is a spinner.
                                        case 8:
                                            spinnerCount++;

                                            st = split[2];
                                            et = split[5];
                                            break;

                                        case 128:
                                            sliderCount++;

                                            // Both start and end time come from the text before
                                            // the first colon in the sixth field, not from the
                                            // third field as for the other kinds.
                                            st = split[5].Split(':')[0];
                                            et = st;
                                            break;
                                    }

                                    hitObjectCount++;
                                    break;
                                case BeatmapSection.Colours:
                                    // Any line read in the Colours section marks the beatmap
                                    // dirty.
                                    isDirty = true;
                                    break;
                            } // END: Switch
                        }
                    }
                    catch (Exception e)
                    {
                        // An object line is reported by the objects' own load (HitObjectManager.LoadSection).
                        if (currentSection != BeatmapSection.HitObjects)
                            Logger.Log(@"Beatmap load threw warning (" + fileName + @") at line " + lineIndex + StringTable.Lookup(1402489414) + e, LoggingTarget.Runtime, LogLevel.Error);
                    }

                    // With no id from the file or package, and a status other than NotSubmitted,
                    // the id is taken from the first word of the folder name: "123 A - B" gives
                    // 123. "A - B" fails TryParse and gives -1.
                    if (beatmapId <= 0 && submissionStatus != SubmissionStatus.NotSubmitted && folderName != null)
                    {
                        //we need to find the beatmapSetID from the folder, so let's try...
                        string[] fs = folderName.Split(Path.DirectorySeparatorChar)[0].Split(' ');
                        if (fs.Length > 0 && !Int32.TryParse(fs[0], out beatmapId))
                            beatmapId = -1;
                    }

                    // Called after parsing, so the display names use the metadata just read.
                    UpdateDisplayNames();

                    // st and et come from the last object processed, so file order decides them;
                    // with no objects both stay empty and the times stay -1.
                    if (st.Length > 0)
                        lastStartTime = Int32.Parse(st);
                    if (et.Length > 0)
                        lastEndTime = Int32.Parse(et);

                    // Example: first object at 1000 ms, last start at 61000 ms and 10000 ms of
                    // breaks give (61000 - 1000 - 10000) / 1000 = 50 s; integer division drops the
                    // fractional second.
                    drainTimeSeconds = (lastStartTime - firstObjectTime - breakTime) / 1000;
                    totalTimeSeconds = (lastEndTime - firstObjectTime - breakTime) / 1000;

                    // The flag records whether the audio file named in the file exists in the
                    // folder, the package or the local folder.
                    SetStoryboardEnabled(FileExists2(audioPath));

                    lastObjectTime = lastEndTime;
                    timingPoints = parsedTimingPoints;
                    // The object counts and timing have changed, so the cached formula star rating
                    // must be recomputed.
                    ResetFenvivikStarCache();

                    isParsed = true;
                }
            }
            finally
            {
                // The StreamReader has already disposed the stream on a normal path; disposing it
                // here also covers an exception thrown before the reader was created.
                if (Reader != null)
                    Reader.Dispose();
            }

            return true;
        }

        internal BeatmapDifficulty GetDifficultyLabel()
        {
            // An uncached rating returns -1, which falls into the Easy band.
            double stars = DifficultyTomStars(GetPlayMode(), Mods.None);

            // Bands: below 1.5 Easy, below 2.25 Normal, below 3.75 Hard, below 5.25 Insane,
            // otherwise Expert; 3.75 itself is Insane.
            if (stars < 1.5)
                return BeatmapDifficulty.Easy;
            if (stars < 2.25)
                return BeatmapDifficulty.Normal;
            if (stars < 3.75)
                return BeatmapDifficulty.Hard;
            if (stars < 5.25)
                return BeatmapDifficulty.Insane;
            return BeatmapDifficulty.Expert;
        }

        internal double GetDifficultyRating()
        {
            // Example: HP 5, OD 7, CS 4 and 300 objects over 150 s give 2 × 8 = 16 for density, so
            // (5 + 7 + 4 + 16) / 38 × 5 ≈ 4.21. With drainTimeSeconds zero the float division
            // gives infinity or NaN before the clamp.
            return (DifficultyHpDrainRate + DifficultyOverall + DifficultyCircleSize + FactorialTable.Clamp((float)hitObjectCount / (float)drainTimeSeconds * 8f, 0f, 16f)) / 38f * 5f;
        }

        internal int GetRoundedDifficultyRating()
        {
            // Same sum as GetDifficultyRating, rounded to the nearest integer: 4.21 becomes 4.
            return (int)Math.Round((double)((DifficultyHpDrainRate + DifficultyOverall + DifficultyCircleSize + FactorialTable.Clamp((float)hitObjectCount / (float)drainTimeSeconds * 8f, 0f, 16f)) / 38f * 5f));
        }

        internal double GetFenvivikStarRating()
        {
            // Only a positive cached value is reused, so a rating of zero is recomputed on every
            // call.
            if (fenvivikStarCache > 0)
                return fenvivikStarCache;

            // Sliders weigh 2 and spinners 3; density is weighted objects per drain second.
            int weightedObjects = hitCircleCount + 2 * sliderCount + 3 * spinnerCount;
            double density = (double)weightedObjects / (double)drainTimeSeconds;

            // Without objects or timing points the rating is 0, which is not cached.
            if (weightedObjects == 0 || timingPoints.Count == 0)
                return 0;

            double settings;
            // Sliders under 10% of the weighted count use the plain HP+OD+CS sum. Otherwise slider
            // speed adds up to 10: 1000 / beatLength × SliderMultiplier - 1.5, clamped to 0..4,
            // times 2.5, and the total is scaled by 0.75.
            if ((float)sliderCount / (float)weightedObjects < 0.1)
                settings = DifficultyHpDrainRate + DifficultyOverall + DifficultyCircleSize;
            else
                settings = (DifficultyHpDrainRate + DifficultyOverall + DifficultyCircleSize + Math.Max(0, Math.Min(4, 1000 / timingPoints[0].beatLength * DifficultySliderMultiplier - 1.5) * 2.5)) * 0.75;

            double rating;
            // Example: 200 circles, 100 sliders and 2 spinners give 406 weighted objects, which
            // over 200 s is a density of 2.03. With beatLength 500, multiplier 1.4 and HP+OD+CS
            // 16, settings is (16 + 3.25) × 0.75 ≈ 14.44, which takes the last branch: (14.44 / 18
            // × 10 + 25 × 1.03) / 10 ≈ 3.38.
            if (settings > 21)
                rating = (Math.Min(settings, 30) / 3 * 4 + Math.Min(20 - 0.032 * Math.Pow(density - 5, 4), 20)) / 10;
            else if (density >= 2.5)
                rating = (Math.Min(settings, 18) / 18 * 10 + Math.Min(40 - 40 / Math.Pow(5, 3.5) * Math.Pow(Math.Min(density, 5) - 5, 4), 40)) / 10;
            else if (density < 1)
                rating = Math.Min(settings, 18) / 18 * 10 / 10 + 0.25;
            else
                rating = (Math.Min(settings, 18) / 18 * 10 + Math.Min(25 * (density - 1), 40)) / 10;

            // Capped at 5 before caching, so this formula never reports more than five stars.
            fenvivikStarCache = Math.Min(5, rating);
            return fenvivikStarCache;
        }

        public BeatmapDifficultyCalculator CreateDifficultyCalculator(PlayModes mode)
        {
            switch (mode)
            {
                case PlayModes.FenvivikMania:
                    // Only the mania calculator receives mods, masked with a fixed bit mask; the
                    // other calculators are built from the beatmap alone.
                    return new BeatmapDifficultyCalculatorMania(this, (Mods)((int)(Mods)ModState.CurrentMods & 521109504));
                case PlayModes.CatchTheBeat:
                    return new PerformanceCalculator(this);
                case PlayModes.Taiko:
                    return new BeatmapDifficultyCalculatorTaiko(this);
                default:
                    return new BeatmapDifficultyCalculatorFenvivik(this);
            }
        }

        public double DifficultyTomStars(PlayModes mode, Mods mods = Mods.None)
        {
            // Mods are reduced to the bits that matter for this mode before the lookup, so equal
            // masked values share one cache entry; -1 means no value is cached yet.
            mods = BeatmapDifficultyCalculator.MaskRelevantMods(mods, mode, this);
            if (!difficultyCache[(int)mode].ContainsKey((int)mods))
                return -1;
            return difficultyCache[(int)mode][(int)mods];
        }

        internal void CacheDifficulty(PlayModes mode, Mods mods, double stars)
        {
            mods = BeatmapDifficultyCalculator.MaskRelevantMods(mods, mode, this);
            // The key is masked here; CacheDifficulties below stores calculator keys as given,
            // without masking.
            difficultyCache[(int)mode][(int)mods] = stars;
        }

        internal void CacheDifficulties(PlayModes mode, Dictionary<int, double> difficulties)
        {
            // Merges into the existing table, so combinations absent from the new results keep
            // their old values.
            Dictionary<int, double> cache = difficultyCache[(int)mode];
            foreach (KeyValuePair<int, double> kvp in difficulties)
                cache[kvp.Key] = kvp.Value;
        }

        internal void RecomputeAllDifficulties()
        {
            // Maps whose own mode is Fenvivik can be played in any mode, so every mode's table is
            // computed; other maps compute only their own mode.
            if (GetPlayMode() == PlayModes.Fenvivik)
            {
                foreach (PlayModes mode in Enum.GetValues(typeof(PlayModes)))
                    ComputeDifficultiesForMode(mode);
            }
            else
                ComputeDifficultiesForMode(GetPlayMode());
        }

        internal void RecomputeCurrentDifficulty()
        {
            // Uses the effective mode, so a Fenvivik map follows the mode the player currently has
            // selected.
            ComputeDifficultiesForMode(GetEffectivePlayMode());
        }

        internal void ComputeDifficultiesForMode(PlayModes mode)
        {
            CacheDifficulties(mode, ComputeDifficultiesTomStars(mode));
        }

        internal void ApplyDifficultyInfo(HitObjectManager hitObjectManager)
        {
            BeatmapDifficultyCalculator calc = CreateDifficultyCalculator(GetPlayMode());
            // Stores the result of one live calculation under the mods of the running
            // HitObjectManager.
            CacheDifficulty(GetPlayMode(), (Mods)hitObjectManager.ActiveMods, calc.GetDifficulty((Mods)hitObjectManager.ActiveMods, null, hitObjectManager));
        }

        public void ComputeDifficultiesTomStarsBackground(SmartThreadPool targetThreadPool, WorkItemPriority priority, VoidDelegate callback)
        {
            ComputeDifficultiesTomStarsBackground(targetThreadPool, priority, GetEffectivePlayMode(), callback);
        }

        public void ComputeDifficultiesTomStarsBackground(SmartThreadPool targetThreadPool, WorkItemPriority priority, PlayModes mode, VoidDelegate callback)
        {
            DifficultyJob job = new DifficultyJob();
            job.Source = this;
            job.TargetMode = mode;
            job.Completed = callback;

            // Nothing is queued when a rating for the current mods is already cached, and the
            // callback is not invoked in that case.
            if (DifficultyTomStars(job.TargetMode, (Mods)ModState.CurrentMods) >= 0)
                return;

            // The flag is cleared before queuing; DifficultyJob.Run sets it under lock once
            // results are cached, and the callback then runs on the pool thread.
            difficultyComputed = false;
            targetThreadPool.QueueWorkItem(new Amib.Threading.Action(job.Run), priority);
        }

        public Dictionary<int, double> ComputeDifficultiesTomStars(PlayModes mode)
        {
            BeatmapDifficultyCalculator calc = CreateDifficultyCalculator(mode);
            Dictionary<int, double> result = new Dictionary<int, double>();

            // One full calculation per mod combination the calculator offers; the calculator is
            // disposed after the loop.
            foreach (Mods mods in calc.ModCombinations)
                result[(int)mods] = calc.GetDifficulty(mods, null, null);

            calc.Dispose();
            return result;
        }

        public Dictionary<int, double> ComputeDifficultiesOnline(PlayModes mode)
        {
            // Builds the same per-combination table as ComputeDifficultiesTomStars and leaves the
            // cache untouched.
            BeatmapDifficultyCalculator calc = CreateDifficultyCalculator(mode);
            Dictionary<int, double> result = new Dictionary<int, double>();

            foreach (Mods mods in calc.ModCombinations)
                result[(int)mods] = calc.GetDifficulty(mods, null, null);

            calc.Dispose();
            return result;
        }

        internal double GetDifficultyScore()
        {
            // Maps the 0..5 formula stars through a base-6 logarithm: 0 stars gives 5 - 5 ×
            // log6(6) = 0, 5 stars gives 5, and 3.38 stars gives about 2.31.
            return 5 - 5 * Math.Log(5 - GetFenvivikStarRating() + 1, 6);
        }

        internal double GetTaikoStars()
        {
            if (taikoStarCache > 0)
                return taikoStarCache;

            float length = 0;
            // A zero drain time is replaced by 10000 s, which makes the density term close to
            // zero.
            if (drainTimeSeconds == 0)
                length = 10000f;
            else
                length = drainTimeSeconds;

            // Mania uses HP and CS over 1.5. The other modes use HP plus approach rate clamped to
            // 4..7. Example: HP 6, AR 9 (clamped to 7) and 600 objects in 120 s give ((6 + 7) /
            // 1.5 + 45) / 38 × 5 / 1.15 ≈ 6.14.
            if (GetPlayMode() == PlayModes.FenvivikMania)
                taikoStarCache = ((DifficultyHpDrainRate + DifficultyCircleSize) / 1.5 + Math.Max(hitObjectCount / length * 9f, 0f)) / 38d * 5d / 1.5;
            else
                taikoStarCache = ((DifficultyHpDrainRate + FactorialTable.Clamp(DifficultyApproachRate, 4f, 7f)) / 1.5 + Math.Max(hitObjectCount / length * 9f, 0f)) / 38d * 5d / 1.15;

            // The result is capped at 12 stars.
            taikoStarCache = Math.Min(taikoStarCache, 12);
            return taikoStarCache;
        }

        internal double GetManiaStars()
        {
            if (maniaStarCache > 0)
                return maniaStarCache;

            if (timingPoints == null || timingPoints.Count == 0)
                return 0;

            // Without a drain time the length becomes the time of the last timing point plus one,
            // divided by 1000.
            double length = drainTimeSeconds == 0 ? (timingPoints[timingPoints.Count - 1].time + 1) / 1000 : drainTimeSeconds;
            // A slider counts as 1.2 notes, and spinners are not counted.
            float noteCount = hitCircleCount + sliderCount * 1.2f;

            if (noteCount == 0)
                maniaStarCache = 0;
            else
                maniaStarCache = Math.Min(DifficultyHpDrainRate / 14f + DifficultyOverall / 12f + noteCount / length / 2.3 * Math.Pow(1.04, DifficultyCircleSize - 3f), 5);

            return maniaStarCache;
        }

        internal void ClearDifficultyCache()
        {
            maniaStarCache = 0;
            taikoStarCache = 0;
            fenvivikStarCache = 0;

            // The per-mode dictionaries are cleared in place rather than replaced, so the array
            // keeps one table per mode.
            foreach (Dictionary<int, double> cache in difficultyCache)
                cache.Clear();

            lock (this)
            {
                difficultyComputed = false;
            }
        }

        internal double GetCurrentStars()
        {
            // Looks up the calculator cache for the effective mode and the currently active mods;
            // -1 when not yet computed.
            return DifficultyTomStars(GetEffectivePlayMode(), (Mods)ModState.CurrentMods);
        }

        internal double GetStarRatingForMode()
        {
            // Formula fallback: mania maps use the mania estimate, and all other maps use the
            // Fenvivik formula whatever the effective mode.
            if (GetPlayMode() == PlayModes.FenvivikMania)
                return GetManiaStars();
            return GetFenvivikStarRating();
        }

        internal double GetBestStarRating()
        {
            double stars = GetCurrentStars();
            // A calculator result, when cached, takes priority over the quick formulas.
            if (stars >= 0)
                return stars;
            return GetStarRatingForMode();
        }

        internal PlayModes GetEffectivePlayMode()
        {
            if (GetPlayMode() != PlayModes.Fenvivik)
                return GetPlayMode();
            // A Fenvivik map is played in whatever mode the player has selected; any other map is
            // fixed to its own mode.
            return Player.GetCurrentMode();
        }

        internal double GetScaledCircleSize()
        {
            // Each attribute is passed through the active mods with its own factor, 1.3 for circle
            // size and 1.4 for the others.
            return HitObjectManager.ApplyModsToDifficulty(DifficultyCircleSize, 1.3);
        }

        internal double GetScaledHpDrain()
        {
            return HitObjectManager.ApplyModsToDifficulty(DifficultyHpDrainRate, 1.4);
        }

        internal double GetScaledApproachRate()
        {
            return HitObjectManager.ApplyModsToDifficulty(DifficultyApproachRate, 1.4);
        }

        internal double GetScaledOverall()
        {
            return HitObjectManager.ApplyModsToDifficulty(DifficultyOverall, 1.4);
        }

        /// <summary>
        /// Hit windows with an OD at 1.5× speed: each window is rounded up by 0.5, scaled by 2/3
        /// and offset by 0.33. OD 9 gives a 300 window of 25.5 → 17.33, so (79.5 - 17.33) / 6 ≈
        /// 10.36; OD 10 reaches 11.03 and is capped to 11.
        /// </summary>
        public static ODResult CalculateODWithDT(double od)
        {
            //hitwindows at od
            double hi300 = 79d - od * 6d + 0.5;
            double hi100 = 139d - od * 8d + 0.5;
            double hi50 = 199d - od * 10d + 0.5;

            double hi300val = hi300 * 2d / 3d + 0.33;
            double hi100val = hi100 * 2d / 3d + 0.33;
            double hi50val = hi50 * 2d / 3d + 0.33;

            //od
            double odNumber = (79.5d - hi300val) / 6d;
            odNumber = Math.Round(odNumber, 2);
            odNumber = Math.Min(11, odNumber);

            var result = new ODResult()
            {
                HitWindow300 = hi300val,
                HitWindow100 = hi100val,
                HitWindow50 = hi50val,
                ODNumber = odNumber
            };
            return result;
        }

        /// <summary>
        /// Same as CalculateODWithDT but scaled by 4/3 with an offset of 0.66: OD 9 gives 25.5 →
        /// 34.66 and an effective OD of (79.5 - 34.66) / 6 ≈ 7.47.
        /// </summary>
        public static ODResult CalculateODWithHT(double od)
        {
            //hitwindows at od
            double hi300 = 79d - od * 6d + 0.5;
            double hi100 = 139d - od * 8d + 0.5;
            double hi50 = 199d - od * 10d + 0.5;

            double hi300val = hi300 * 4d / 3d + 0.66;
            double hi100val = hi100 * 4d / 3d + 0.66;
            double hi50val = hi50 * 4d / 3d + 0.66;

            //od
            double odNumber = (79.5d - hi300val) / 6d;
            odNumber = Math.Round(odNumber, 2);
            odNumber = Math.Min(11, odNumber);

            var result = new ODResult()
            {
                HitWindow300 = hi300val,
                HitWindow100 = hi100val,
                HitWindow50 = hi50val,
                ODNumber = odNumber
            };
            return result;
        }

        internal string BuildDifficultyDescription()
        {
            double cs = GetScaledCircleSize();
            double hp = GetScaledHpDrain();
            double ar = GetScaledApproachRate();
            double od = GetScaledOverall();

            double stars = GetCurrentStars();

            string diff = string.Empty;
            // A speed marker from the string table is inserted next to the time-dependent values
            // when DoubleTime or HalfTime is active; DoubleTime is checked first.
            string speedMarker = ModState.IsActive(Mods.DoubleTime) ? StringTable.Lookup(1402512415) : ModState.IsActive(Mods.HalfTime) ? StringTable.Lookup(1402512488) : string.Empty;
            PlayModes mode = GetEffectivePlayMode();
            // The format string is built from table segments by mode: Fenvivik and catch maps get
            // one leading segment with the marker, mania a different one, and taiko none, followed
            // by the shared segments.
            if (mode == PlayModes.Fenvivik || mode == PlayModes.CatchTheBeat)
                diff = diff + StringTable.Lookup(1402512406) + speedMarker + StringTable.Lookup(1402489564);
            else if (mode == PlayModes.FenvivikMania)
                diff += StringTable.Lookup(1402512440);

            diff = diff + StringTable.Lookup(1402512422) + speedMarker + StringTable.Lookup(1402512852) + speedMarker + StringTable.Lookup(1402489564);

            // The star segment is appended only when a calculator rating is cached, so an uncached
            // -1 is never shown.
            if (stars >= 0)
                diff += StringTable.Lookup(1402512833);

            // Format arguments in order: key count for mania or circle size otherwise, then AR,
            // OD, HP and stars, each rounded to two decimals.
            string toReturn = String.Format(diff, mode == PlayModes.FenvivikMania ? (object)ManiaStage.GetKeyCount(this) : Math.Round(cs, 2), Math.Round(ar, 2), Math.Round(od, 2), Math.Round(hp, 2), Math.Round(stars, 2));

            if (rankChange != 0 || onlineRank != 0)
            {
                // Positive rank change and online rank get a leading "+", and negative values
                // carry their own sign.
                toReturn = toReturn + StringTable.Lookup(1402489414) + string.Format(LocalisationManager.GetString(FenvivikString.BeatmapInfoOffset), (rankChange > 0) ? "+" : string.Empty, rankChange, (onlineRank > 0) ? "+" : string.Empty, onlineRank);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns mode specific information, including Pre-Empt, hit window and other
        /// relevant stuff.
        /// </summary>
        /// <returns></returns>
        internal string BuildStatsText()
        {
            string msg = string.Empty;

            // Each mode builds a throw-away gameplay object with the current mods, reads its
            // derived values and disposes it, so these objects never outlive the call.
            switch (GetEffectivePlayMode())
            {
                case PlayModes.FenvivikMania:
                    PlayfieldState2 maniaState = new PlayfieldState2(false);
                    maniaState.SetBeatmap(this, (Mods)ModState.CurrentMods);
                    maniaState.Initialize(false, false);

                    // Mania values are rounded after adding 0.5, while the other modes subtract
                    // 0.5 from their hit windows before rounding.
                    msg = string.Format(LocalisationManager.GetString(FenvivikString.BeatmapInfoDouble),
                        HitObjectManager.Round(maniaState.NoteHeight + 0.5),
                        HitObjectManager.Round(maniaState.HitWindow300 + 0.5),
                        HitObjectManager.Round(maniaState.JudgementOffset + 0.5),
                        HitObjectManager.Round(maniaState.HitWindow100 + 0.5),
                        HitObjectManager.Round(maniaState.HitWindow50 + 0.5));

                    maniaState.Dispose();
                    break;
                case PlayModes.CatchTheBeat:
                    GameplayHost catchHost = new GameplayHost(false);
                    catchHost.SetBeatmap(this, (Mods)ModState.CurrentMods);
                    catchHost.Initialize(false, false);

                    msg = String.Format(LocalisationManager.GetString(FenvivikString.BeatmapInfoCatch), HitObjectManager.Round(catchHost.PreEmpt), catchHost.HitObjectRadius);

                    catchHost.Dispose();
                    break;
                case PlayModes.Taiko:
                    DifficultyRestoringPlayer taikoPlayer = new DifficultyRestoringPlayer(false);
                    taikoPlayer.SetBeatmap(this, (Mods)ModState.CurrentMods);
                    taikoPlayer.Initialize(false, false);

                    msg = String.Format(LocalisationManager.GetString(FenvivikString.BeatmapInfoTaiko), HitObjectManager.Round(taikoPlayer.HitWindow300 - 0.5d), HitObjectManager.Round(taikoPlayer.HitWindow100 - 0.5d));

                    taikoPlayer.Dispose();
                    break;

                default:
                    HitObjectWrapper fenvivikWrapper = new HitObjectWrapper(false);
                    fenvivikWrapper.SetBeatmap(this, (Mods)ModState.CurrentMods);
                    fenvivikWrapper.Initialize(false, false);

                    msg = string.Format(LocalisationManager.GetString(FenvivikString.BeatmapInfoFenvivik),
                        HitObjectManager.Round(fenvivikWrapper.PreEmpt),
                        HitObjectManager.Round(fenvivikWrapper.HitWindow300 - 0.5d),
                        HitObjectManager.Round(fenvivikWrapper.HitWindow100 - 0.5d),
                        HitObjectManager.Round(fenvivikWrapper.HitWindow50 - 0.5d),
                        fenvivikWrapper.SpinnerRotationRatio,
                        fenvivikWrapper.HitObjectRadius);

                    fenvivikWrapper.Dispose();
                    break;
            }

            return msg;
        }

        #region BPM
        internal double GetMainBpm()
        {
            List<TimingPoint> points = timingPoints;
            if (points == null || points.Count == 0)
                return 0;

            // Starting at 5000 ms means beats of 5000 ms or longer are ignored and the lowest
            // result is 60000 / 5000 = 12.
            double fastestBeat = 5000.0;


            // Picks the shortest beat length among timing changes, which is the highest BPM: beats
            // of 500 and 400 ms give 60000 / 400 = 150.
            foreach (TimingPoint tp in points)
            {
                if (tp.IsTimingChange() && tp.beatLength < fastestBeat)
                    fastestBeat = tp.beatLength;
            }

            if (fastestBeat == 0) //fix for crash
                return 0;

            return 60000 / fastestBeat;
        }

        internal Vector3 GetBpmRange()
        {
            List<TimingPoint> points = timingPoints;

            if (points == null || points.Count == 0)
                return Vector3.Zero;

            // The walk runs backwards from the last point, and each timing change is credited with
            // the time from its own start to the next counted change, or to lastObjectTime for the
            // last one.
            double minBeat = double.MaxValue;
            double maxBeat = double.MinValue;
            double currentTime = lastObjectTime;
            double currentBeat = 0;
            Dictionary<double, int> beatLengths = new Dictionary<double, int>();

            for (int i = points.Count - 1; i >= 0; i--)
            {
                TimingPoint cp = points[i];

                if (cp.IsTimingChange())
                    currentBeat = cp.beatLength;

                if (currentBeat == 0)
                    continue; //ignore wrong timingpoints

                // Points after the last object are skipped, though a timing change there still
                // sets currentBeat for inherited points before it.
                if (cp.time > currentTime)
                    continue;

                // Inherited points are skipped, except the first point, which is always counted
                // and extends the section back to time 0.
                if (!cp.IsTimingChange() && i > 0)
                    continue;

                if (currentBeat < minBeat)
                    minBeat = currentBeat;
                if (currentBeat > maxBeat)
                    maxBeat = currentBeat;

                // Example: changes at 0 (beat 500) and 60000 (beat 400) with the last object at
                // 100000 credit 40000 ms to 400 and 60000 ms to 500.
                if (beatLengths.ContainsKey(currentBeat))
                    beatLengths[currentBeat] += (int)(currentTime - (i == 0 ? 0 : cp.time));
                else
                    beatLengths[currentBeat] = (int)(currentTime - (i == 0 ? 0 : cp.time));

                currentTime = cp.time;
            }

            int highestDurationFound = 0;
            double dominantBeatFound = 0;

            // The beat with the longest total duration wins, and on a tie the first one enumerated
            // is kept.
            foreach (KeyValuePair<double, int> kvp in beatLengths)
            {
                if (kvp.Value > highestDurationFound)
                {
                    highestDurationFound = kvp.Value;
                    dominantBeatFound = kvp.Key;
                }
            }

            // X is the slowest BPM (from the longest beat), Y the fastest and Z the dominant one;
            // the example above gives (120, 150, 120).
            return new Vector3(
                (float)Math.Round(60000 / maxBeat),
                (float)Math.Round(60000 / minBeat),
                (float)Math.Round(60000 / dominantBeatFound));
        }

        internal string GetBpmText()
        {
            return FormatBpmRange(GetBpmRange());
        }

        /// <summary>
        /// Equal minimum and maximum print a single value, otherwise the range and the dominant
        /// BPM.
        /// </summary>
        internal static string FormatBpmRange(Vector3 BPM) =>
            BPM.X == BPM.Y ? BPM.X.ToString("0") : string.Format("({0}-{1}, most often {2})", BPM.X, BPM.Y, BPM.Z);

        internal static string FormatBpmRangeWithUnit(Vector3 BPM) =>
            BPM.X == BPM.Y ? BPM.X.ToString("0") + "bpm" : string.Format("{0}-{1}, most often {2}", BPM.X, BPM.Y, BPM.Z);

        internal double GetOffsetAtTime(double time)
        {
            if (timingPoints == null || timingPoints.Count == 0)
                return 0;

            int last = 0;

            // Takes the last timing change at or before the time, or index 0 when none qualifies,
            // even if that point is inherited or later.
            for (int i = 0; i < timingPoints.Count; i++)
            {
                if (timingPoints[i].IsTimingChange() && timingPoints[i].time <= time)
                    last = i;
            }

            double currentBeatLength = timingPoints[last].beatLength;
            double lastTime = timingPoints[last].time;

            // For the first point the offset is moved back by whole beats until it is at or below
            // zero: time 1250 with beat 500 goes 750, 250, -250 and returns -250.
            if (last == 0 && currentBeatLength > 0)
                while (lastTime > 0)
                    lastTime -= currentBeatLength;

            return lastTime;
        }

        internal double GetTimingPointTimeAt(double time)
        {
            if (timingPoints == null || timingPoints.Count == 0)
                return 0;

            int last = 0;

            // Same selection as GetOffsetAtTime, returning the point's own time without moving it
            // back.
            for (int i = 0; i < timingPoints.Count; i++)
            {
                if (timingPoints[i].IsTimingChange() && timingPoints[i].time <= time)
                    last = i;
            }

            return timingPoints[last].time;
        }

        internal double GetSliderVelocityAt(double time, bool considerTransformers)
        {
            if (timingPoints == null || timingPoints.Count == 0)
                return 0;

            int last = 0;
            int prevInherited = 0;

            // Tracks both the last timing change and the last inherited point at or before the
            // time; index 0 is the default for either.
            for (int i = 0; i < timingPoints.Count; i++)
            {
                if (timingPoints[i].time <= time)
                {
                    if (timingPoints[i].IsTimingChange())
                        last = i;
                    else
                        prevInherited = i;
                }
            }

            double currentTransformerSpeed = 1.0;

            // An inherited point affects the result only when it comes after the governing timing
            // change and its beatLength is negative.
            if (considerTransformers && prevInherited > last)
            {
                //transformers are applied to uninherited sections following them
                if (timingPoints[prevInherited].beatLength < 0)
                    currentTransformerSpeed = timingPoints[prevInherited].GetTransformerSpeed();
            }

            // Returns a beat length in milliseconds scaled by the transformer speed, not a
            // velocity in pixels.
            return timingPoints[last].beatLength * currentTransformerSpeed;
        }

        internal float GetVelocityScaleAt(double time)
        {
            TimingPoint cp = GetTimingPointAt(time);

            // A null point means the list is empty, and the speed multiplier is then 1.
            if (cp == null)
                return 1;

            return cp.GetTransformerSpeed();
        }

        internal int GetTimingPointIndexAt(double time, bool considerTransformers)
        {
            if (timingPoints == null || timingPoints.Count == 0)
                return -1;

            // Returns 0 when nothing precedes the time; with considerTransformers every point
            // counts, otherwise only timing changes.
            int lastInherited = 0;

            if (considerTransformers)
            {
                for (int i = 0; i < timingPoints.Count; i++)
                {
                    if (timingPoints[i].time <= time)
                        lastInherited = i;
                }
            }
            else
            {
                for (int i = 0; i < timingPoints.Count; i++)
                {
                    TimingPoint tp = timingPoints[i];
                    if (tp.time <= time && tp.IsTimingChange())
                        lastInherited = i;
                }
            }

            return lastInherited;
        }

        internal TimingPoint GetTimingPointAt(double time)
        {
            if (timingPoints == null || timingPoints.Count == 0)
                return null;

            TimingPoint last = null;

            for (int i = 0; i < timingPoints.Count; i++)
            {
                TimingPoint tp = timingPoints[i];
                // The scan continues to the end, so with equal times the point later in the list
                // wins.
                if (tp.time <= time)
                    last = tp;
            }

            // A time before every point falls back to the first point instead of returning null.
            if (last == null)
                last = timingPoints[0];

            return last;
        }

        internal TimingPoint GetTimingPointForTime(double time)
        {
            return Beatmap.FindTimingPointAt(time, timingPoints);
        }

        internal static TimingPoint FindTimingPointAt(double time, List<TimingPoint> controlPoints)
        {
            if (controlPoints == null || controlPoints.Count == 0)
                return null;

            // Probe point used only for BinarySearch, which compares it through TimingPoint's own
            // comparison, so the list must be sorted in that order.
            var tp = new TimingPoint(time, 0);

            int index = controlPoints.BinarySearch(tp);
            // A miss returns the bitwise complement of the insertion index. With times 0, 1000 and
            // 2000, a query of 1500 gives index 2 and returns the point at 1000, while 500 gives
            // index 1 and returns the first point.
            if (index < 0)
                index = ~index;

            if (index <= 1)
                return controlPoints[0];

            return controlPoints[index - 1];
        }
        #endregion

        internal Ranks GetRankForMode()
        {
            // Chooses by the player's current mode, not by the beatmap's own mode; an unlisted
            // mode reads as N and writes nothing.
            switch (Player.GetCurrentMode())
            {
                case PlayModes.Fenvivik:
                    return rankFenvivik;
                case PlayModes.Taiko:
                    return rankTaiko;
                case PlayModes.CatchTheBeat:
                    return rankCatch;
                case PlayModes.FenvivikMania:
                    return rankMania;
            }
            return Ranks.N;
        }

        internal void SetRankForMode(Ranks value)
        {
            switch (Player.GetCurrentMode())
            {
                case PlayModes.Fenvivik:
                    rankFenvivik = value;
                    break;
                case PlayModes.Taiko:
                    rankTaiko = value;
                    break;
                case PlayModes.CatchTheBeat:
                    rankCatch = value;
                    break;
                case PlayModes.FenvivikMania:
                    rankMania = value;
                    break;
            }
        }

        internal string GetSafeTitleFilename()
        {
            // Builds "Artist - Title", or the audio file name when Artist is empty, then the
            // creator between two table segments and the difficulty in parentheses. Characters
            // Windows forbids are then stripped from the whole name.
            return
                GeneralHelper.WindowsFilenameStrip((Artist.Length > 0 ? Artist + @" - " + Title : Path.GetFileNameWithoutExtension(audioPath)) +
                                                   (creator.Length > 0 ? StringTable.Lookup(1402501388) + creator + StringTable.Lookup(1402495006) : string.Empty) +
                                                   ((difficultyName.Length > 0) ? " (" + difficultyName + ")" : string.Empty) + @".osz");
        }
        internal string GetSafeFilenameNoDifficulty()
        {
            return
                GeneralHelper.WindowsFilenameStrip((Artist.Length > 0 ? Artist + @" - " + Title : Path.GetFileNameWithoutExtension(audioPath)) +
                                                   (creator.Length > 0 ? StringTable.Lookup(1402501388) + creator + StringTable.Lookup(1402495006) : string.Empty) + @"");
        }

        internal MapPackage GetMapPackage()
        {
            if (!isOsz2Package)
                return null;

            // A package given through SetMapPackage is returned as is until this method has opened
            // one itself.
            if (!packageOpened && mapPackage != null)
                return mapPackage;

            var package = Osz2Factory.TryOpen(GetFolderPath());

            // Once a package has been opened, each call stores whatever TryOpen returns now,
            // including null.
            if (mapPackage != null || packageOpened)
            {
                mapPackage = package;
                return package;
            }

            if (package == null)
            {
                // First open failed: the table suffix is removed wherever it occurs in the folder
                // path and appended once, and the package is tried at that path. On success
                // folderName is repointed to it.
                string extractedPackageLocation = GetFolderPath().Replace(StringTable.Lookup(1402500700), string.Empty) + StringTable.Lookup(1402500700);

                if (File.Exists(extractedPackageLocation))
                {
                    package = Osz2Factory.TryOpen(extractedPackageLocation);

                    if (package == null)
                    {
                        packageOpened = false;
                        return null;
                    }

                    SetFolderName(extractedPackageLocation);
                    isOsz2Package = true;
                }
                else
                    return null;
            }

            // Reached only with a package in hand; from here on the reopen branch above applies.
            packageOpened = true;
            mapPackage = package;

            return mapPackage;
        }

        internal void SetMapPackage(MapPackage package)
        {
            // A null package is ignored, so the beatmap never becomes a package beatmap without
            // one.
            if (package == null)
                return;

            mapPackage = package;
            isOsz2Package = true;
        }

        internal string GetBeatmapFilePath()
        {
            if (!isOsz2Package)
                return Path.Combine(GetFolderPath(), fileName);
            else if (GetLocalFolder() != null && IsEditorActive())
                return Path.Combine(GetLocalFolder(), fileName);
            // A package beatmap with no usable local folder, or outside the editor, yields only
            // the bare file name, not a full path.
            return fileName;
        }

        public void ReadFromStream(SerializationReader sr)
        {
            // WARNING WARNING WARNING
            // Content before Serialisation and content after Deserialisation MUST MATCH.

            Artist = sr.ReadString();
            // The Unicode strings are read only when currentIndex reaches BuildInfo.buildStamp;
            // older caches lack them, and these properties keep their previous values.
            if (BeatmapManager.currentIndex >= BuildInfo.buildStamp)
                ArtistUnicode = sr.ReadString();
            Title = sr.ReadString();
            if (BeatmapManager.currentIndex >= BuildInfo.buildStamp)
                TitleUnicode = sr.ReadString();
            creator = sr.ReadString();

            difficultyName = sr.ReadString();
            audioPath = sr.ReadString();
            fileHash = sr.ReadString();
            fileName = sr.ReadString();
            submissionStatus = (SubmissionStatus)sr.ReadByte();
            hitCircleCount = sr.ReadUInt16();
            sliderCount = sr.ReadUInt16();
            spinnerCount = sr.ReadUInt16();
            lastWriteTime = sr.ReadDateTime();
            DifficultyApproachRate = sr.ReadSingle();
            DifficultyCircleSize = sr.ReadSingle();
            DifficultyHpDrainRate = sr.ReadSingle();
            DifficultyOverall = sr.ReadSingle();
            DifficultySliderMultiplier = sr.ReadDouble();

            // Exactly four tables follow, and each is read even when its threshold discards it, so
            // the stream stays aligned with the fields after them.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    Dictionary<int, double> dictionary = sr.ReadDictionary<int, double>() as Dictionary<int, double>;
                    if (BeatmapManager.currentIndex >= VERSIONS_REQUIRED_FOR_DIFFS[i])
                        difficultyCache[i] = dictionary;
                }
                catch (OutOfMemoryException e)
                {
                    string extraGCInfo = StringTable.Lookup(1402512735) + i + StringTable.Lookup(1402512723) + BeatmapManager.currentIndex + StringTable.Lookup(1402496580)
                        + StringTable.Lookup(1402512711) + beatmapSetId + StringTable.Lookup(1402512764) + beatmapId + StringTable.Lookup(1402496580)
                        + StringTable.Lookup(1402512752) + fileName + StringTable.Lookup(1402496580)
                        + StringTable.Lookup(1402508387) + GetPlayMode() + StringTable.Lookup(1402496580)
                        + StringTable.Lookup(1402512740) + fileHash + StringTable.Lookup(1402496580)
                        + StringTable.Lookup(1402512660) + GC.GetTotalMemory(false);
                    StatsUploader.ReportError(new ExceptionFeedback(e) { Feedback = "Please report this GC exception: " + extraGCInfo }, StringTable.Lookup(1402495593));

                    difficultyCache[i] = new Dictionary<int, double>();
                }
            }

            drainTimeSeconds = sr.ReadInt32();
            lastObjectTime = sr.ReadInt32();
            trackStartOffset = sr.ReadInt32();

            // Timing points come from the cache, so cached beatmaps support BPM and timing lookups
            // without a file parse.
            timingPoints = sr.ReadBList<TimingPoint>();
            beatmapSetId = sr.ReadInt32();
            beatmapId = sr.ReadInt32();
            playCount = sr.ReadInt32();
            rankFenvivik = (Ranks)sr.ReadByte();
            rankCatch = (Ranks)sr.ReadByte();
            rankTaiko = (Ranks)sr.ReadByte();
            rankMania = (Ranks)sr.ReadByte();
            rankChange = sr.ReadInt16();
            sampleVolume = sr.ReadSingle();
            // The stored byte goes through SetPlayMode, so an unknown value becomes Fenvivik.
            SetPlayMode((PlayModes)sr.ReadByte());
            source = sr.ReadString();
            Tags = sr.ReadString();

            onlineRank = sr.ReadInt16();
            serverMessage = sr.ReadString();

            isDownloaded = sr.ReadBoolean();
            rankedDate = sr.ReadDateTime();
            isOsz2Package = sr.ReadBoolean();
            // The stored folder goes through SetFolderName, which cuts a leading songs root.
            SetFolderName(sr.ReadString());

            onlineSizeBytes = sr.ReadInt64();
            DisableSamples = sr.ReadBoolean();
            DisableSkin = sr.ReadBoolean();
            DisableComboColors = sr.ReadBoolean();
            DisableStoryboard = sr.ReadBoolean();
            DisableVideo = sr.ReadBoolean();
            VisualSettingsOverride = sr.ReadBoolean();
            collectionIndex = sr.ReadInt32();
            gameplayFlags = sr.ReadByte();

            // These are not stored, so they are derived: the total object count from the three
            // counters, and hasStream from whether a hash was ever recorded.
            hitObjectCount = hitCircleCount + spinnerCount + sliderCount;
            hasStream = fileHash != null;

            // The cache does not record whether the audio file exists, so the flag starts as true
            // and is cleared only when a package lookup fails.
            SetStoryboardEnabled(true);

            UpdateDisplayNames();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            // WARNING WARNING WARNING
            // Content before Serialisation and content after Deserialisation MUST MATCH.

            sw.Write(Artist);
            sw.Write(ArtistUnicode);
            sw.Write(Title);
            sw.Write(TitleUnicode);
            sw.Write(creator);
            sw.Write(difficultyName);
            sw.Write(audioPath);
            sw.Write(fileHash);
            sw.Write(fileName);
            sw.Write((byte)submissionStatus);
            sw.Write(hitCircleCount);
            sw.Write(sliderCount);
            sw.Write(spinnerCount);
            sw.Write(lastWriteTime);
            sw.Write(DifficultyApproachRate);
            sw.Write(DifficultyCircleSize);
            sw.Write(DifficultyHpDrainRate);
            sw.Write(DifficultyOverall);
            sw.Write(DifficultySliderMultiplier);

            // Writes the tables for indexes 0 to 3 only, matching the four reads in
            // ReadFromStream.
            for (int i = 0; i < 4; i++)
                sw.Write<int, double>(difficultyCache[i]);

            sw.Write(drainTimeSeconds);
            sw.Write(lastObjectTime);
            sw.Write(trackStartOffset);
            sw.Write<TimingPoint>(timingPoints);
            sw.Write(beatmapSetId);
            sw.Write(beatmapId);
            sw.Write(playCount);
            sw.Write((byte)rankFenvivik);
            sw.Write((byte)rankCatch);
            sw.Write((byte)rankTaiko);
            sw.Write((byte)rankMania);
            // rankChange and onlineRank are written as short, so values outside -32768..32767 come
            // back changed; gameplayFlags keeps only its low 8 bits.
            sw.Write((short)rankChange);
            sw.Write(sampleVolume);
            sw.Write((byte)GetPlayMode());
            sw.Write(source);
            sw.Write(Tags);
            sw.Write((short)onlineRank);
            sw.Write(serverMessage);
            sw.Write(isDownloaded);
            sw.Write(rankedDate);
            sw.Write(isOsz2Package);
            sw.Write(folderName);
            sw.Write(onlineSizeBytes);
            sw.Write(DisableSamples);
            sw.Write(DisableSkin);
            sw.Write(DisableComboColors);
            sw.Write(DisableStoryboard);
            sw.Write(DisableVideo);
            sw.Write(VisualSettingsOverride);
            sw.Write(collectionIndex);
            sw.Write((byte)gameplayFlags);
        }

        public int CompareTo(Beatmap other)
        {
            // Orders by file name with string.CompareTo, which compares by culture.
            return this.fileName.CompareTo(other.fileName);
        }

        internal bool HasOnlineRequest()
        {
            return scoresRequest != null;
        }

        internal void RequestOnlineScores(bool fetchTop, bool forceRefetchIfExists, RankingType type, GotOnlineScoresHandler gotScores)
        {
            OnlineRequestState cb = new OnlineRequestState();
            cb.Owner = this;

            // The handler is added before the early return, so a caller joining a request already
            // in flight still gets called when that request completes.
            if (gotScores != null)
                AddOnlineScoresHandler(gotScores);

            if (scoresRequest != null && !forceRefetchIfExists) return;

            // Scores are cleared as soon as a new request starts, so lists built while it runs are
            // empty.
            onlineScores.Clear();

            rankingType = type;
            lastScoresBeatmap = this;

            cb.Mode = GetEffectivePlayMode();
            lastScoresMode = cb.Mode;

            string checksum = string.Empty;
            // The checksum is the package body hash followed by the meta hash, in hex with dashes
            // removed; plain folder beatmaps send it empty.
            if (GetMapPackage() != null)
                checksum = (BitConverter.ToString(GetMapPackage().hash_body) + BitConverter.ToString(GetMapPackage().hash_meta)).Replace(@"-", string.Empty);

            // Debounce delay in milliseconds before sending: 400 by default and 1000 for friends
            // and country rankings.
            int timeout = 400;

            switch (type)
            {
                case RankingType.Friends:
                    timeout = 1000;
                    break;
                case RankingType.Country:
                    timeout = 1000;
                    break;
            }

            // Query built from the top/personal flag, ranking type, file hash, URL-encoded file
            // name, mode, beatmapId, current mods as an int, the checksum, the supporter flag and
            // two values from the config bindings.
            string url = BuildInfo.GetApiEndpoint() +
                                "web/fenvivik-osz2-getscores.php" + @"?us=" + (fetchTop ? "0" : "1") +
                                "&ruleset=" + (int)type + "&hash=" + fileHash +
                                "&file=" + GeneralHelper.UrlEncodeParam(Path.GetFileName(fileName)) +
                                "&mode=" + (int)cb.Mode + "&b=" + beatmapId +
                                "&m=" + (int)(Mods)ModState.CurrentMods +
                                "&checksum=" + checksum
                                + "&supporter=" + (GameBase.IsSupporter ? "1" : "0") +
                                "&display_info=1" + "&username=" + (string)ConfigBindings.LastBeatmapHash + "&password=" + (string)ConfigBindings.ProxyHost;

            cb.Request = new pWebRequest(url);
            cb.Request.Finished += OnScoresResponse;

            // Aborting the previous request and replacing the reference means a delayed Send still
            // waiting for the old request finds it is no longer current and does nothing.
            scoresRequest?.Abort();
            scoresRequest = cb.Request;

            // A forced refresh is scheduled without delay; otherwise the request waits out the
            // timeout and is skipped if a newer one replaced it meanwhile.
            GameBase.Scheduler.AddDelayed(cb.Send, forceRefetchIfExists ? 0 : timeout, false);
        }

        private void OnScoresResponse(pWebRequest ar, Exception e)
        {
            scoresRequest = null;

            // On a transport error only the request reference is cleared; the handlers stay
            // registered and are not invoked.
            if (e != null)
                return;

            submissionPending = false;

            try
            {
                String[] lines = ar.ResponseString.Split('\n');
                onlineScores.Clear();
                if (lines.Length > 0)
                {
                    isWaitingSubmission = false;

                    String[] footerInfo = lines[0].Split('|');

                    // A second field that is not a boolean leaves allowsSubmission false.
                    bool.TryParse(footerInfo[1], out allowsSubmission);

                    // "error" means NotSubmitted and sets submissionPending, "0" means Pending,
                    // and "1" means Unknown and sets isWaitingSubmission. Three more values are
                    // matched against table strings, and any other value counts as Ranked.
                    switch (footerInfo[0])
                    {
                        case @"error":
                            submissionStatus = SubmissionStatus.NotSubmitted;
                            submissionPending = true;
                            break;
                        case @"0":
                            submissionStatus = SubmissionStatus.Pending;
                            break;
                        case @"1":
                            submissionStatus = SubmissionStatus.Unknown;
                            isWaitingSubmission = true;
                            break;
                        case string approvedKey when approvedKey == StringTable.Lookup(1402481822):
                            submissionStatus = SubmissionStatus.Approved;
                            break;
                        case string qualifiedKey when qualifiedKey == StringTable.Lookup(1402507528):
                            submissionStatus = SubmissionStatus.Qualified;
                            break;
                        case string lovedKey when lovedKey == StringTable.Lookup(1402533197):
                            submissionStatus = SubmissionStatus.Loved;
                            break;
                        default:
                            submissionStatus = SubmissionStatus.Ranked;
                            break;
                    }

                    // With more than two header fields, fields 2, 3 and 4 go to beatmapSetId,
                    // beatmapId and onlineScoreCount; a failed TryParse writes 0 into its target.
                    if (footerInfo.Length > 2)
                    {
                        Int32.TryParse(footerInfo[2], out beatmapSetId);
                        Int32.TryParse(footerInfo[3], out beatmapId);
                        Int32.TryParse(footerInfo[4], out onlineScoreCount);
                    }
                }

                if (lines.Length > 1 && lines[1].Length > 0)
                {
                    int newOnlineRank = Int32.Parse(lines[1]);
                    // A changed rank is announced only while a local rank change is pending, and
                    // the pending change is then reset to 0.
                    if (newOnlineRank != onlineRank && rankChange != 0)
                    {
                        NotificationHub.Show(StringTable.Lookup(1402512979) + rankChange + StringTable.Lookup(1402512906) + newOnlineRank + StringTable.Lookup(1402489357), 2000, NotificationStyle.Normal);
                        rankChange = 0;
                    }

                    onlineRank = newOnlineRank;
                    serverMessage = lines[2].Replace('|', '\n');
                    onlineRating = float.Parse(lines[3], GameBase.NumberFormat);
                }

                if (lines.Length > 4)
                {
                    if (lines[4].Length > 0)
                    {
                        personalBest = OnlineScoreParser.Parse(GetEffectivePlayMode(), lines[4], this);
                        // A score's date fills rankedDate only when no ranked date is known yet.
                        if (rankedDate == DateTime.MinValue)
                            rankedDate = personalBest.Date;
                    }
                    else
                        personalBest = null;

                    for (int i = 5; i < lines.Length; i++)
                    {
                        ScoreMatcher matcher = new ScoreMatcher();
                        // The first empty line ends the score list, and any lines after it are
                        // ignored.
                        if (lines[i].Length == 0) break;

                        matcher.Score = OnlineScoreParser.Parse(GetEffectivePlayMode(), lines[i], this);

                        // Entries are matched by player name: an existing one with a positive
                        // Position is kept and the new line is dropped; otherwise the old entry is
                        // replaced.
                        Score existing = onlineScores.Find(matcher.Matches);

                        if (existing != null)
                        {
                            if (existing.Position > 0)
                                continue;

                            onlineScores.Remove(existing);
                        }

                        onlineScores.Add(matcher.Score);
                    }

                    // Sorted by descending TotalScore with a delegate cached in PredicateCache.
                    onlineScores.Sort(PredicateCache.cachedComparison ?? (PredicateCache.cachedComparison = PredicateCache.instance.CompareScores));
                }
            }
            catch
            {
                // Any parse failure shows a notification; fields already assigned keep their new
                // values.
                NotificationHub.Show(StringTable.Lookup(1402512959));
            }

            // Handlers are called later on the game scheduler, not on the thread that finished the
            // request.
            GameBase.Scheduler.Add(OnOnlineScoresReceived, false);
        }

        internal void AddOnlineScoresHandler(GotOnlineScoresHandler delgot)
        {
            gotOnlineScores += delgot;
        }

        internal void RemoveOnlineScoresHandler(GotOnlineScoresHandler delgot)
        {
            gotOnlineScores -= delgot;
        }

        internal void CancelOnlineRequests()
        {
            scoresRequest?.Abort();

            scoresRequest = null;
            // Handlers are dropped without being called, so callers waiting on this request get no
            // callback.
            gotOnlineScores = null;
        }

        internal void UpdateDisplayNames()
        {
            // Example: Artist "A", Title "T", difficulty "Hard" and source "S" give displayTitle
            // "A - T", displayName "A - T (Hard)", and a fullDisplayName of "S", then "A" between
            // two table segments, then " - T (Hard)".
            string bFreetext = Artist;

            string bGuest = difficultyName.Length > 0 ? " (" + difficultyName + ")" : string.Empty;

            if (Artist.Length > 0)
            {
                displayTitle = bFreetext + @" - " + Title;

                bFreetext = source.Length > 0 ? source + StringTable.Lookup(1402501388) + Artist + StringTable.Lookup(1402495006) : Artist;

                displayName = displayTitle + bGuest;

                fullDisplayName = bFreetext + @" - " + Title + bGuest;
            }
            else if (Title.Length > 0)
            {
                displayTitle = Title;
                displayName = Title + bGuest;
                fullDisplayName = displayName;
            }
            else
            {
                displayTitle = Path.GetFileName(fileName);
                displayName = displayTitle;
                fullDisplayName = displayName;
            }

            // The short name uses the title and difficulty, or the file name only when there is no
            // title.
            if (Title.Length > 0)
                shortDisplayName = Title + bGuest;
            else
                shortDisplayName = Path.GetFileName(fileName);
        }

        internal void ShowSetIdNotification()
        {
            GameBase.ShowMessage(string.Format(LocalisedStrings.PathG, beatmapSetId), null);
        }

        internal void ShowRankNotification()
        {
            GameBase.ShowMessage(string.Format(LocalisedStrings.PathD, playCount), null);
        }

        internal void ShowPlayNotification()
        {
            GameBase.ShowMessage(string.Format(LocalisedStrings.PathC, playCount), null);
        }

        internal void OpenFolder()
        {
            GameBase.SelectFile(GetFolderPath());
        }

        internal void RenameAndRelink()
        {
            try
            {
                // The file with a .lock suffix is copied over the beatmap file and then deleted;
                // any failure is swallowed by the catch below.
                string fileLocation = Path.Combine(GetFolderPath(), fileName);

                File.Copy(fileLocation + @".lock", fileLocation, true);
                File.Delete(fileLocation + @".lock");

                // The old hash is captured first because LoadFromFile updates fileHash through
                // CheckHashChanges.
                string previousHash = fileHash;

                List<string> infoIds = ResourceCache2.GetInfoMarkerIds(previousHash);

                LoadFromFile();

                // Each resource marker group is merged under the old hash and pinned to the new
                // one so it follows the changed file.
                if (infoIds != null && infoIds.Count > 0)
                {
                    foreach (string id in infoIds)
                    {
                        ResourceCache2.MergeInfoMarkers(id, previousHash);
                        ResourceCache2.PinInfoMarkers(id, fileHash);
                    }
                }

                // The reloaded contents may differ, so every cached star rating is discarded, and
                // a beatmap tree that is showing refetches its markers.
                ClearDifficultyCache();

                if (GameBase.InactiveMode is BeatmapTreeComponent)
                    ((BeatmapTreeComponent)GameBase.InactiveMode).WipeBeatmapMarkersAndRefetch(this, WorkItemPriority.Normal);
            }
            catch
            {
                //silently error out, no transaction was made so user didn't save anyway.
            }
        }

        public override string ToString()
        {
            return displayName;
        }

        internal void ResetRanks()
        {
            rankCatch = rankTaiko = rankFenvivik = rankMania = Ranks.N;
        }

        internal bool HasLocalFile(string file)
        {
            // A local copy counts only in the editor and only when the local folder still exists.
            return IsEditorActive() && GetLocalFolder() != null && File.Exists(Path.Combine(GetLocalFolder(), file));
        }

        internal Stream GetFileStream()
        {
            if (!IsStoryboardEnabled())
                return null;

            // Reads the file named by audioPath from the folder when there is no package, or from
            // the local copy when one exists in the editor; otherwise it reads the package entry.
            if ((GetMapPackage() == null) || (HasLocalFile(audioPath)))
                return OpenFileStream(audioPath);

            Stream Reader = GetMapPackage().GetFile(audioPath);

            if (Reader == null)
            {
                // A missing package entry clears the flag, so later calls return null without
                // touching the package.
                SetStoryboardEnabled(false);
                return null;
            }

            return Reader;
        }

        internal byte[] GetFileBytes()
        {
            if (!IsStoryboardEnabled())
                return null;

            if ((GetMapPackage() == null) || (HasLocalFile(audioPath)))
                return ReadFileBytes(audioPath);

            using (Stream Reader = GetMapPackage().GetFile(audioPath))
            {
                if (Reader == null)
                {
                    SetStoryboardEnabled(false);
                    return null;
                }

                // The whole entry is read into one buffer sized from the stream's Length.
                byte[] buffer = new byte[Reader.Length];
                Reader.Read(buffer, 0, buffer.Length);
                Reader.Close();

                return buffer;
            }
        }

        internal Stream OpenMainStream()
        {
            return OpenFileStream(fileName);
        }

        internal Stream OpenFileStream(string file)
        {
            try
            {
                // Plain folder: a missing file gives null instead of an exception. Package: an
                // editor-side local copy wins over the package entry.
                if (GetMapPackage() == null)
                {
                    file = Path.Combine(GetFolderPath(), file);

                    if (!File.Exists(file)) return null;

                    return File.OpenRead(file);
                }

                if (HasLocalFile(file))
                    return File.OpenRead(Path.Combine(GetLocalFolder(), file));

                return GetMapPackage().GetFile(file);
            }
            catch (Exception e)
            {
                // Failures are logged with the file name and reported as null, so callers only
                // test for null.
                Logger.Log(file + $" exception in GetFilesource():\n{e}", LoggingTarget.Runtime, LogLevel.Error);
                return null;
            }
        }

        internal byte[] ReadFileBytes(string name)
        {
            byte[] buffer = null;

            // For a package the read happens under the package lock; if the lock cannot be taken,
            // null is returned without reading.
            if (GetMapPackage() != null && !GetMapPackage().AcquireLock(1, false))
                return null;

            try
            {
                // OpenFileStream returns null for a missing file, in which case null is returned
                // and nothing is read.
                using (Stream Reader = OpenFileStream(name))
                {
                    if (Reader != null)
                    {
                        buffer = new byte[Reader.Length];
                        Reader.Read(buffer, 0, buffer.Length);
                        Reader.Close();
                    }
                }
            }
            finally
            {
                // Released in finally so an exception while reading does not leave the package
                // locked.
                if (GetMapPackage() != null)
                {
                    GetMapPackage().Unlock();
                }
            }

            return buffer;
        }

        internal void ClosePackageForFolder()
        {
            // Writes this folder into a package at the folder path plus the table suffix,
            // replacing the folder, and then closes the result.
            Osz2Factory.CloseMapPackage(CreateMapPackage(Path.Combine(BeatmapManager.currentFolder, folderName + StringTable.Lookup(1402500700)), true));
        }

        /// <summary>
        /// Prepares the beatmap for export externally.
        /// </summary>
        /// <returns>The package.</returns>
        /// <param name="outPackagePath">The package path.</param>
        /// <param name="changeBeatmap">If set to <c>true</c> change beatmap.</param>
        internal MapPackage CreateMapPackage(string outPackagePath, bool changeBeatmap)
        {
            PackageWriter writer = new PackageWriter();
            writer.Owner = this;
            writer.DeleteExisting = changeBeatmap;
            writer.TargetPath = outPackagePath;

            // A non-positive id is stored as -1 and written to the package metadata as "-1".
            if (beatmapId <= 0)
                beatmapId = -1;

            if (isOsz2Package)
                return null;

            try
            {
                // The folder watcher is paused while files move and is re-enabled in finally on
                // every exit path.
                BeatmapManager.beatmapWatcher.EnableRaisingEvents = false;

                // An existing target that cannot be deleted aborts the export and logs the reason.
                if (!GeneralHelper.FileDelete(writer.TargetPath))
                {
                    Logger.Log(@"fenvivik! is unable to export an altered beatmap as there is another compressed beatmap of the same name in the way. (check Explorer for a dir with the same name)", LoggingTarget.Runtime, LogLevel.Error);
                    return null;
                }

                writer.Package = Osz2Factory.TryOpen(writer.TargetPath, true, false);

                if (writer.Package == null)
                    return null;

                // Waits for the package lock with a limit of 50 and gives up with null if it
                // cannot be taken.
                if (!writer.Package.AcquireLock(50, false))
                    return null;

                try
                {
                    writer.Package.AddDirectory(GetFolderPath(), true);

                    writer.Package.AddMetadata(MapMetaType.SetID, System.Convert.ToString(beatmapId));
                    writer.Package.AddMetadata(MapMetaType.Artist, Artist);
                    writer.Package.AddMetadata(MapMetaType.Creator, creator);
                    writer.Package.AddMetadata(MapMetaType.Source, source);
                    writer.Package.AddMetadata(MapMetaType.Title, Title);
                    writer.Package.AddMetadata(MapMetaType.TitleUnicode, TitleUnicode);
                    writer.Package.AddMetadata(MapMetaType.ArtistUnicode, ArtistUnicode);
                    writer.Package.AddMetadata(MapMetaType.Tags, Tags);
                }
                catch
                {
                    writer.Package.Close();
                    return null;
                }

                // Captured before relinking because Relink rewrites folderName for each beatmap in
                // this folder, possibly including this one.
                string oFullPath = GetFolderPath();

                // Every loaded non-package beatmap sharing this folder is pointed at the new
                // package path and handle.
                BeatmapManager.loadedBeatmaps.FindAll(writer.IsInFolder).ForEach(writer.Relink);

                writer.Package.Save(false);

                // The source folder is deleted only when replacing was requested and the path does
                // not end with the songs root, so the root itself is never removed.
                if (!GetFolderPath().EndsWith(BeatmapManager.currentFolder) && writer.DeleteExisting)
                {
                    TimingHelper.ExportSnapshotLabels();
                    Directory.Delete(oFullPath, true);
                }
            }
            finally
            {
                BeatmapManager.beatmapWatcher.EnableRaisingEvents = true;
            }

            return writer.Package;
        }

        internal bool TryMoveFile(string oldFile, string newFile)
        {
            if (oldFile == newFile)
                return true;

            // Renaming inside a package is not supported and reports false; an exception during
            // the move also reports false.
            if (isOsz2Package)
                return false;

            try
            {
                return GeneralHelper.FileMove(Path.Combine(GetFolderPath(), oldFile), Path.Combine(GetFolderPath(), newFile), true);
            }
            catch
            {
                return false;
            }
        }

        internal void DeleteFileEntry(string filename)
        {
            // Package entries are removed and the package is saved at once; plain files go to the
            // recycle bin.
            if (isOsz2Package)
            {
                GetMapPackage().RemoveFile(filename);
                GetMapPackage().Save();
                return;
            }

            RecycleBin.SendSilent(Path.Combine(GetFolderPath(), filename));
        }

        internal void CheckHashChanges()
        {
            // MD5 of the current file bytes, compared with the stored hash; when they are equal
            // nothing else happens.
            string newHash = CryptoHelper.GetMd5String(ReadFileBytes(fileName));

            if (newHash == fileHash)
                return;

            // The cache update runs while fileHash still holds the old value, and its result
            // decides whether the cache entry is reassigned afterwards.
            bool forceUpdateCache = BeatmapManager.UpdateBeatmapCache(this);

            List<string> infoIds = ResourceCache2.GetInfoMarkerIds(fileHash);

            if (infoIds != null && infoIds.Count > 0)
            {
                // Marker groups stored under the old hash are merged and pinned to the new hash
                // before fileHash changes.
                foreach (string id in infoIds)
                {
                    ResourceCache2.MergeInfoMarkers(id, fileHash);
                    ResourceCache2.PinInfoMarkers(id, newHash);
                }
            }

            fileHash = newHash;

            if (forceUpdateCache)
                BeatmapManager.AssignBeatmapCache(this);
        }

        internal void ResetFenvivikStarCache()
        {
            fenvivikStarCache = 0;
        }

        internal bool FileExists2(string file)
        {
            // An empty or null name never exists. A package beatmap checks the package first and
            // then the local copy.
            if (string.IsNullOrEmpty(file))
                return false;

            if (GetMapPackage() == null)
                return File.Exists(Path.Combine(GetFolderPath(), file));

            return GetMapPackage().FileExists(file) || HasLocalFile(file);
        }

        internal void EnsureMapPackage()
        {
            // Throws when no package can be opened; otherwise it asks the main game to reload all
            // packages.
            if (GetMapPackage() == null)
                throw new Exception(StringTable.Lookup(1402513280));

            MainGame.ReloadPackages();
        }

        internal string EnsureLocalFolder()
        {
            // Plain folder beatmaps have no local folder, so null is returned.
            if (!isOsz2Package)
                return null;

            string folder = GetLocalFolder();

            // Without a known folder the same path as in LoadFromFile is built, then created if
            // missing and stored.
            if (folder == null)
                folder = Path.Combine(FenvivikMain.GetExecutableDirectory(), StringTable.Lookup(1402496359), StringTable.Lookup(1402512092), GeneralHelper.WindowsFilenameStrip(beatmapId + @" - " + Title));

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            SetLocalFolder(folder);
            return GetLocalFolder();
        }

        internal string ExtractFile(string file, bool overwrite)
        {
            // The file is read before any folder is created, so a missing entry leaves the disk
            // untouched and returns null.
            byte[] data = ReadFileBytes(file);

            if (data == null)
                return null;

            EnsureLocalFolder();

            string target = Path.Combine(GetLocalFolder(), file);

            // A name that resolves outside the local folder, such as "..\x", is rejected with
            // null.
            if (!IsWithinFolder(GetLocalFolder(), target))
                return null;

            // An existing file is kept unless overwrite is set, and its path is returned as if
            // extracted.
            if (File.Exists(target) && !overwrite)
                return target;

            try
            {
                File.WriteAllBytes(target, data);
            }
            catch
            {
                return null;
            }

            return target;
        }

        internal bool CopyContentsToLocal(CopyColissionMode mode, bool skipMissing)
        {
            bool success = true;

            EnsureLocalFolder();

            // The whole copy runs under the package lock, with a limit of 100; if the lock cannot
            // be taken, nothing is copied and false is returned.
            if (!GetMapPackage().AcquireLock(100, false))
                return false;

            try
            {
                foreach (fenvivik_common.Libraries.Osz2.FileInfo packageFile in GetMapPackage().GetFileInfo())
                {
                    string filename = packageFile.Filename;

                    // Video and music entries are skipped unless the session is ready and creator
                    // equals the current user name; every other entry is copied.
                    if (!(!MapPackage.IsVideoFile(filename) && !MapPackage.IsMusicFile(filename) || BanchoSession.IsReady && creator == GameBase.User.GetUsername()))
                        continue;

                    string target = Path.Combine(GetLocalFolder(), filename);

                    // Entries that resolve outside the local folder are skipped.
                    if (!IsWithinFolder(GetLocalFolder(), target))
                        continue;

                    string directory = Path.GetDirectoryName(target);

                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    if (File.Exists(target))
                    {
                        DateTime localWriteTime = File.GetLastWriteTimeUtc(target);
                        System.IO.FileInfo localFile = new System.IO.FileInfo(target);

                        long localTime = 0;
                        long packageTime = 0;

                        try
                        {
                            localTime = localWriteTime.ToFileTime();
                            packageTime = packageFile.ModifiedTime.ToFileTime();
                        }
                        catch
                        {
                        }

                        // A local file counts as current when the write times differ by less than
                        // 200000000 file-time ticks, which is 20 s at 100 ns per tick, and its
                        // length is 4 less than the package entry's.
                        if (Math.Abs(packageTime - localTime) < 200000000L && localFile.Length == packageFile.Length - 4)
                            continue;

                        // Ignore skips the file and Overwrite falls through to the copy.
                        // OverwriteIfNewer copies unless the package entry is older. Ask lets the
                        // dialog decide.
                        switch (mode)
                        {
                            case CopyColissionMode.Ignore:
                                continue;
                            case CopyColissionMode.Ask:
                                using (FileColissionDialog dialog = new FileColissionDialog(target, (int)localFile.Length, localFile.LastWriteTime, Path.Combine(GetFolderPath(), filename), packageFile.Length, packageFile.ModifiedTime.ToLocalTime()))
                                {
                                    if (dialog.ShowDialog(GameBase.Form) == DialogResult.Ignore)
                                        continue;

                                    switch (dialog.Result)
                                    {
                                        case FileColissionDialog.DialogOption.No:
                                            continue;
                                        // The all-files answers change mode for every remaining
                                        // entry of this call.
                                        case FileColissionDialog.DialogOption.NoToAll:
                                            mode = CopyColissionMode.Ignore;
                                            continue;
                                        case FileColissionDialog.DialogOption.YesToAll:
                                            mode = CopyColissionMode.Overwrite;
                                            break;
                                    }
                                }
                                break;
                            case CopyColissionMode.OverwriteIfNewer:
                                if (packageFile.ModifiedTime < localWriteTime)
                                    continue;
                                break;
                        }
                    }
                    else if (skipMissing)
                        continue;

                    // The entry is copied in one buffer the size of its length, with
                    // write-through, or as an empty file when it has no bytes.
                    using (Stream sourceStream = GetMapPackage().GetFile(filename))
                    {
                        if (sourceStream.Length == 0)
                            File.WriteAllBytes(target, new byte[0]);
                        else
                        {
                            using (FileStream targetStream = File.Create(target, (int)sourceStream.Length, FileOptions.WriteThrough))
                            {
                                byte[] buffer = new byte[sourceStream.Length];
                                sourceStream.Read(buffer, 0, buffer.Length);
                                targetStream.Write(buffer, 0, buffer.Length);
                                targetStream.Flush();
                            }
                        }
                    }

                    try
                    {
                        // Local timestamps are set to the package's, so the next comparison above
                        // finds the copy current; failures here are ignored.
                        File.SetCreationTimeUtc(target, packageFile.CreationTime);
                        File.SetLastWriteTimeUtc(target, packageFile.ModifiedTime);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                GetMapPackage().Unlock();
            }

            return success;
        }

        internal void ClosePackage()
        {
            // packageOpened is left set, so the next GetMapPackage call opens the package again.
            Osz2Factory.CloseMapPackage(mapPackage);
            mapPackage = null;
        }

        private static bool IsWithinFolder(string folder, string target)
        {
            // A trailing separator is added so that a folder like "C:\a\b" does not match
            // "C:\a\bc\x"; the comparison ignores case.
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(target).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        internal string GetDisplayTitle()
        {
            // The Unicode title is used only when ConfigBindings.EnableFrameStabilizer is on and a
            // Unicode title exists.
            if ((bool)ConfigBindings.EnableFrameStabilizer && !string.IsNullOrEmpty(TitleUnicode))
                return TitleUnicode;
            return Title;
        }

        internal string GetDisplayArtist()
        {
            if ((bool)ConfigBindings.EnableFrameStabilizer && !string.IsNullOrEmpty(ArtistUnicode))
                return ArtistUnicode;
            return Artist;
        }

        internal string GetUnicodeArtistTitle()
        {
            // Both Unicode fields must be present; otherwise the precomputed displayTitle is
            // returned.
            if ((bool)ConfigBindings.EnableFrameStabilizer && !string.IsNullOrEmpty(ArtistUnicode) && !string.IsNullOrEmpty(TitleUnicode))
                return ArtistUnicode + @" - " + TitleUnicode;
            return displayTitle;
        }

        internal string GetFullDisplayName()
        {
            // Builds the Unicode version of fullDisplayName with the same source wrapping and
            // difficulty suffix that UpdateDisplayNames uses.
            if ((bool)ConfigBindings.EnableFrameStabilizer && !string.IsNullOrEmpty(ArtistUnicode) && !string.IsNullOrEmpty(TitleUnicode))
                return (source.Length > 0 ? source + StringTable.Lookup(1402501388) + ArtistUnicode + StringTable.Lookup(1402495006) : ArtistUnicode) + @" - " + TitleUnicode + (difficultyName.Length > 0 ? " (" + difficultyName + ")" : string.Empty);
            return fullDisplayName;
        }

        private void OnOnlineScoresReceived()
        {
            // Handlers fire once and are cleared, so each request notifies only the handlers
            // registered for it.
            gotOnlineScores?.Invoke(this);
            gotOnlineScores = null;
        }

        [Serializable]
        private sealed partial class PredicateCache
        {
            /// <summary>
            /// Delegates created on first use and reused afterwards, so FindAll and Sort do not
            /// build a new delegate each time.
            /// </summary>
            public static Predicate<TimingPoint> cachedPredicate;
            public static Comparison<Score> cachedComparison;
            public static readonly PredicateCache instance = new PredicateCache();
        }

        private sealed partial class DifficultyJob
        {
            /// <summary>
            /// Captured state for one background calculation: the beatmap, the mode to compute and
            /// the callback to run afterwards.
            /// </summary>
            public Beatmap Source;
            public PlayModes TargetMode;
            public VoidDelegate Completed;
        }

        private sealed class DifficultyBatch
        {
            public Dictionary<int, double> Difficulties;
            public DifficultyJob Job;
            public VoidDelegate Callback;
        }

        private sealed partial class ScoreMatcher
        {
            public Score Score;
        }

        private sealed partial class PackageWriter
        {
            public Beatmap Owner;
            public bool DeleteExisting;
            public string TargetPath;
            public MapPackage Package;
        }

        internal sealed class BeatmapFileComparer : IComparer<Beatmap>
        {
            public int Compare(Beatmap x, Beatmap y)
            {
                // Beatmaps without a hash sort after those with one; two null hashes compare
                // equal, and hashes compare as strings.
                if (x.fileHash == null)
                {
                    if (y.fileHash == null)
                        return 0;
                    return 1;
                }

                if (y.fileHash == null)
                    return -1;

                return x.fileHash.CompareTo(y.fileHash);
            }
        }

        private sealed partial class OnlineRequestState
        {
            /// <summary>
            /// State for one delayed score request, checked by Send against the beatmap's current
            /// request.
            /// </summary>
            public pWebRequest Request;
            public Beatmap Owner;
            public PlayModes Mode;
        }

        /// <summary>
        /// Converts between approach rate and approach time in milliseconds and applies speed
        /// changes through the time domain.
        /// </summary>
        public static class ARConverter
        {
            /// <summary>
            /// Clamps the specified number between a minimum and a maximum range.
            /// </summary>
            /// <param name="value">The number to be clamped.</param>
            /// <param name="min">The lower bound of the range.</param>
            /// <param name="max">The upper bound of the range.</param>
            /// <returns>The clamped number</returns>
            public static double Clamp(double value, double min, double max)
            {
                if (value < min)
                {
                    return min;
                }

                if (value > max)
                {
                    return max;
                }

                return value;
            }

            /// <summary>
            /// Converts the given AR value into its equivalent time in milliseconds.
            /// </summary>
            /// <param name="ar">The AR value to be converted.</param>
            /// <returns>The equivalent time in milliseconds</returns>
            public static double ARToMs(double ar)
            {
                // AR is clamped to 0..11. Below 5 each point takes 120 ms off 1800, and above 5
                // each point takes 150 ms off 1200: AR 0 → 1800, AR 5 → 1200, AR 9 → 600, AR 11 →
                // 300.
                ar = Clamp(ar, 0.0d, 11.0d);
                if (ar <= 5.0d)
                {
                    return 1800.0d - 120.0d * ar;
                }
                else
                {
                    return 1200.0d - 150.0d * (ar - 5.0d);
                }
            }

            /// <summary>
            /// Converts the given time in milliseconds into its equivalent AR value.
            /// </summary>
            /// <param name="ms">The time in milliseconds to be converted.</param>
            /// <returns>The equivalent AR value</returns>
            public static double MsToAR(double ms)
            {
                // The inverse of ARToMs without clamping, so times under 300 ms give AR above 11.
                if (ms >= 1200.0d)
                {
                    return (1800.0d - ms) / 120.0d;
                }
                else
                {
                    return 5.0d + (1200.0d - ms) / 150.0d;
                }
            }

            /// <summary>
            /// Converts the specified AR value to a new value based on the player rate or multiplier settings.
            /// </summary>
            /// <param name="ar">The AR value to be converted.</param>
            /// <param name="timeScale">The time scaling factor to be applied.</param>
            /// <param name="rate">The player rate setting, if any.</param>
            /// <param name="mult">The multiplier to be applied, if any.</param>
            /// <returns>An ARResult object containing the converted AR value and the corresponding time in milliseconds.</returns>
            public static ARResult ApplyMod(double ar, double timeScale = 1.0d, double? rate = null, double? mult = null)
            {
                double ms = ARToMs(ar);
                if (rate != null)
                {
                    // rate is a percentage and replaces timeScale when given: AR 9 at rate 150
                    // gives 600 / 1.5 = 400 ms, which is AR 10.33. mult divides the time further.
                    ms /= (rate.Value / 100.0);
                }
                else
                {
                    ms *= timeScale;
                }

                if (mult != null)
                {
                    ms /= mult.Value;
                }

                double resultAR = MsToAR(ms);

                // Round the AR value to 2 decimal places
                resultAR = Math.Round(resultAR, 2);

                return new ARResult
                {
                    AR = resultAR,
                    TimeInMs = ms
                };
            }

            /// <summary>
            /// Calculates the double-time AR value for a song.
            /// </summary>
            /// <param name="ar">The AR value of the song.</param>
            /// <param name="mult">The multiplier for the song, if any.</param>
            /// <param name="rate">The rate multiplier for the song, if any.</param>
            /// <returns>The double-time AR value of the song.</returns>
            public static ARResult CalculateDoubleTimeAR(double ar, double? rate = null, double? mult = null)
            {
                // Scales the time by 2/3: AR 9 becomes 600 × 2/3 = 400 ms, which is 5 + 800/150 ≈
                // 10.33.
                return ApplyMod(ar, 2.0 / 3.0, rate, mult);
            }

            /// <summary>
            /// Calculates the half-time AR value for a song.
            /// </summary>
            /// <param name="ar">The AR value of the song.</param>
            /// <param name="mult">The multiplier for the song, if any.</param>
            /// <param name="rate">The rate multiplier for the song, if any.</param>
            /// <returns>The half-time AR value of the song.</returns>
            public static ARResult CalculateHalfTimeAR(double ar, double? rate = null, double? mult = null)
            {
                // Scales the time by 4/3: AR 9 becomes 800 ms, which is 5 + 400/150 ≈ 7.67.
                return ApplyMod(ar, 1 / 0.75, rate, mult);
            }

            /// <summary>
            /// Calculates the AR value of a song without applying any mods or multipliers.
            /// </summary>
            /// <param name="ar">The AR value of the song.</param>
            /// <param name="mult">The multiplier for the song, if any.</param>
            /// <param name="rate">The rate multiplier for the song, if any.</param>
            /// <returns>The AR value of the song with no mods or multipliers applied.</returns>
            public static ARResult CalculateNoModAR(double ar, double? rate = null, double? mult = null)
            {
                return ApplyMod(ar, 1.0, rate, mult);
            }
        }

        public class ARResult
        {
            private double ar;
            private double timeInMs;

            public double AR
            {
                get { return ar; }
                set { ar = value; }
            }

            public double TimeInMs
            {
                get { return timeInMs; }
                set { timeInMs = value; }
            }
        }

        public class ODResult
        {
            private double hitWindow300;
            private double hitWindow100;
            private double hitWindow50;
            private double odNumber;

            public double HitWindow300
            {
                get { return hitWindow300; }
                set { hitWindow300 = value; }
            }

            public double HitWindow100
            {
                get { return hitWindow100; }
                set { hitWindow100 = value; }
            }

            public double HitWindow50
            {
                get { return hitWindow50; }
                set { hitWindow50 = value; }
            }

            public double ODNumber
            {
                get { return odNumber; }
                set { odNumber = value; }
            }
        }

        /// <summary>
        /// Initial behaviour of CopyContentsToLocal when a local file already exists and differs
        /// from the package entry.
        /// </summary>
        public enum CopyColissionMode
        {
            Ask,
            Overwrite,
            OverwriteIfNewer,
            Ignore
        }
    

        private sealed partial class PredicateCache
        {
            /// <summary>
            /// A timing point counts as inherited exactly when it is not a timing change.
            /// </summary>
            internal bool IsInherited(TimingPoint tp) => !tp.IsTimingChange();

            /// <summary>
            /// Compares b to a, so the sort orders scores from highest to lowest total.
            /// </summary>
            internal int CompareScores(Score a, Score b) => b.TotalScore.CompareTo(a.TotalScore);
        }

        private sealed partial class DifficultyJob
        {
            internal void Run()
            {
                // Runs on the pool thread: computes every mod combination for the target mode,
                // merges it into the cache, and then sets the flag under the beatmap's lock.
                Source.CacheDifficulties(TargetMode, Source.ComputeDifficultiesTomStars(TargetMode));
                lock (Source)
                    Source.difficultyComputed = true;
                Completed?.Invoke();
            }
        }

        private sealed partial class ScoreMatcher
        {
            /// <summary>
            /// Two scores match when their player names are equal strings.
            /// </summary>
            internal bool Matches(Score other) => other.PlayerName == Score.PlayerName;
        }

        private sealed partial class PackageWriter
        {
            /// <summary>
            /// Matches beatmaps that are still in plain folders and share the owner's folder name.
            /// </summary>
            internal bool IsInFolder(Beatmap b) => !b.isOsz2Package && b.folderName == Owner.folderName;

            internal void Relink(Beatmap b)
            {
                // The new package path goes through SetFolderName, so it is stored relative to the
                // songs root like any other folder.
                b.SetFolderName(TargetPath);
                b.SetMapPackage(Package);
            }
        }

        private sealed partial class OnlineRequestState
        {
            internal void Send()
            {
                // A request that has been replaced or cancelled since it was scheduled is never
                // performed.
                if (Owner.scoresRequest == Request)
                    Request.Perform();
            }
        }
    }
}
