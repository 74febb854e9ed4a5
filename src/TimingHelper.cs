/*
 * Owns the single music track for the active beatmap, answers time, beat and kiai queries from
 * that beatmap's timing points, and loads and plays sound samples through BASS. Play disposes any
 * previous track through ExportSnapshotLabels, sets activeBeatmap and opens the new audio; every
 * timing query and beatmap-folder sample lookup then reads activeBeatmap, and Reset clears it
 * along with the selection and the rate. Track loudness is Volume times the MusicVolume setting,
 * reapplied on each change once WatchVolumes has subscribed; samples scale by EffectsVolume or
 * HitsoundEditVolume instead. Sample handles are cached per name and source in a dictionary
 * guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using Un4seen.Bass;

/// <summary>
/// The music track, the beat clock over the active beatmap's timing points, and samples.
/// </summary>
internal static class TimingHelper
{
    internal delegate void RateChangedHandler(float rate);

    internal static BassAudioStream AudioTrack;
    static Beatmap activeBeatmap;
    /// <summary>
    /// Only added to and removed from, each time under a lock on the list itself.
    /// </summary>
    static readonly List<BassAudioStream> streams = new List<BassAudioStream>();
    /// <summary>
    /// Cleared by Reset and ResetTiming, and handed out by reference through
    /// GetSelectedTimingPoints.
    /// </summary>
    static readonly List<TimingPoint> selectedTimingPoints = new List<TimingPoint>();
    /// <summary>
    /// The key is the name, a bar and the numeric source; the value is a BASS sample handle, with 0
    /// stored for files not found.
    /// </summary>
    static readonly Dictionary<string, int> samples = new Dictionary<string, int>();
    static RateChangedHandler rateChanged;
    static CustomSet customSet;
    /// <summary>
    /// 1 is normal speed; it is passed to the track multiplied by 100, and it persists across
    /// tracks until Reset.
    /// </summary>
    static float rate = 1f;

    internal static HitObjectItem CurrentSampleSet;
    /// <summary>
    /// Percent; multiplied with MusicVolume to give the track's volume.
    /// </summary>
    internal static BindableInt Volume = new BindableInt(100);
    internal static BindableInt HitsoundEditVolume = new BindableInt(100);
    internal static BindableInt MusicVolume => ConfigBindings.MusicVolume;
    internal static BindableInt MasterVolume => ConfigBindings.MasterVolume;
    internal static BindableInt EffectsVolume => ConfigBindings.EffectsVolume;
    internal static bool IsSuspended;
    internal static int ActiveBeatmapIndex;
    internal static int BeatmapOpenedIndex;
    internal static EditStage CurrentState;
    internal static string TagTitle = string.Empty;
    internal static string TagArtist = string.Empty;

    static TimingHelper()
    {
        // Volume changes apply at once; the config-bound volumes are hooked only in WatchVolumes.
        Volume.ValueChanged += (s, e) => ApplyVolume();
    }

    /// <summary>Applies the saved volume settings as the config loads them, and each change to them.</summary>
    internal static void WatchVolumes()
    {
        // Call this once, since each call adds another subscription.
        MusicVolume.ValueChanged += (s, e) => ApplyVolume();
        MasterVolume.ValueChanged += (s, e) => Bass.BASS_SetVolume(MasterVolume.Value / 100f);
        // Applies the current values immediately instead of waiting for the next change.
        Bass.BASS_SetVolume(MasterVolume.Value / 100f);
        ApplyVolume();
    }

    #region Track
    internal static void Register(BassAudioStream stream)
    {
        lock (streams) streams.Add(stream);
    }

    internal static void Unregister(BassAudioStream stream)
    {
        lock (streams) streams.Remove(stream);
    }

    internal static Beatmap GetActiveBeatmap() => activeBeatmap;

    /// <summary>
    /// Example: Volume 80 and MusicVolume 50 give 0.4; without a track nothing happens.
    /// </summary>
    static void ApplyVolume() => AudioTrack?.SetVolume(Volume.Value / 100f * MusicVolume.Value / 100f);

    /// <summary>Loads the beatmap's audio and plays it; toggle pauses/resumes when it is already loaded.</summary>
    internal static bool Play(Beatmap beatmap, bool honorOffset, bool toggle, bool setFirstPlayedTime, bool original = false)
    {
        if (beatmap == null)
            return false;
        // The same beatmap is already loaded, so the track and its position are kept and only
        // pause, resume or play changes.
        if (AudioTrack != null && activeBeatmap == beatmap && AudioTrack.Beatmap == beatmap)
        {
            if (toggle)
                TogglePause();
            else if (!AudioTrack.IsPlaying())
                AudioTrack.Play(false);
            return true;
        }
        // The previous track is disposed before the new file is opened.
        ExportSnapshotLabels();
        activeBeatmap = beatmap;
        // Set before the file opens, so a failed load leaves this beatmap active with no track.
        CurrentSampleSet = beatmap.sampleSet;
        Stream s = beatmap.GetFileStream();
        if (s == null)
            return false;
        try
        {
            AudioTrack = new BassAudioStream(s);
        }
        catch (Exception)
        {
            // The stream is disposed here only on failure; on success it is handed to the track.
            s.Dispose();
            return false;
        }
        AudioTrack.Beatmap = beatmap;
        ApplyVolume();
        // A new track starts at its own default speed, so the stored rate is reapplied.
        AudioTrack.SetRate(rate * 100);
        // With honorOffset the track first seeks to the beatmap's start offset (clamped to its
        // length), and Play below gets false; otherwise it gets true.
        if (honorOffset && beatmap.trackStartOffset > 0)
            Seek(beatmap.trackStartOffset);
        AudioTrack.Play(!honorOffset || beatmap.trackStartOffset <= 0);
        return true;
    }

    /// <summary>Frees the track so its file can be moved or deleted.</summary>
    internal static void ExportSnapshotLabels()
    {
        // Safe to call with no track loaded.
        if (AudioTrack == null) return;
        AudioTrack.Dispose();
        AudioTrack = null;
    }

    internal static void Reset()
    {
        // The rate is reset directly, so rateChanged handlers are not told.
        ExportSnapshotLabels();
        activeBeatmap = null;
        selectedTimingPoints.Clear();
        rate = 1f;
    }

    internal static void ResetTiming() => selectedTimingPoints.Clear();

    /// <summary>
    /// The song's time; in a play, the time of its latest input frame, so a replay is judged at the
    /// times its play was.
    /// </summary>
    internal static int CurrentTime => InputState.ReplayFrameReady ? InputState.currentFrame.time : AudioTime;

    /// <summary>
    /// Zero without a track.
    /// </summary>
    internal static int AudioTime => AudioTrack == null ? 0 : (int)AudioTrack.GetPosition();

    /// <summary>
    /// The length is read from the track's Offset, and is zero without a track.
    /// </summary>
    internal static int GetLength() => AudioTrack == null ? 0 : (int)AudioTrack.Offset;

    /// <summary>
    /// Integer percent: 30000 of 120000 gives 25; nothing clamps it if CurrentTime falls outside
    /// the track.
    /// </summary>
    internal static int Progress => GetLength() > 0 ? CurrentTime * 100 / GetLength() : 0;

    /// <summary>
    /// A track that is neither playing nor paused reports Stopped.
    /// </summary>
    internal static AudioStatus Status => AudioTrack == null ? AudioStatus.Stopped : AudioTrack.IsPlaying() ? AudioStatus.Playing : AudioTrack.IsPaused ? AudioStatus.Paused : AudioStatus.Stopped;

    internal static bool IsPlaying() => Status == AudioStatus.Playing;

    /// <summary>
    /// Also true when the track is stopped or absent.
    /// </summary>
    internal static bool IsPaused() => Status != AudioStatus.Playing;

    internal static bool IsMuted => Volume.Value == 0 || MusicVolume.Value == 0 || MasterVolume.Value == 0;

    /// <summary>
    /// True whenever a track exists and the rate is not exactly 1.
    /// </summary>
    internal static bool IsTesting() => AudioTrack != null && rate != 1f;

    internal static void Pause() => AudioTrack?.Pause();

    internal static void TogglePause()
    {
        if (AudioTrack == null) return;
        if (AudioTrack.IsPlaying())
            AudioTrack.Pause();
        else
            AudioTrack.Play(false);
    }

    /// <summary>Starts playback.</summary>
    internal static void StartPlayback() => AudioTrack?.Play(false);

    /// <summary>Back to normal speed.</summary>
    internal static void ResetRate() => UpdateRate(1f);

    /// <summary>
    /// honorOffset adds the beatmap's editor offset first; then the time is clamped, so with a
    /// length of 120000, -50 becomes 0 and 130000 becomes 120000.
    /// </summary>
    internal static void Seek(int time, bool honorOffset = false, bool toggle = false)
    {
        if (AudioTrack == null) return;
        if (honorOffset && activeBeatmap != null)
            time += activeBeatmap.editorTimeOffset;
        AudioTrack.Seek(Math.Max(0, Math.Min(time, GetLength())));
        // Pause or resume happens after the seek.
        if (toggle)
            TogglePause();
    }

    /// <summary>Music volume in percent; temporary changes skip the setting.</summary>
    internal static int CurrentVolume => Volume.Value;

    internal static void SetVolume(int volume, bool temporary)
    {
        // A temporary change writes only to the track, so the next Volume or MusicVolume change
        // restores the stored level; only this branch clamps negatives to zero.
        if (temporary)
            AudioTrack?.SetVolume(Math.Max(0, volume) / 100f * MusicVolume.Value / 100f);
        else
            Volume.Value = volume;
    }

    /// <summary>Playback speed, 1 is normal; negative plays backwards.</summary>
    internal static void UpdateRate(float newRate)
    {
        // Stored even without a track, so the next Play applies it.
        rate = newRate;
        AudioTrack?.SetRate(newRate * 100);
        rateChanged?.Invoke(newRate);
    }

    /// <summary>Whether a track is loaded and playing.</summary>
    internal static bool UpdateRate() => AudioTrack != null && AudioTrack.IsPlaying();

    /// <summary>
    /// Handlers receive the new rate on each UpdateRate call.
    /// </summary>
    internal static void AddRateChangedHandler(RateChangedHandler handler) => rateChanged += handler;

    internal static void RemoveRateChangedHandler(RateChangedHandler handler) => rateChanged -= handler;
    #endregion

    #region Timing points
    /// <summary>
    /// Without a beatmap this is a fresh empty list, so anything added to it is lost.
    /// </summary>
    internal static List<TimingPoint> GetTimingPoints() => activeBeatmap?.timingPoints ?? new List<TimingPoint>();

    internal static List<TimingPoint> GetSelectedTimingPoints() => selectedTimingPoints;

    /// <summary>
    /// Sorts in place using TimingPoint's own ordering.
    /// </summary>
    internal static void SortTimingPoints() => activeBeatmap?.timingPoints.Sort();

    /// <summary>
    /// Marks the beatmap as changed and drops its cached difficulty values.
    /// </summary>
    internal static void RefreshTimingPoints(bool added)
    {
        if (activeBeatmap == null) return;
        activeBeatmap.isDirty = true;
        activeBeatmap.ClearDifficultyCache();
    }

    /// <summary>
    /// True when any point in the list is an uninherited timing change.
    /// </summary>
    internal static bool HasTiming() => GetTimingPoints().Exists(t => t.IsTimingChange());

    /// <summary>Index of the uninherited point in force now.</summary>
    internal static int ActiveTimingPointIndex => activeBeatmap == null ? 0 : Math.Max(0, activeBeatmap.GetTimingPointIndexAt(CurrentTime, false));

    /// <summary>
    /// A negative search result is clamped to 0, so the list's first entry is returned then.
    /// </summary>
    internal static TimingPoint GetActiveTimingPoint() => HasTiming() ? GetTimingPoints()[ActiveTimingPointIndex] : null;

    /// <summary>
    /// -1 without a beatmap.
    /// </summary>
    internal static int ClosestIndex(int time, bool anyPoint) => activeBeatmap == null ? -1 : activeBeatmap.GetTimingPointIndexAt(time, anyPoint);

    /// <summary>
    /// Without a timing point this falls back to 500, and the beat math below keeps working.
    /// </summary>
    internal static double BeatLength() => GetActiveTimingPoint()?.beatLength ?? 500;

    // Points read from the beatmap database keep no meter.
    internal static TimeSignature GetTimeSignature() => GetActiveTimingPoint()?.Meter > 0 ? GetActiveTimingPoint().Meter : TimeSignature.SimpleQuadruple;

    /// <summary>
    /// Before the active point's time BeatTime is negative: at -100 with beat length 500, BeatCount
    /// truncates -0.2 to 0, while BeatProgress adds one length before the second modulo and gives
    /// 0.8 instead of a negative value.
    /// </summary>
    internal static double FirstBeatOffset() => GetActiveTimingPoint()?.time ?? 0;

    /// <summary>Time since the current timing section began.</summary>
    internal static double BeatTime() => CurrentTime - FirstBeatOffset();

    /// <summary>Beats since the current timing section began.</summary>
    internal static int BeatCount => (int)(BeatTime() / BeatLength());

    /// <summary>Position within the current beat, 0 to 1.</summary>
    internal static double BeatProgress => ((BeatTime() % BeatLength()) + BeatLength()) % BeatLength() / BeatLength();

    internal static bool IsKiaiActive() => GetActiveKiai();

    /// <summary>
    /// False without a beatmap or without a point at the current time.
    /// </summary>
    static bool GetActiveKiai() => activeBeatmap?.GetTimingPointAt(CurrentTime)?.IsKiai() ?? false;

    internal static double BeatOffsetAt(int time) => activeBeatmap?.GetTimingPointTimeAt(time) ?? 0;

    /// <summary>
    /// Reads the slider velocity at that time, falling back to 500 without a beatmap.
    /// </summary>
    internal static double BeatLengthAt(int time, bool considerTransformers) => activeBeatmap?.GetSliderVelocityAt(time, considerTransformers) ?? 500;
    #endregion

    #region Samples
    internal static void SetCustomSet(CustomSet set) => customSet = set;

    internal static CustomSet CurrentCustomSet() => customSet;

    /// <summary>
    /// Searches the beatmap folder first, then the Samples folder beside the executable, trying
    /// .wav, .ogg and .mp3 in that order, so hit.wav wins over hit.ogg.
    /// </summary>
    static string FindSampleFile(string name, SkinSource source)
    {
        List<string> dirs = new List<string>();
        if ((source & SkinSource.Beatmap) > 0 && activeBeatmap != null)
            dirs.Add(activeBeatmap.GetFolderPath());
        if ((source & SkinSource.Fenvivik) > 0 || (source & SkinSource.Skin) > 0)
            dirs.Add(Path.Combine(fenvivik.FenvivikMain.GetExecutableDirectory(), "Samples"));
        foreach (string dir in dirs)
            foreach (string ext in new[] { ".wav", ".ogg", ".mp3" })
            {
                string f = Path.Combine(dir, name + ext);
                if (File.Exists(f))
                    return f;
            }
        return null;
    }

    /// <summary>Loads a sample by name (no extension) and returns its handle, 0 when missing.</summary>
    internal static int LoadSample(string name, bool loop, bool cache, SkinSource source)
    {
        string key = name + "|" + (int)source;
        lock (samples)
        {
            // The loop flag is not part of the key, so a cached handle keeps the looping of its
            // first load.
            if (cache && samples.TryGetValue(key, out int h))
                return h;
            string file = FindSampleFile(name, source);
            // Gives 0 when no file is found; BASS also returns 0 when loading fails.
            int handle = file == null ? 0 : Bass.BASS_SampleLoad(file, 0, 0, 8, loop ? BASSFlag.BASS_SAMPLE_LOOP : BASSFlag.BASS_DEFAULT);
            // A 0 handle is cached as well, so a file added later is found only once its key is
            // removed, as GetFileId does on reload.
            if (cache)
                samples[key] = handle;
            return handle;
        }
    }

    internal static ScaleTracker PlaySample(string name, int volume, SkinSource source)
    {
        // Example: volume 50 with EffectsVolume 80 plays at 0.4.
        ScaleTracker t = new ScaleTracker(LoadSample(name, false, true, source));
        int ch = t.Play();
        // A zero channel gets no attributes set.
        if (ch != 0)
            Bass.BASS_ChannelSetAttribute(ch, BASSAttribute.BASS_ATTRIB_VOL, volume / 100f * EffectsVolume.Value / 100f);
        return t;
    }

    internal static ScaleTracker PlaySample(Beatmap beatmap, string name, float volume, bool loop)
    {
        // Here volume is already a 0 to 1 fraction, and a null beatmap keeps the search out of the
        // beatmap folder.
        ScaleTracker t = new ScaleTracker(LoadSample(name, loop, true, beatmap != null ? SkinSource.All : SkinSource.ExceptBeatmap));
        int ch = t.Play();
        if (ch != 0)
            Bass.BASS_ChannelSetAttribute(ch, BASSAttribute.BASS_ATTRIB_VOL, volume * EffectsVolume.Value / 100f);
        return t;
    }

    /// <summary>Sample file names in the beatmap's folder, the song's own audio left out.</summary>
    internal static List<string> getSampleNames()
    {
        List<string> names = new List<string>();
        if (activeBeatmap == null || !Directory.Exists(activeBeatmap.GetFolderPath()))
            return names;
        foreach (string f in Directory.GetFiles(activeBeatmap.GetFolderPath()))
        {
            string ext = Path.GetExtension(f).ToLowerInvariant();
            // Only .wav, .ogg and .mp3 files count, and the song's own audio is left out by a
            // case-insensitive file name match.
            if ((ext == ".wav" || ext == ".ogg" || ext == ".mp3") && !string.Equals(Path.GetFileName(f), activeBeatmap.audioPath, StringComparison.OrdinalIgnoreCase))
                names.Add(Path.GetFileName(f));
        }
        return names;
    }

    /// <summary>Loads a beatmap sample file (name with or without extension); returns its handle.</summary>
    internal static int GetFileId(string file, bool loop = false, bool cache = true, bool reload = false)
    {
        // Example: "normal-hitclap.ogg" becomes "normal-hitclap", and the search then tries .wav
        // first, so a .wav file of that name wins.
        string name = Path.GetExtension(file).Length > 0 ? Path.GetFileNameWithoutExtension(file) : file;
        // Dropping the cached key forces the file to be read again; the old handle is not freed
        // here.
        if (reload)
            lock (samples) samples.Remove(name + "|" + (int)SkinSource.Beatmap);
        // With reload the fresh handle is cached even when cache is false.
        return LoadSample(name, loop, cache || reload, SkinSource.Beatmap);
    }

    internal static ScaleTracker GetMappedSample(int id, int volume, int pan, bool loop, int count)
    {
        // The id is a sample handle, such as GetFileId returns.
        ScaleTracker t = new ScaleTracker(id);
        int ch = t.Play();
        if (ch != 0)
        {
            // Volume is scaled by HitsoundEditVolume, and pan -100 to 100 maps to BASS's -1 to 1.
            Bass.BASS_ChannelSetAttribute(ch, BASSAttribute.BASS_ATTRIB_VOL, volume / 100f * HitsoundEditVolume.Value / 100f);
            Bass.BASS_ChannelSetAttribute(ch, BASSAttribute.BASS_ATTRIB_PAN, pan / 100f);
        }
        return t;
    }
    #endregion
}
