/*
 * Tests song select and play in-process: each test builds beatmaps, players, scores or hit-object
 * managers directly, drives them through their methods and through the static keyboard and input
 * state, then checks the sorted list, current beatmap, queued mode, health, judgements or
 * background that result. Most tests write shared static state such as ConfigBindings,
 * BeatmapManager, Player.Current, Player.CurrentScore, InputState and GameBase.Background. Tests
 * that change settings or folders put them back in finally blocks. PumpUntil runs the game
 * scheduler for tests whose key presses only take effect through it.
 */
using System.Collections.Generic;
using System.Linq;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class SelectPlayTests
{
    /// <summary>
    /// Sets only artist, title, difficulty name and tags, which is all the sort and search tests
    /// compare.
    /// </summary>
    static Beatmap Map(string artist, string title, string version = "", string tags = "") => new Beatmap { Artist = artist, Title = title, difficultyName = version, Tags = tags };

    /// <summary>
    /// UpdateVariables comes after the beatmap and mods are assigned; every field of these three is
    /// 5, with no mods.
    /// </summary>
    static HitObjectWrapper Manager()
    {
        HitObjectWrapper manager = new HitObjectWrapper(false);
        manager.Beatmap = new Beatmap { DifficultyOverall = 5, DifficultyApproachRate = 5, DifficultyCircleSize = 5 };
        manager.ActiveMods = fenvivik_common.Mods.None;
        manager.UpdateVariables();
        return manager;
    }

    [Fact]
    public void SongSelectListsSortsAndStartsPlayWithTheChosenBeatmap()
    {
        ConfigBindings.Load();
        Beatmap zed = Map("Artist A", "Zed"), alpha = Map("Artist B", "Alpha");
        // Loaded as alpha, zed; the default artist sort must give zed (Artist A) before alpha
        // (Artist B).
        BeatmapManager.loadedBeatmaps = new List<Beatmap> { alpha, zed };
        BeatmapTreeComponent tree = new BeatmapTreeComponent(null);
        try
        {
            tree.Initialize();
            tree.Update();
            Assert.Equal(new[] { zed, alpha }, tree.Items.ConvertAll(i => i.SourceBeatmap));
            // Sorting by title flips them: Alpha before Zed.
            tree.SortMode.Value = TreeSortMode.Title;
            tree.Update();
            Assert.Equal(new[] { alpha, zed }, tree.Items.ConvertAll(i => i.SourceBeatmap));
            // With alpha first, one Down then Enter must make zed current and queue Play.
            KeyboardHandler.OnKeyDown(Keys.Down);
            KeyboardHandler.OnKeyUp(Keys.Down);
            KeyboardHandler.OnKeyDown(Keys.Enter);
            KeyboardHandler.OnKeyUp(Keys.Enter);
            Assert.Same(zed, BeatmapManager.GetCurrent());
            Assert.Equal(FenvivikModes.Play, GameBase.QueuedMode);
        }
        finally
        {
            // The sort mode goes back to Artist even when an assert fails.
            tree.SortMode.Value = TreeSortMode.Artist;
            tree.Dispose();
        }
        // Its key handlers go with it.
        List<InputHandlerRegistry> registries = (List<InputHandlerRegistry>)typeof(InputState).GetField("registries", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        // InputState keeps registries private, so it is read by reflection; after Dispose no
        // registered callback may still target the tree.
        Assert.DoesNotContain(registries.SelectMany(r => r.Handlers).SelectMany(h => h.Callbacks), c => c.Target == tree);
    }

    [Fact]
    public void SortFallsBackToTitleThenDifficulty()
    {
        // hard and easy differ only in artist case and difficulty name, and other differs from
        // them only in title.
        Beatmap hard = Map("Same", "Song", "Hard"), easy = Map("same", "Song", "Easy"), other = Map("Same", "Another");
        // "Same" and "same" tie, so the difficulty name decides: Easy before Hard.
        Assert.True(BeatmapTreeComponent.Compare(easy, hard, TreeSortMode.Artist) < 0);
        // Equal artists fall back to title: Another before Song.
        Assert.True(BeatmapTreeComponent.Compare(other, easy, TreeSortMode.Artist) < 0);
        // Same pair, two modes: by artist B sorts after A, by title A sorts before B.
        Assert.True(BeatmapTreeComponent.Compare(Map("B", "A"), Map("A", "B"), TreeSortMode.Artist) > 0);
        Assert.True(BeatmapTreeComponent.Compare(Map("B", "A"), Map("A", "B"), TreeSortMode.Title) < 0);
    }

    [Fact]
    public void SearchNeedsEveryWordInAnyField()
    {
        Beatmap map = Map("Some Artist", "Title", "Insane", "piano calm");
        // An empty query matches everything.
        Assert.True(BeatmapTreeComponent.MatchesSearch(map, ""));
        // Case and the doubled space are ignored, and the two words may match different fields,
        // artist and difficulty.
        Assert.True(BeatmapTreeComponent.MatchesSearch(map, "ARTIST  insane"));
        Assert.True(BeatmapTreeComponent.MatchesSearch(map, "calm"));
        // "artist" matches but "rock" matches no field, and one unmatched word fails the search.
        Assert.False(BeatmapTreeComponent.MatchesSearch(map, "artist rock"));
    }

    [Fact]
    public void PlayHealthFollowsJudgementsWithinItsBounds()
    {
        Player player = new Player();
        Player.CurrentScore = new Score((Beatmap)null, "player");
        // A hit at full health must not push health past MaxHealth.
        player.OnJudged(HitResult.Hit300, null, null);
        Assert.Equal(Player.MaxHealth, player.Health);
        player.OnJudged(HitResult.Miss, null, null);
        player.OnJudged(HitResult.Hit100, null, null);
        // The miss takes 20 and the Hit100 gives back 4; the miss resets combo, so the one later
        // hit leaves it at 1.
        Assert.Equal(Player.MaxHealth - 20 + 4, player.Health);
        Assert.Equal(1, Player.CurrentScore.CurrentCombo);
    }

    [Fact]
    public void MissPenaltyFollowsTheBeatmapHpSetting()
    {
        Player player = new Player();
        Player.CurrentScore = new Score((Beatmap)null, "player");
        // HealthRate comes from the scaled drain of HP 3 divided by 5; the miss must then cost 12
        // instead of 20, compared to five decimal places.
        player.HealthRate = new Beatmap { DifficultyHpDrainRate = 3 }.GetScaledHpDrain() / 5;
        player.OnJudged(HitResult.Miss, null, null);
        Assert.Equal(Player.MaxHealth - 12, player.Health, 5);
    }

    [Fact]
    public void TaikoPressJudgesOnlyItsOwnColour()
    {
        HitObjectWrapper manager = Manager();
        // A circle in column 1 only; pressing column 0 must give None, and column 1 must give
        // Hit300 and mark it judged.
        HitCircle rim = new HitCircle(manager, new Vector2(256, 192), 0, false) { ColumnIndex = 1 };
        manager.HitObjects.Add(rim);
        Assert.Equal(HitResult.None, manager.HitColumn(0, null));
        Assert.Equal(HitResult.Hit300, manager.HitColumn(1, null));
        Assert.True(rim.IsJudged);
    }

    [Fact]
    public void FruitAndBananasAreCaughtOnlyWithTheCatcherUnderThem()
    {
        GameplayHost manager = new GameplayHost(false);
        manager.SetSourceBeatmap(new Beatmap { DifficultyOverall = 5, DifficultyApproachRate = 5, DifficultyCircleSize = 5 }, fenvivik_common.Mods.None);
        manager.UpdateVariables();
        ReplayOverlay catcher = new ReplayOverlay(new Player());
        catcher.Update();
        // With the field position at (400, 300), fruit at x 250 must be caught and fruit at x 400
        // missed.
        InputState.gamefieldPosition = new Vector2(400, 300);
        IndicatorObject caught = new IndicatorObject(manager, new Vector2(250, 0), 0, false, HitObjectSoundType.Normal, string.Empty);
        IndicatorObject dropped = new IndicatorObject(manager, new Vector2(400, 0), 0, false, HitObjectSoundType.Normal, string.Empty);
        caught.Process();
        dropped.Process();
        Assert.Equal(HitResult.Hit300, caught.HitWindow);
        Assert.Equal(HitResult.Miss, dropped.HitWindow);
        // A tick object at time -1000 is added, and after one update the manager must hold
        // objects.
        manager.AddHitObject(new SliderTickHitObject(manager, -1000, 0, HitObjectSoundType.Normal));
        manager.UpdateHitObjects(null);
        Assert.NotEmpty(manager.HitObjects);
        // Every object within twice the hit-object radius of x 256 must be judged SpinnerBonus and
        // every other one Ignore.
        Assert.All(manager.HitObjects, banana => Assert.Equal(System.Math.Abs(banana.Position.X - 256) <= manager.HitObjectRadius * 2 ? HitResult.SpinnerBonus : HitResult.Ignore, banana.HitWindow));
    }

    [Fact]
    public void PassedPlayIsKeptAmongLocalScoresAndShowsResults()
    {
        Player player = new Player();
        // A fresh hash means no earlier local score shares this beatmap, so the saved score must
        // rank first.
        Score score = Player.CurrentScore = new Score(Map("A", "Local"), "player") { BeatmapHash = System.Guid.NewGuid().ToString("N") };
        score.AddHit(HitResult.Hit300, 1);
        player.Finish(true);
        Assert.True(score.Passed);
        Assert.Equal(1, ResourceCache.GetLocalRank(score, true, true));
        Assert.Equal(FenvivikModes.Rank, GameBase.QueuedMode);
        // The cache directory is removed so the saved score does not outlive the test.
        System.IO.Directory.Delete(ResourceCache.GetDirectory(), true);
    }

    // The progress style and letterboxing settings put their displays in play.
    [Fact]
    public void PlayShowsTheProgressAndBordersTheSettingsAskFor()
    {
        ConfigBindings.ProgressBarStyle.Value = fenvivik.GameModes.Play.Components.ProgressBarTypes.Pie;
        ConfigBindings.EnableLetterboxing.Value = true;
        Player player = new Player();
        try
        {
            player.Initialize();
            // progressBar is private, so it is read by reflection to check that the Pie setting
            // chose a PieProgressBar.
            Assert.IsType<PieProgressBar>(typeof(Player).GetField("progressBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(player));
            // With letterboxing on, the background sprite manager must hold four items.
            Assert.Equal(4, player.BackgroundSpriteManager.Items.Count);
        }
        finally
        {
            // Both settings go back to Off and false even when an assert fails.
            ConfigBindings.ProgressBarStyle.Value = fenvivik.GameModes.Play.Components.ProgressBarTypes.Off;
            ConfigBindings.EnableLetterboxing.Value = false;
            player.Dispose();
        }
    }

    [Fact]
    public void BoundKeysStandInForTheMouseButtons()
    {
        // X is held for exactly one Update; the right button reads as pressed from that update
        // even after the key is removed.
        InputState.pressedKeys.Add(Keys.X);
        InputState.Update();
        InputState.pressedKeys.Remove(Keys.X);
        Assert.True(InputState.RightButtonFromKey);
        Assert.False(InputState.LeftButton);
        // The next Update without X must clear the right button.
        InputState.Update();
        Assert.False(InputState.RightButton);
    }

    [Fact]
    public void HitObjectsDrawWhereClicksCount()
    {
        Vector2 field = new Vector2(100, 50);
        // Field-to-screen and back through the mouse update must meet within 0.01 field units.
        Sprite circle = new Sprite(null, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, field);
        InputState.UpdateMousePosition(circle.FieldToScreen(field));
        Assert.True(Vector2.Distance(field, InputState.gamefieldPosition) < 0.01f);
    }

    static void PumpUntil(System.Func<bool> done)
    {
        // At most 100 scheduler updates 20 ms apart, about two seconds, stopping as soon as done
        // returns true; the caller's assert then reports a timeout.
        for (int i = 0; i < 100 && !done(); i++, System.Threading.Thread.Sleep(20))
            GameBase.Scheduler.Update();
    }

    [Fact]
    public void PauseKeyPausesPlayBehindAMenuThatEscapeCloses()
    {
        Player player = Player.Current = new Player();
        player.playfield = new ReplayPreview(player);
        Player.IsPlaying = true;
        // First Escape while playing pauses; a second one to the player while paused must not be
        // taken, leaving it to the pause menu.
        Assert.True(player.OnKeyPressed(null, Keys.Escape));
        Assert.True(Player.IsPaused);
        Assert.False(player.OnKeyPressed(null, Keys.Escape));
        // The menu takes Escape through the keyboard handler; after pumping, play must resume with
        // no overlay open.
        Assert.True(KeyboardHandler.OnKeyDown(Keys.Escape));
        KeyboardHandler.OnKeyUp(Keys.Escape);
        PumpUntil(() => !Player.IsPaused);
        Assert.False(Player.IsPaused);
        Assert.Empty(FadeOverlay.Open);
    }

    [Fact]
    public void FailedPlayIsNotPassedAndItsMenuLeavesToSongSelect()
    {
        Player player = Player.Current = new Player();
        Score score = Player.CurrentScore = new Score(Map("A", "Failed"), "player");
        Player.IsPlaying = Player.isFailed = true;
        // A failed play must leave the score unpassed and stop playing; Escape in its menu must
        // then queue song select once overlays close.
        player.OnFailed();
        Assert.False(score.Passed);
        Assert.False(Player.IsPlaying);
        Assert.True(KeyboardHandler.OnKeyDown(Keys.Escape));
        KeyboardHandler.OnKeyUp(Keys.Escape);
        PumpUntil(() => FadeOverlay.Open.Count == 0);
        Assert.Equal(FenvivikModes.SelectPlay, GameBase.QueuedMode);
    }

    // The current beatmap's image from its own folder goes up behind the screens (a beatmap known from
    // the database only is read for its name); a folder without that file leaves the skin's fill.
    [Fact]
    public void CurrentBeatmapShowsItsFoldersBackgroundOrTheSkins()
    {
        // currentFolder is pointed at a fresh temp folder and restored in finally.
        string before = BeatmapManager.currentFolder, songs = BeatmapManager.currentFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fenvivik-bg-" + System.Guid.NewGuid().ToString("N"));
        // The plain fill is the game's white pixel, which only a game object makes.
        GameBase.WhitePixel = GameBase.WhitePixel ?? new fenvivik.Graphics.pTexture(new PixelTexture(1, 1));
        GameBase.Background = new BackgroundLayer();
        try
        {
            Beatmap[] maps = new Beatmap[3];
            for (int i = 0; i < 3; i++)
            {
                string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(songs, "map" + i)).FullName;
                // Every .osu names bg.png in its events, but only maps 0 and 1 get the file, 40
                // and 41 pixels wide so the asserts can tell them apart.
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "map.osu"), "fenvivik file format v14\n\n[Events]\n0,0,\"bg.png\",0,0\n");
                if (i < 2)
                    using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(40 + i, 30))
                        image.Save(System.IO.Path.Combine(folder, "bg.png"), System.Drawing.Imaging.ImageFormat.Png);
                maps[i] = new Beatmap { fileName = "map.osu" };
                maps[i].SetFolderName(folder);
            }
            BeatmapManager.SetCurrent(maps[0]);
            Assert.Equal(fenvivik.Graphics.Skinning.SkinSource.Beatmap, GameBase.Background.Background.Source);
            Assert.Equal(40, GameBase.Background.Background.Width);
            BeatmapManager.SetCurrent(maps[1]);
            Assert.Equal(41, GameBase.Background.Background.Width);
            BeatmapManager.SetCurrent(maps[2]);
            // Map 2 has no bg.png, so the background must be null.
            Assert.Null(GameBase.Background.Background);
        }
        finally
        {
            // Background, current beatmap and folder are reset before the temp songs are deleted.
            GameBase.Background = null;
            BeatmapManager.SetCurrent(null);
            BeatmapManager.currentFolder = before;
            System.IO.Directory.Delete(songs, true);
        }
    }
}
