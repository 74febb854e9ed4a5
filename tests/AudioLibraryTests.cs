/*
 * Builds a throwaway song library of two beatmap sets, each with generated WAV audio and .osu text
 * formatted from two templates, then tests it in two ways. Some tests start the game process and
 * read its runtime log and database file. Others work in-process through Beatmap, TimingHelper,
 * HitObjectWrapper and Bass. NewSongs makes a fresh library, WriteLibrary fills it with Circles
 * output placed into StdMap or ManiaMap, and Load parses one file from it. Tests that start
 * playback call TimingHelper.Reset in finally, so the static audio state is cleared even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common;
using fenvivik_common.Helpers;
using Un4seen.Bass;
using Xunit;

/// <summary>
/// Audio through the BASS stand-in and the beatmap library.
/// </summary>
public class AudioLibraryTests
{
    /// <summary>
    /// Placeholders: {0} is the difficulty name, {1} the OverallDifficulty, and {2} extra hit
    /// objects placed before a fixed slider at 8000 and a spinner from 10000 to 12000. The 500 ms
    /// beat of the first timing point is the 120 bpm the database test expects. The second point
    /// has a negative beat value and a last field of 1; the beat-clock test relies on it for the
    /// kiai and slider-velocity checks.
    /// </summary>
    const string StdMap = "fenvivik file format v14\n\n[General]\nAudioFilename: audio.wav\nPreviewTime: 1000\nMode: 0\n\n[Metadata]\nTitle:Song A\nArtist:Artist A\nVersion:{0}\n\n[Difficulty]\nHPDrainRate:5\nCircleSize:4\nOverallDifficulty:{1}\nApproachRate:8\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[TimingPoints]\n1000,500,4,2,0,60,1,0\n5000,-50,4,2,0,60,0,1\n\n[HitObjects]\n{2}256,192,8000,2,0,B|300:192|400:250,1,140\n256,192,10000,12,0,12000\n";
    /// <summary>
    /// Mode 3 chart with a 400 ms beat, so 150 bpm. After the {2} objects it ends with one object
    /// of type 128 spanning 9000 to 10000.
    /// </summary>
    const string ManiaMap = "fenvivik file format v14\n\n[General]\nAudioFilename: audio.wav\nMode: 3\n\n[Metadata]\nTitle:Song B\nArtist:Artist B\nVersion:{0}\n\n[Difficulty]\nHPDrainRate:5\nCircleSize:4\nOverallDifficulty:{1}\nApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[TimingPoints]\n500,400,4,1,0,70,1,0\n\n[HitObjects]\n{2}192,192,9000,128,0,10000:0:0:0:0:\n";

    /// <summary>
    /// Each line is a type-1 object. x cycles through 64, 192, 320 and 448; y is 100 + (i*37)%200;
    /// the time is 1000 + i*step. For example, i=5 gives 192,285 at 1000+5*step. The tail goes
    /// after the ",1,0" fields, which is how the mania charts add their extra field.
    /// </summary>
    static string Circles(int count, int step, string tail = "")
    {
        string s = string.Empty;
        for (int i = 0; i < count; i++)
            s += (64 + 128 * (i % 4)) + "," + (100 + (i * 37) % 200) + "," + (1000 + i * step) + ",1,0" + tail + "\n";
        return s;
    }

    // 16-bit stereo 44.1 kHz tone of the given length.
    static void WriteWav(string path, double seconds)
    {
        // Twenty seconds gives 882000 frames of 4 bytes, so a 3528000-byte data chunk, and the
        // RIFF size of 36 + that covers the rest of the 44-byte header. The tags are written as
        // char arrays because BinaryWriter.Write(string) would add a length prefix and break the
        // header.
        int frames = (int)(44100 * seconds);
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF".ToCharArray()); w.Write(36 + frames * 4); w.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk: size 16, format 1 (PCM), 2 channels, 44100 Hz, 176400 bytes per
            // second, 4-byte frames, 16 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(frames * 4);
            for (int i = 0; i < frames; i++)
            {
                // A 440 Hz sine at amplitude 8000 out of 32767, with the same sample written to
                // both channels.
                short v = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 44100));
                w.Write(v); w.Write(v);
            }
        }
    }

    /// <summary>Two beatmap folders under songs: a standard set and a mania set, two difficulties each.</summary>
    static void WriteLibrary(string songs)
    {
        string a = Path.Combine(songs, "1 Artist A - Song A"), b = Path.Combine(songs, "2 Artist B - Song B");
        Directory.CreateDirectory(a);
        Directory.CreateDirectory(b);
        // Twenty seconds of audio is what MusicClockFollowsPlayPauseSeekAndTempo expects back from
        // GetLength as 20000.
        WriteWav(Path.Combine(a, "audio.wav"), 20);
        WriteWav(Path.Combine(b, "audio.wav"), 20);
        // This short file is the one HitsoundSampleFromTheBeatmapFolderLoadsAndPlays looks up by
        // name.
        WriteWav(Path.Combine(a, "soft-hitclap.wav"), 0.2);
        File.WriteAllText(Path.Combine(a, "A [Easy].osu"), string.Format(StdMap, "Easy", 3, Circles(12, 500)));
        // Hard has 15 circles 250 ms apart, then a malformed line, then the same 15 again with the
        // hitsound field 2 instead of 0. The bad line is the warning the first test expects in the
        // log. The 30 circles plus the slider and the spinner are the 32 objects the
        // malformed-line test counts.
        File.WriteAllText(Path.Combine(a, "A [Hard].osu"), string.Format(StdMap, "Hard", 8, Circles(15, 250) + "this,is,a,malformed,line\n" + Circles(15, 250).Replace(",1,0\n", ",1,2\n")));
        // Two 4K charts: 40 notes 200 ms apart and 80 notes 100 ms apart, for the density
        // comparison.
        File.WriteAllText(Path.Combine(b, "B [4K Normal].osu"), string.Format(ManiaMap, "4K Normal", 5, Circles(40, 200, ",0:0:0:0:")));
        File.WriteAllText(Path.Combine(b, "B [4K Hard].osu"), string.Format(ManiaMap, "4K Hard", 8, Circles(80, 100, ",0:0:0:0:")));
    }

    static Beatmap Load(string songs, string folder, string file)
    {
        // currentFolder is static, so it is set again before each parse to point at this test's
        // library.
        BeatmapManager.currentFolder = songs;
        return new Beatmap(Path.Combine(songs, folder, file));
    }

    static string NewSongs()
    {
        // A new GUID folder per call keeps each test's library apart from the others; the folders
        // are not deleted.
        string songs = Path.Combine(Path.GetTempPath(), "fenvivik-lib-" + Guid.NewGuid().ToString("N"), "Songs");
        WriteLibrary(songs);
        return songs;
    }

    /// <summary>
    /// Starts the game in the given folder, waits up to 60 s for its window, lets it run 2 s, then
    /// closes the windows and expects an exit within 30 s.
    /// </summary>
    static string RunGame(string folder)
    {
        using (Process game = GameProcess.Start(folder, StringTable.Lookup(1402587321)))
        {
            Assert.True(GameProcess.WaitForWindow(60000));
            Thread.Sleep(2000);
            GameProcess.CloseWindows(game);
            Assert.True(game.WaitForExit(30000));
        }
        string log = Path.Combine(folder, StringTable.Lookup(1402550213), "runtime.log");
        string text = File.ReadAllText(log);
        // The log is deleted after reading, so the next run in the same folder has only its own
        // lines. The second RunGame in the first test depends on this to see "0 loaded".
        File.Delete(log);
        return text;
    }

    [Fact]
    public void LibraryIsScannedKeptInTheDatabaseAndReadBackWhileTheMenuPlaysASong()
    {
        string folder = GameProcess.NewGameFolder();
        WriteLibrary(Path.Combine(folder, "Songs"));

        string log = RunGame(folder);
        Assert.Contains("Beatmap library: 4 beatmaps (4 loaded, 0 failed)", log);
        Assert.Contains("Beatmap load threw warning (A [Hard].osu)", log);
        Assert.Contains("Now playing: Artist ", log);

        using (SerializationReader sr = new SerializationReader(File.OpenRead(Path.Combine(folder, "fenvivik.db"))))
        {
            // The first two ints are skipped; the third is the beatmap count.
            sr.ReadInt32();
            sr.ReadInt32();
            Assert.Equal(4, sr.ReadInt32());
            // Star ratings are stored whatever the database version, which gates only their reading.
            BeatmapManager.currentIndex = int.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                Beatmap b = new Beatmap();
                b.ReadFromStream(sr);
                // Only the two Song B charts are mania, and their 400 ms beat gives 150bpm.
                Assert.Equal(b.GetPlayMode() == PlayModes.FenvivikMania ? "Song B" : "Song A", b.Title);
                Assert.Equal(b.GetPlayMode() == PlayModes.FenvivikMania ? "150bpm" : "120bpm", Beatmap.FormatBpmRangeWithUnit(b.GetBpmRange()));
                Assert.True(b.DifficultyTomStars(b.GetPlayMode()) > 0);
            }
        }

        // The second start reads the list from the database and parses nothing again.
        Assert.Contains("Beatmap library: 4 beatmaps (0 loaded, 0 failed)", RunGame(folder));
    }

    [Fact]
    public void MusicClockFollowsPlayPauseSeekAndTempo()
    {
        string songs = NewSongs();
        Beatmap map = Load(songs, "1 Artist A - Song A", "A [Easy].osu");
        try
        {
            Assert.True(TimingHelper.Play(map, false, false, true));
            Assert.Equal(20000, TimingHelper.GetLength());
            Thread.Sleep(400);
            int t = TimingHelper.CurrentTime;
            // The wide window around 400 ms allows for playback start-up delay and sleep jitter.
            Assert.InRange(t, 300, 1500);

            TimingHelper.TogglePause();
            Assert.Equal(AudioStatus.Paused, TimingHelper.Status);
            t = TimingHelper.CurrentTime;
            Thread.Sleep(200);
            // While paused the clock must not move at all, so the same value is expected after 200
            // ms.
            Assert.Equal(t, TimingHelper.CurrentTime);

            TimingHelper.Seek(10000);
            Assert.InRange(TimingHelper.CurrentTime, 9990, 10010);

            // At 1.5 times speed the track moves half as fast again as real time.
            TimingHelper.UpdateRate(1.5f);
            TimingHelper.TogglePause();
            Stopwatch watch = Stopwatch.StartNew();
            Thread.Sleep(400);
            double moved = TimingHelper.CurrentTime - 10000;
            // The accepted range 1.3 to 1.6 brackets the expected ratio of 1.5 with room for
            // timing noise.
            Assert.InRange(moved / watch.ElapsedMilliseconds, 1.3, 1.6);
        }
        finally
        {
            TimingHelper.Reset();
        }
    }

    [Fact]
    public void BeatClockFollowsTheUninheritedTimingPointInForce()
    {
        Beatmap map = Load(NewSongs(), "1 Artist A - Song A", "A [Easy].osu");
        Assert.Equal(2, map.timingPoints.Count);
        // The inherited point at 5000 changes the slider velocity and turns kiai on, not the beat.
        Assert.Equal(0, map.GetTimingPointIndexAt(6000, false));
        Assert.Equal(1, map.GetTimingPointIndexAt(6000, true));
        Assert.Equal(500, map.GetSliderVelocityAt(6000, false));
        Assert.True(map.GetTimingPointAt(6000).IsKiai());
        Assert.False(map.GetTimingPointAt(4000).IsKiai());
        // Before the first point the first one applies.
        Assert.Same(map.timingPoints[0], map.GetTimingPointAt(0));
        // A non-numeric time field makes ParseTimingPoint give null rather than a point.
        Assert.Null(HitObjectManager.ParseTimingPoint("x,500", 0, 100, HitObjectItem.Normal));
    }

    [Fact]
    public void HitsoundSampleFromTheBeatmapFolderLoadsAndPlays()
    {
        Beatmap map = Load(NewSongs(), "1 Artist A - Song A", "A [Easy].osu");
        try
        {
            Assert.True(TimingHelper.Play(map, false, false, true));
            Assert.Contains("soft-hitclap.wav", TimingHelper.getSampleNames());
            int sample = TimingHelper.GetFileId("soft-hitclap.wav");
            Assert.NotEqual(0, sample);
            // The play count starts at 0 and rises by one for each GetMappedSample call, so two
            // calls give 2.
            Assert.Equal(0, Bass.SamplePlayCount(sample));
            TimingHelper.GetMappedSample(sample, 100, 0, false, 1);
            TimingHelper.GetMappedSample(sample, 100, 0, false, 1);
            Assert.Equal(2, Bass.SamplePlayCount(sample));
            // An unknown sample name gives id 0, the same value the earlier check rules out for a
            // real sample.
            Assert.Equal(0, TimingHelper.GetFileId("missing"));
        }
        finally
        {
            TimingHelper.Reset();
        }
    }

    [Fact]
    public void MalformedHitObjectLineIsSkippedAndTheRestIsKept()
    {
        Beatmap map = Load(NewSongs(), "1 Artist A - Song A", "A [Hard].osu");
        map.RecomputeAllDifficulties();
        HitObjectWrapper manager = new HitObjectWrapper(false);
        manager.SetSourceBeatmap(map, Mods.None);
        manager.LoadSection(BeatmapSection.HitObjects, false);
        // 30 circles around the bad line, a slider and a spinner.
        Assert.Equal(32, manager.HitObjects.Count);
    }

    [Fact]
    public void StarRatingsRiseWithSpeedAndDensityAndIgnoreKeyModsOnManiaCharts()
    {
        string songs = NewSongs();
        Beatmap easy = Load(songs, "1 Artist A - Song A", "A [Easy].osu");
        Beatmap hard = Load(songs, "1 Artist A - Song A", "A [Hard].osu");
        easy.RecomputeAllDifficulties();
        hard.RecomputeAllDifficulties();
        Assert.True(easy.DifficultyTomStars(PlayModes.Fenvivik) > 0);
        Assert.True(hard.DifficultyTomStars(PlayModes.Fenvivik) > easy.DifficultyTomStars(PlayModes.Fenvivik));
        Assert.True(easy.DifficultyTomStars(PlayModes.Fenvivik, Mods.DoubleTime) > easy.DifficultyTomStars(PlayModes.Fenvivik));
        // A standard chart is also rated converted to the other modes.
        Assert.True(easy.DifficultyTomStars(PlayModes.Taiko) > 0);

        Beatmap mania = Load(songs, "2 Artist B - Song B", "B [4K Hard].osu");
        mania.RecomputeAllDifficulties();
        double stars = mania.DifficultyTomStars(PlayModes.FenvivikMania);
        Assert.True(stars > 0);
        // The Key7 mod must leave the rating of a 4K mania chart unchanged.
        Assert.Equal(stars, mania.DifficultyTomStars(PlayModes.FenvivikMania, Mods.Key7));
        // A mania chart is not converted to standard, and -1 marks that no rating exists for that
        // mode.
        Assert.Equal(-1, mania.DifficultyTomStars(PlayModes.Fenvivik));
    }
}
