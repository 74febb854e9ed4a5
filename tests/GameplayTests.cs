/*
 * Tests the play engine in process, first piece by piece and then whole plays. The pieces are hit
 * windows and approach time derived from difficulty, circle, slider and spinner judging and
 * geometry, and score combo and accuracy. RunPlay drives a whole play frame by frame on a paused
 * track with faked cursor and key input, and two tests build on it: a replay judged from recorded
 * input, and the play mode chosen per map. The last tests check where on-screen components stand
 * and what the in-play options change. Many tests change static game state, such as the clock, the
 * current player, beatmap, mods and config values, and put it back before returning so that later
 * tests start alike.
 */
using System.Collections.Generic;
using System.IO;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;
using Microsoft.Xna.Framework;
using Xunit;

public class GameplayTests
{
    /// <summary>
    /// Sets only overall difficulty and approach rate and no mods, then calls UpdateVariables,
    /// which is where the hit windows and PreEmpt read by the tests get their values.
    /// </summary>
    static HitObjectWrapper Manager(float od = 5, float ar = 5)
    {
        HitObjectWrapper manager = new HitObjectWrapper(false);
        manager.Beatmap = new Beatmap { DifficultyOverall = od, DifficultyApproachRate = ar };
        manager.ActiveMods = fenvivik_common.Mods.None;
        manager.UpdateVariables();
        return manager;
    }

    [Fact]
    public void HitWindowsFollowOverallDifficulty()
    {
        HitObjectWrapper manager = Manager();
        Assert.Equal(50, manager.HitWindow300);
        Assert.Equal(100, manager.HitWindow100);
        Assert.Equal(150, manager.HitWindow50);
        Assert.Equal(1200, manager.PreEmpt);
        HitObjectWrapper hard = Manager(10, 10);
        Assert.Equal(20, hard.HitWindow300);
        Assert.Equal(450, hard.PreEmpt);
    }

    [Fact]
    public void SpriteThatNeverFadesShowsOnlyWhileItsTransformationsRun()
    {
        // The last constructor argument is false. The move runs from 100 to 200 ms after now, so
        // the sprite is hidden before it, shown at 150 and hidden again at 300.
        Sprite fruit = new Sprite(null, SpriteType.Gamefield, Anchor.Centre, Origin2.Game, Vector2.Zero, 0.5f, false, Microsoft.Xna.Framework.Graphics.Color.White);
        int now = fenvivik.GameBase.Time;
        fruit.Transformations.Add(new Transformation(new Vector2(0, -100), new Vector2(0, 340), now + 100, now + 200));
        fruit.Update();
        Assert.Equal(0f, fruit.Opacity);
        fenvivik.GameBase.Time = now + 150;
        fruit.Update();
        Assert.Equal(1f, fruit.Opacity);
        fenvivik.GameBase.Time = now + 300;
        fruit.Update();
        Assert.Equal(0f, fruit.Opacity);
        // Puts the shared clock back so later tests do not start 300 ms ahead.
        fenvivik.GameBase.Time = now;
    }

    [Fact]
    public void CircleIsJudgedByTimingOnce()
    {
        // Circle at 1000 ms with OD 5 windows of 50/100/150. A press at 1040 is 40 off, giving
        // 300. At 910 it is 90 early, giving 100. At 1140 it is 140 late, giving 50. At 1200 it is
        // past every window, so Miss. At 700 it is too early to count, so None.
        HitCircle circle = new HitCircle(Manager(), new Vector2(100, 100), 1000, false);
        Assert.Equal(HitResult.Hit300, circle.JudgeAt(1040));
        Assert.Equal(HitResult.Hit100, circle.JudgeAt(910));
        Assert.Equal(HitResult.Hit50, circle.JudgeAt(1140));
        Assert.Equal(HitResult.Miss, circle.JudgeAt(1200));
        Assert.Equal(HitResult.None, circle.JudgeAt(700));
        // JudgeAt only reports a result: the circle still takes the first Judge, and the second
        // returns None because the circle is already judged.
        Assert.Equal(HitResult.Hit100, circle.Judge(HitResult.Hit100));
        Assert.Equal(HitResult.None, circle.Judge(HitResult.Hit300));
        Assert.True(circle.IsJudged);
    }

    [Fact]
    public void PressOutsideTheCircleIsIgnored()
    {
        HitObjectWrapper manager = Manager();
        // The press at (300,300) is far from the circle at (100,100), so nothing is judged even
        // though the press comes at the circle's own time of 0.
        HitCircle circle = new HitCircle(manager, new Vector2(100, 100), 0, false);
        manager.HitObjects.Add(circle);
        Assert.Equal(HitResult.None, manager.HitAt(new Vector2(300, 300), null));
        Assert.False(circle.IsJudged);
    }

    [Fact]
    public void SliderPathsAreComputed()
    {
        HitObjectWrapper manager = Manager();
        // The control point lies 200 away but the length is 100, so the path is cut at (100,0),
        // and halfway through the 0–1000 ms run the ball is at (50,0).
        SliderObject linear = new SliderObject(manager, Vector2.Zero, 0, false, HitObjectSoundType.Normal, CurveType.Linear, 1, 100, new List<Vector2> { new Vector2(200, 0) }, null, 0);
        linear.Recalculate(false);
        linear.EndTime = 1000;
        Assert.Equal(new Vector2(50, 0), linear.PositionAtTime(500));
        Assert.Equal(new Vector2(100, 0), linear.EndPosition);

        // The circle through (0,0), (50,50) and (100,0) has its centre at (50,0) and radius 50.
        // The arc is a half circle of length π·50 ≈ 157.1, and its time midpoint is the top,
        // (50,50). The length of 0 passed in is not what the assertions check.
        SliderObject arc = new SliderObject(manager, Vector2.Zero, 0, false, HitObjectSoundType.Normal, CurveType.PerfectCurve, 1, 0, new List<Vector2> { new Vector2(50, 50), new Vector2(100, 0) }, null, 0);
        arc.Recalculate(false);
        arc.EndTime = 1000;
        Assert.InRange(arc.SpatialLength, 156, 158);
        Vector2 middle = arc.PositionAtTime(500);
        Assert.InRange(middle.X, 49f, 51f);
        Assert.InRange(middle.Y, 49f, 51f);

        // Two repeats go out and back, so the end is the start (0,0), and each pass takes 1000 of
        // the 2000 ms. The quadratic curve is symmetric, so half its length lies at t = 0.5, which
        // is 0.5·(50,100) + 0.25·(100,0) = (50,50).
        SliderObject bezier = new SliderObject(manager, Vector2.Zero, 0, false, HitObjectSoundType.Normal, CurveType.Bezier, 2, 0, new List<Vector2> { new Vector2(50, 100), new Vector2(100, 0) }, null, 0);
        bezier.Recalculate(false);
        bezier.EndTime = 2000;
        Assert.Equal(Vector2.Zero, bezier.EndPosition);
        Assert.InRange(bezier.PositionAtTime(500).Y, 49f, 51f);
    }

    [Fact]
    public void SliderBallShowsOnThePathWhileTheSliderRuns()
    {
        // The slider runs from −1250 to 750 ms with 2 repeats of 1000 ms each. At time 0 it is 250
        // ms into the return pass, a quarter of 200 back from (300,100), which is the asserted
        // (250,100).
        HitObjectWrapper manager = new HitObjectWrapper(true) { Beatmap = new Beatmap(), ActiveMods = fenvivik_common.Mods.None };
        SliderObject slider = new SliderObject(manager, new Vector2(100, 100), -1250, false, HitObjectSoundType.Normal, CurveType.Linear, 2, 200, new List<Vector2> { new Vector2(300, 100) }, null, 0) { EndTime = 750 };
        slider.Recalculate(false);
        slider.BodySprite.Update();
        Assert.Contains(slider.BodySprite, slider.Decorations);
        Assert.Equal(new Vector2(250, 100), slider.BodySprite.Velocity);
        Assert.Equal(new Vector2(slider.BodySprite.Width, slider.BodySprite.Height) / 2f, slider.BodySprite.OriginPosition);
        // The product of tint alpha and opacity reaching 255 means the ball is drawn fully opaque.
        Assert.Equal(255 * 1f, slider.BodySprite.Tint.A * slider.BodySprite.Opacity);
        Assert.Equal(slider.BodySprite.FieldToScreen(slider.Position), fenvivik.GameBase.Window.FieldToScreen(slider.Position));
    }

    [Fact]
    public void ScoreCountsComboAndBreaksItOnMiss()
    {
        // Three hits build a combo of 3, the miss resets it and MaxCombo keeps 3. Accuracy is
        // (300+300+100+0) over 4·300 = 700/1200 ≈ 0.583, compared to three places.
        Score score = new Score((Beatmap)null, "player");
        score.AddHit(HitResult.Hit300, 1);
        score.AddHit(HitResult.Hit300, 1);
        score.AddHit(HitResult.Hit100, 1);
        Assert.Equal(3, score.CurrentCombo);
        score.AddHit(HitResult.Miss, 1);
        Assert.Equal(0, score.CurrentCombo);
        Assert.Equal(3, score.MaxCombo);
        Assert.Equal((300 + 300 + 100) / 1200f, score.GetAccuracy(), 3);
    }

    [Fact]
    public void PlayJudgesPressesAndMissesIntoTheScore()
    {
        HitObjectWrapper manager = Manager();
        // The early circle lies 1000 ms in the past, well beyond its 150 ms window at time 0, and
        // away from the press position.
        HitCircle early = new HitCircle(manager, new Vector2(300, 300), -1000, false);
        HitCircle now = new HitCircle(manager, new Vector2(100, 100), 0, false);
        manager.HitObjects.Add(early);
        manager.HitObjects.Add(now);
        Score score = new Score((Beatmap)null, "player");
        HitObjectManager.ObjectEventHandler judged = (result, message, h) => score.AddHit(result, 1);
        // The press at (105,98) is a few units from the circle due now and lands at its exact
        // time, so it scores 300 through the handler.
        Assert.Equal(HitResult.Hit300, manager.HitAt(new Vector2(105, 98), judged));
        Assert.Equal(1, score.CurrentCombo);
        // The update sweeps past circles: the early one is judged Miss through the same handler,
        // which counts the miss and resets the combo to 0.
        manager.UpdateHitObjects(judged);
        Assert.Equal(HitResult.Miss, early.HitWindow);
        Assert.Equal(1, score.Count300);
        Assert.Equal(1, score.CountMiss);
        Assert.Equal(0, score.CurrentCombo);
    }

    [Theory]
    [InlineData(6.0, "Hit300")]
    [InlineData(4.2, "Hit100")]
    [InlineData(2.5, "Hit50")]
    [InlineData(0.0, "Miss")]
    public void SpinnerIsJudgedBySpins(double turns, string expected)
    {
        RotationSpinner spinner = new RotationSpinner(Manager(), 0, 1000, HitObjectSoundType.Normal);
        // There are 101 samples 10 ms apart. Each puts the cursor on a 50-unit circle around the
        // spinner at an angle growing evenly to `turns` full turns by 1000 ms, so 0 turns leaves
        // it still at angle 0.
        for (int time = 0; time <= 1000; time += 10)
        {
            double angle = time / 1000.0 * 2 * System.Math.PI * turns;
            spinner.TrackRotation(spinner.Position + new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * 50, time);
        }
        Assert.Equal(expected, spinner.JudgeSpins().ToString());
    }

    [Fact]
    public void TaikoSpinnerLoadsWithItsSprites()
    {
        // Built with true and left without mods. The test only checks that creating a spinner
        // queues transformations on at least one of its decorations.
        DifficultyRestoringPlayer manager = new DifficultyRestoringPlayer(true) { Beatmap = new Beatmap(), ActiveMods = fenvivik_common.Mods.None };
        manager.UpdateVariables();
        SpinnerObject spinner = manager.CreatePlayfield().CreateSpinner(1000, 3000, HitObjectSoundType.Normal, HitObjectItem.None, HitObjectItem.None, default, 100, string.Empty);
        Assert.Contains(spinner.Decorations, d => d.Transformations.Count > 0);
    }

    /// <summary>
    /// Runs a play of the current beatmap from 0 to 2800 ms on its paused track, a frame every stepMs;
    /// press gives where the bound left-click key is held at a time (null: not held).
    /// </summary>
    static Score RunPlay(int stepMs, System.Func<int, Vector2?> press)
    {
        // The chat overlay layer that the play's settings overlay asks about once the play ends.
        PlayfieldState.OverlayGroup = PlayfieldState.OverlayGroup ?? new SpriteManager2(true);
        // The new player is made current before Initialize runs.
        Player player = Player.Current = new Player();
        player.Initialize();
        // With the track paused, play time moves only through the Seek on each frame, so frames
        // follow the loop's times rather than the wall clock.
        TimingHelper.Pause();
        // Stops at 2800 ms or as soon as the play reports it is no longer playing.
        for (int time = 0; time <= 2800 && Player.IsPlaying; time += stepMs)
        {
            TimingHelper.Seek(time);
            Vector2? cursor = press(time);
            // When not pressing, the cursor is parked at (500,380), away from the map's circles.
            InputState.gamefieldPosition = cursor ?? new Vector2(500, 380);
            // The key is removed on every frame and added back only while press returns a
            // position, so a press lasts exactly the frames it covers. InputState.Update then
            // turns this into the frame's input.
            InputState.pressedKeys.Remove(KeyBindings.GetKey(InputAction.LeftClick));
            if (cursor != null)
                InputState.pressedKeys.Add(KeyBindings.GetKey(InputAction.LeftClick));
            InputState.Update();
            player.Update();
        }
        // The score is read before Dispose, and the timing helper is reset afterwards so the next
        // play starts clean.
        Score score = Player.CurrentScore;
        player.Dispose();
        TimingHelper.Reset();
        return score;
    }

    [Fact]
    public void ReplayedPlayIsJudgedFromItsRecordedInputAndKeepsNoNewScore()
    {
        string songs = Path.Combine(Path.GetTempPath(), "fenvivik-replay-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(songs);
        using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(songs, "audio.wav"))))
        {
            // This writes a silent 16-bit stereo PCM WAV at 44100 Hz, 4 bytes per frame for 4
            // seconds, so 705600 data bytes. RIFF's size field is 36 plus that, and the track
            // outlasts the 2800 ms run.
            w.Write("RIFF".ToCharArray()); w.Write(36 + 44100 * 4 * 4); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(44100 * 4 * 4); w.Write(new byte[44100 * 4 * 4]);
        }
        // The map has three circles at 500, 1000 and 1500 ms under one timing point of 500 ms per
        // beat.
        File.WriteAllText(Path.Combine(songs, "map.osu"), "fenvivik file format v14\n\n[General]\nAudioFilename: audio.wav\nMode: 0\n\n[Metadata]\nTitle:Replay\n\n[Difficulty]\nHPDrainRate:2\nCircleSize:4\nOverallDifficulty:5\nApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[TimingPoints]\n0,500,4,2,0,60,1,0\n\n[HitObjects]\n100,100,500,1,0\n300,200,1000,1,0\n400,300,1500,1,0\n");
        BeatmapManager.currentFolder = songs;
        BeatmapManager.SetCurrent(new Beatmap(Path.Combine(songs, "map.osu")));
        Directory.CreateDirectory(ResourceCache.GetDirectory());
        // Counted before the play, so the one file that appears afterwards is the saved replay.
        int files = Directory.GetFiles(ResourceCache.GetDirectory()).Length;
        // On time on the first circle, 80 ms late on the second, the third left to pass.
        Score played = RunPlay(10, time => time >= 500 && time < 540 ? new Vector2(100, 100) : time >= 1080 && time < 1120 ? new Vector2(300, 200) : (Vector2?)null);
        Assert.Equal(new[] { 1, 1, 0, 1 }, new int[] { played.Count300, played.Count100, played.Count50, played.CountMiss });
        string[] written = Directory.GetFiles(ResourceCache.GetDirectory());
        // Exactly one new file means the play saved one replay.
        Assert.Equal(files + 1, written.Length);

        // The replay is read back from the score's file and stepped at other times with no input of its own.
        string file = System.Array.Find(written, f => f.Contains(played.GetCode()));
        InputState.ReplayScore = ResourceCache.LoadFromPath(file, false);
        InputState.SetReplaying(true);
        ModState.CurrentMods = (fenvivik.Helpers.Obfuscated<fenvivik_common.Mods>)fenvivik_common.Mods.Hidden;
        // Frames are 23 ms apart, off the recorded 10 ms grid, and the test never presses, so any
        // hit must come from the recorded input.
        Score replayed = RunPlay(23, time => null);
        Assert.Equal(fenvivik_common.Mods.Hidden, (fenvivik_common.Mods)ModState.CurrentMods);
        ModState.CurrentMods = (fenvivik.Helpers.Obfuscated<fenvivik_common.Mods>)fenvivik_common.Mods.None;
        Assert.Equal(new[] { 1, 1, 0, 1 }, new int[] { replayed.Count300, replayed.Count100, replayed.Count50, replayed.CountMiss });
        Assert.True(replayed.Passed);
        Assert.Equal(files + 1, Directory.GetFiles(ResourceCache.GetDirectory()).Length);
        Assert.False(InputState.IsReplaying());
        File.Delete(file);
    }

    // A map made for catch plays as catch; a standard map played after it plays in the chosen mode, standard.
    [Fact]
    public void StandardMapAfterACatchMapPlaysAsStandard()
    {
        string songs = Path.Combine(Path.GetTempPath(), "fenvivik-modes-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(songs);
        // Writes 2.osu for mode 2 and 0.osu for mode 0. Both are the same one-circle map apart
        // from their mode and title.
        foreach (string mode in new[] { "2", "0" })
            File.WriteAllText(Path.Combine(songs, mode + ".osu"), "fenvivik file format v14\n\n[General]\nAudioFilename: audio.wav\nMode: " + mode + "\n\n[Metadata]\nTitle:Mode" + mode + "\n\n[Difficulty]\nHPDrainRate:2\nCircleSize:4\nOverallDifficulty:5\nApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[TimingPoints]\n0,500,4,2,0,60,1,0\n\n[HitObjects]\n100,100,500,1,0\n");
        BeatmapManager.currentFolder = songs;
        Player.SetPlayMode(fenvivik_common.PlayModes.Fenvivik);
        BeatmapManager.SetCurrent(new Beatmap(Path.Combine(songs, "2.osu")));
        Assert.Equal(fenvivik_common.PlayModes.CatchTheBeat, RunPlay(100, time => null).Mode);
        BeatmapManager.SetCurrent(new Beatmap(Path.Combine(songs, "0.osu")));
        Assert.Equal(fenvivik_common.PlayModes.Fenvivik, RunPlay(100, time => null).Mode);
        // The chosen mode is not overwritten by the catch play before it.
        Assert.Equal(fenvivik_common.PlayModes.Fenvivik, Player.GetCurrentMode());
        BeatmapManager.SetCurrent(null);
    }

    // The Bottom progress bar stands at the bottom edge of the window: its Window-field position is in 480-high units.
    [Fact]
    public void BottomProgressBarRunsAlongTheWindowBottom()
    {
        SpriteManager2 sprites = new SpriteManager2(true);
        new ProgressBar2(sprites, fenvivik.GameModes.Play.Components.ProgressBarTypes.Bottom);
        Sprite bar = (Sprite)sprites.Items[0];
        // 477 units down on the 480-high field times the window ratio gives the bar's screen y,
        // and x stays at the left edge.
        Assert.Equal(new Vector2(0, 477 * fenvivik.GameBase.Window.GetRatio()), bar.FieldToScreen(bar.Velocity));
    }

    // The FPS counter's backing box and glow line stand in the top right corner, the box 80 by 30 units.
    [Fact]
    public void FpsCounterStandsInTheTopRightCorner()
    {
        ComboBanner counter = new ComboBanner(new FrameProfiler(1000), "fps");
        // The two sprites are private fields, read by reflection under the names background and
        // glow.
        Sprite[] sprites = System.Array.ConvertAll(new[] { "background", "glow" }, name => (Sprite)typeof(ComboBanner).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(counter));
        foreach (Sprite sprite in sprites)
            Assert.Equal(new Vector2(fenvivik.GameBase.Window.Width, 0), sprite.FieldToScreen(sprite.Velocity));
        // The drawn size is the draw scale times the texture size, which must equal 80 by 30 units
        // at the window's ratio.
        Assert.Equal(new Vector2(80, 30) * fenvivik.GameBase.Window.GetRatio(), sprites[0].GetDrawScale() * new Vector2(sprites[0].Width, sprites[0].Height));
        counter.Dispose();
    }

    // In a solo play the in-play options open when the pointer moves to the bottom, and their boxes apply.
    [Fact]
    public void InPlayOptionsOpenAtTheBottomAndTheirBoxesApply()
    {
        BeatmapManager.SetCurrent(new Beatmap());
        Player.Current = new Player();
        // The pointer starts away from the bottom before the overlay exists, so the later move to
        // y = 700 is what opens it.
        Input2.SetMousePosition(new Vector2(500, 300));
        OptionsOverlay options = new OptionsOverlay(fenvivik.GameBase.Instance);
        bool hitsounds = fenvivik.GameBase.DisableHitsounds;
        try
        {
            fenvivik.GameBase.IsActive = true;
            Input2.SetMousePosition(new Vector2(500, 700));
            options.Update();
            Assert.True(options.IsOverlayOpen);
            ((CheckBox2)typeof(OptionsOverlay).GetField("hitsoundsOption", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(options)).Sprites[0].Click();
            Assert.Equal(!hitsounds, fenvivik.GameBase.DisableHitsounds);
        }
        finally
        {
            // Restores the flag and static objects whether or not the assertions held.
            fenvivik.GameBase.DisableHitsounds = hitsounds;
            options.Dispose();
            Player.Current = null;
            BeatmapManager.SetCurrent(null);
        }
    }

    // The in-play options' slider starts from the kept dim, and in play the background is dimmed by it (its
    // sprites draw at 1 - their layer's Alpha); outside play it is not dimmed.
    [Fact]
    public void InPlayDimSliderDimsTheBackgroundInPlay()
    {
        // The mode and the kept dim are saved so the finally block can restore them.
        fenvivik.FenvivikModes mode = fenvivik.GameBase.Mode;
        double dim = ConfigBindings.BackgroundDim.Value;
        BeatmapManager.SetCurrent(new Beatmap());
        OptionsOverlay options = new OptionsOverlay(fenvivik.GameBase.Instance);
        BackgroundLayer background = fenvivik.GameBase.Background = new BackgroundLayer();
        SpriteManager2 layer = (SpriteManager2)typeof(BackgroundLayer).GetField("parallaxSprites", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(background);
        try
        {
            ProgressIndicator slider = (ProgressIndicator)typeof(OptionsOverlay).GetField("indicator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(options);
            Assert.Equal(dim, slider.Value);
            fenvivik.GameBase.Mode = fenvivik.FenvivikModes.Play;
            // Moving the slider to 60 writes straight into the BackgroundDim config value.
            slider.Update(60, true, true);
            Assert.Equal(60, ConfigBindings.BackgroundDim.Value);
            // The layer's Alpha moves toward its target over updates, so 300 updates let it
            // settle: 60 dim gives 0.6 in play and 0 in the menu.
            for (int i = 0; i < 300; i++)
                background.Update();
            Assert.Equal(0.6f, layer.Alpha, 2);
            fenvivik.GameBase.Mode = fenvivik.FenvivikModes.Menu;
            for (int i = 0; i < 300; i++)
                background.Update();
            Assert.Equal(0f, layer.Alpha, 2);
        }
        finally
        {
            fenvivik.GameBase.Mode = mode;
            ConfigBindings.BackgroundDim.Value = dim;
            options.Dispose();
            fenvivik.GameBase.Background = null;
            background.Dispose();
            BeatmapManager.SetCurrent(null);
        }
    }
}
