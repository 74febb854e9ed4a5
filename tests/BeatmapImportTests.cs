/*
 * Tests how beatmaps get into the game and how related text is parsed. An .osu file passed on the
 * command line is copied into Songs and saved in the database. Sample names and online score lines
 * are parsed, slider spacing follows the difficulty settings, and a bad hit object line is logged
 * once. The Songs folder watcher picks up new subfolders but leaves loose files, and the import
 * bar's off method is reached through reflection. Several tests go through static state of
 * BeatmapManager, HitObjectManager and BeatmapImportNew, so they share that state within one test
 * run.
 */
using System;
using System.IO;
using fenvivik.GameModes.Select;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;
using Xunit;

public class BeatmapImportTests
{
    [Fact]
    public void BeatmapGivenAtStartIsImportedAndKeptInTheDatabase()
    {
        string folder = GameProcess.NewGameFolder();
        string source = Path.Combine(folder, "source");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "map.osu"), "fenvivik file format v14\n\n[General]\nAudioFilename: audio.mp3\n\n[Metadata]\nTitle:Import Test\n\n[Difficulty]\nSliderMultiplier:1.4\n\n[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n100,100,1000,1,0\n");

        using (var game = GameProcess.Start(folder, Path.Combine(source, "map.osu")))
        {
            Assert.True(GameProcess.WaitForWindow(60000));
            GameProcess.CloseWindows(game);
            Assert.True(game.WaitForExit(30000));
        }
        // The imported file lands in a Songs subfolder named after the file without its extension.
        Assert.True(File.Exists(Path.Combine(folder, "Songs", "map", "map.osu")));
        // The database is checked by a plain text search for the title, not by parsing its format.
        Assert.Contains("Import Test", File.ReadAllText(Path.Combine(folder, "fenvivik.db")));
    }

    [Fact]
    public void SampleNamePartsAreReadFromTheFront()
    {
        Assert.True(EnumParser.TryParse("softwhistle3", out HitObjectItem set));
        Assert.Equal(HitObjectItem.Soft, set);
        Assert.True(EnumParser.TryParse("Whistle3", out HitObjectSoundType sound));
        Assert.Equal(HitObjectSoundType.Whistle, sound);
        // Names are matched from the front and trailing digits are ignored, so a string with no
        // name part fails.
        Assert.False(EnumParser.TryParse("3", out set));
    }

    [Fact]
    public void OnlineScoreLineIsParsed()
    {
        // Fields in order: name, score, combo, 300, 100, 50, miss, katu, geki, perfect flag, mods,
        // position, then a time in Unix seconds. Here the perfect flag is 1, mods 16 is HardRock
        // and the position is 3.
        Score s = OnlineScoreParser.Parse(fenvivik_common.PlayModes.Fenvivik, "someone|123456|321|300|20|5|2|0|0|1|16|3|1000000000", null);
        Assert.Equal("someone", s.PlayerName);
        Assert.Equal(123456, s.TotalScore);
        Assert.Equal(321, s.MaxCombo);
        Assert.Equal(2, s.CountMiss);
        Assert.True(s.Perfect);
        Assert.Equal(fenvivik_common.Mods.HardRock, s.Mods);
        Assert.Equal(3, s.Position);
    }

    [Fact]
    public void SliderDistanceFollowsTheBeatmapsSliderMultiplier()
    {
        HitObjectWrapper manager = new HitObjectWrapper(false);
        manager.Beatmap = new Beatmap { DifficultySliderMultiplier = 2, DifficultySliderTickRate = 2 };
        manager.ActiveMods = fenvivik_common.Mods.None;
        // UpdateVariables must run after each change to the beatmap for SliderScoringPointDistance
        // to follow it.
        manager.UpdateVariables();
        Assert.Equal(100.0, HitObjectManager.SliderScoringPointDistance);
        manager.Beatmap.DifficultySliderMultiplier = 1.4;
        manager.Beatmap.DifficultySliderTickRate = 1;
        manager.UpdateVariables();
        // Both expected values match 100 × multiplier ÷ tick rate: 100×2÷2 = 100 and 100×1.4÷1 =
        // 140.
        Assert.Equal(140.0, HitObjectManager.SliderScoringPointDistance, 6);
    }

    [Fact]
    public void MalformedObjectLineIsLoggedOnceWithItsOwnLineNumber()
    {
        BeatmapManager.Initialize(false);
        string folder = Path.Combine(BeatmapManager.currentFolder, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "map.osu"), "fenvivik file format v14\n\n[General]\nAudioFilename: audio.mp3\n\n[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n100,100,xx,1,0\n100,100,1000,1,0\n");
        // Pointing the logger at the map's folder keeps this test's runtime.log apart from other
        // logs.
        fenvivik_common.Helpers.Logger.LogDirectory = folder;
        Beatmap beatmap = new Beatmap(Path.Combine(folder, "map.osu"));
        HitObjectWrapper manager = new HitObjectWrapper(false);
        manager.SetBeatmap(beatmap, fenvivik_common.Mods.None);
        manager.LoadSection(BeatmapSection.HitObjects, false);
        string warning = Assert.Single(File.ReadAllLines(Path.Combine(folder, "runtime.log")), l => l.Contains("threw warning"));
        Assert.Contains("at line 10" + StringTable.Lookup(1402489414), warning);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void BeatmapAddedToTheSongsFolderWhileRunningIsPickedUp()
    {
        BeatmapManager.Initialize(true);
        // A file in the Songs folder itself, as a download lands, is the importer's; the watcher leaves it.
        string loose = Path.Combine(BeatmapManager.currentFolder, Guid.NewGuid().ToString("N") + ".osu");
        File.WriteAllText(loose, "fenvivik file format v14\n\n[Metadata]\nTitle:Loose\n\n[HitObjects]\n100,100,1000,1,0\n");
        string first = AddWatchedFolder("Watched");
        string second = AddWatchedFolder("Watched later");
        // Loose must still be missing after both watched folders were found, which gives the
        // watcher time to have acted on it.
        Assert.Null(BeatmapManager.loadedBeatmaps.Find(b => b.Title == "Loose"));
        File.Delete(loose);
        Directory.Delete(first, true);
        Directory.Delete(second, true);
    }

    static string AddWatchedFolder(string title)
    {
        string folder = Path.Combine(BeatmapManager.currentFolder, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "map.osu"), "fenvivik file format v14\n\n[Metadata]\nTitle:" + title + "\n\n[HitObjects]\n100,100,1000,1,0\n");
        // Polls up to 100 times, 50 ms apart (about 5 s). Each round first calls Scheduler.Update,
        // so work queued there runs on this thread; the sleep runs after each Update.
        for (int i = 0; i < 100 && BeatmapManager.loadedBeatmaps.Find(b => b.Title == title) == null; i++, System.Threading.Thread.Sleep(50))
            fenvivik.GameBase.Scheduler.Update();
        Assert.NotNull(BeatmapManager.loadedBeatmaps.Find(b => b.Title == title));
        return folder;
    }

    [Fact]
    public void ShownImportBarIsHiddenByAPlainOffOnceTheFinishedBarHasWaited()
    {
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        // bar_in and off are non-public static methods, so they are called through reflection.
        Action<string, object[]> call = (name, args) => typeof(BeatmapImportNew).GetMethod(name, flags).Invoke(null, args);
        // An instance is created first, before the static bar methods and fields are used.
        new BeatmapImportNew();
        call("bar_in", new object[0]);
        BeatmapImportNew.isFinishing = true;
        // While isFinishing is true, off(false) leaves the header clickable; only after
        // isFinishing is cleared does the same call make it unclickable.
        call("off", new object[] { false });
        Assert.True(BeatmapImportNew.headerBackground.IsClickable);
        BeatmapImportNew.isFinishing = false;
        call("off", new object[] { false });
        Assert.False(BeatmapImportNew.headerBackground.IsClickable);
    }
}
