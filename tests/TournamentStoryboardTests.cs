/*
 * Runs a real game process against a local server to check that the tourney flag file opens the
 * tournament screen, and parses a storyboard's [Events] section through HitObjectWrapper. The
 * first test writes the config into a fresh game folder and starts the game. It then waits on the
 * server's log for the login and the lobby join, and polls the game's runtime log for a marker
 * line. The second test writes a temporary .osu, makes it the current beatmap, and checks its
 * breaks, sprites, animation and their transformations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using fenvivik.GameplayElements.Beatmaps;
using Xunit;

public class TournamentStoryboardTests
{
    /// <summary>
    /// The tourney flag file opens the tournament screen, which waits for the game-server session first.
    /// </summary>
    [Fact]
    public void TourneyFlagFileOpensTheTournamentScreenAfterTheSession()
    {
        string folder = GameProcess.NewGameFolder();
        int port = StartTests.FreePort();
        // The config points the game at the local server's port and logs in as host, the name the
        // server's log lines are checked for.
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "UserName = host\nServerUrl = http://127.0.0.1:" + port + "\n");
        // An empty tournament.cfg is enough, since its presence is the flag.
        File.WriteAllText(Path.Combine(folder, "tournament.cfg"), string.Empty);
        string log = Path.Combine(folder, StringTable.Lookup(1402550213), "runtime.log");
        using (OnlineTests.Server server = new OnlineTests.Server(port))
        {
            Process game = GameProcess.Start(folder, StringTable.Lookup(1402587321));
            try
            {
                Assert.True(server.WaitFor("login host", 60000), "the game did not log in");
                Assert.True(server.WaitFor("host is in the lobby", 30000), "the match list did not join the lobby");
                Stopwatch watch = Stopwatch.StartNew();
                // Polls every 250 ms for up to 30 seconds. The log may not exist yet, so
                // File.Exists is checked before reading.
                while (watch.ElapsedMilliseconds < 30000 && !(File.Exists(log) && ReadShared(log).Contains(StringTable.Lookup(1402534734))))
                    Thread.Sleep(250);
                Assert.Contains(StringTable.Lookup(1402534734), ReadShared(log));
            }
            finally
            {
                // The game is killed if it is still running, so it does not outlive the test.
                if (!game.HasExited)
                    game.Kill();
            }
        }
    }

    static string ReadShared(string path)
    {
        // FileShare.ReadWrite lets the log be opened while the running game still holds it open
        // for writing.
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    /// <summary>
    /// Storyboards: the [Events] sprites and animations are built with their commands as transformations, and the breaks.
    /// </summary>
    [Fact]
    public void StoryboardEventsBecomeSpritesWithTransformations()
    {
        string songs = Path.Combine(Path.GetTempPath(), "fenvivik-sb-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(songs, "S"));
        // The events are a background, a break from 5000 to 9000, and a foreground sprite with
        // nested commands for a fade (1000 to 2000) and a move (1000 to 3000). A three-frame
        // background animation follows, with a nested scale to 2.
        File.WriteAllText(Path.Combine(songs, "S", "S [N].osu"), "fenvivik file format v14\n\n[General]\nAudioFilename: audio.mp3\n\n[Events]\n0,0,\"bg.jpg\",0,0\n2,5000,9000\n"
            + "Sprite,Foreground,Centre,\"star.png\",320,240\n F,0,1000,2000,0,1\n M,1,1000,3000,100,100,200,200\n"
            + "Animation,Background,TopLeft,\"frame.png\",0,0,3,100,LoopForever\n_S,0,500,,2\n\n[HitObjects]\n256,192,1000,1,0\n");
        BeatmapManager.currentFolder = songs;
        Beatmap beatmap = new Beatmap(Path.Combine(songs, "S", "S [N].osu"));
        BeatmapManager.SetCurrent(beatmap);
        HitObjectWrapper manager = new HitObjectWrapper(false) { Beatmap = beatmap };
        manager.LoadStoryboard();

        // Items holds the breaks by start time, here the single one at 5000.
        Assert.Equal(new[] { 5000 }, manager.Storyboard.Items.Select(b => b.Time).ToArray());
        AnimatedSprite animation = Assert.IsType<AnimatedSprite>(manager.Storyboard.Markers[0]);
        TextureSprite sprite = Assert.IsType<TextureSprite>(manager.Storyboard.Markers[1]);
        Assert.Equal(LayerType.Foreground, sprite.Group);
        Assert.Equal(new[] { TransformType.Fade, TransformType.Movement }, sprite.Sprite.Transformations.Select(t => t.Type).ToArray());
        // The sprite's Time is the start of its commands, 1000.
        Assert.Equal(1000, sprite.Time);
        Assert.Equal(2f, animation.Sprite.Transformations.Single().EndValue);
        // Moving the start from 1000 to 1500 shifts the commands by 500, so the move's end goes
        // from 3000 to 3500.
        sprite.SetStartTime(1500);
        Assert.Equal(3500, sprite.Sprite.Transformations[1].EndTime);
    }
}
