/*
 * Starts the built game as a separate process in a fresh folder through GameProcess, then checks
 * it from outside by waiting for windows, closing them, reading exit codes and polling for
 * relaunched processes by their command-line argument. The update tests write a config that points
 * the game at a server process on a free loopback port, which serves a release folder. The
 * restore-scores test calls into the game's code in-process instead, resetting the resource cache
 * so that maintenance reloads it. Tests that make the game restart find the new process and kill
 * it themselves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The start jobs, each run as a user runs the program: the built game under Mono in a folder of its own.
/// </summary>
public class StartTests
{
    /// <summary>
    /// The switch is used both to start the game directly and to recognise a process that the game
    /// relaunched itself.
    /// </summary>
    static readonly string RelaunchSwitch = StringTable.Lookup(1402587321);

    [Fact]
    public void StartWithArgumentOpensWindowAndClosingExitsCleanly()
    {
        string folder = GameProcess.NewGameFolder();
        using (Process game = GameProcess.Start(folder, RelaunchSwitch))
        {
            Assert.True(GameProcess.WaitForWindow(60000), "no window opened");
            Assert.False(game.HasExited, "the game loop ended by itself");
            GameProcess.CloseWindows(game);
            Assert.True(game.WaitForExit(30000), "closing the window did not end the process");
            Assert.Equal(0, game.ExitCode);
        }
    }

    [Fact]
    public void NoArgumentRunsUpdateAgainstTheUpdaterThenRelaunches()
    {
        string folder = GameProcess.NewGameFolder();
        // This empty file, named from the table, is also written by the portable and marker tests,
        // each of which also points the game at a server.
        File.WriteAllBytes(Path.Combine(folder, StringTable.Lookup(1402567239)), new byte[0]);
        string release = Path.Combine(folder, "release");
        Directory.CreateDirectory(release);
        File.WriteAllText(Path.Combine(release, "notes.txt"), "new release");
        int port = FreePort();
        // The config sends the game to the local server started below. The trailing newline ends
        // the single setting.
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "ServerUrl = http://127.0.0.1:" + port + "/\n");

        // The server takes the port and the release folder as quoted arguments. It is killed in
        // finally, so a failed assert does not leave it running.
        Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.exe") + "\" " + port + " \"" + release + "\"") { UseShellExecute = false });
        try
        {
            using (Process first = GameProcess.Start(folder))
                Assert.True(first.WaitForExit(90000), "the update dialog did not finish");
            // notes.txt appearing in the game folder with the release's text shows that the update
            // copied the release files.
            Assert.Equal("new release", File.ReadAllText(Path.Combine(folder, "notes.txt")));

            Process relaunched = null;
            // The relaunched game is started by the first process, so the test holds no handle to
            // it. Up to 120 checks with 250 ms sleeps between them give about 30 seconds.
            for (int i = 0; i < 120 && relaunched == null; i++, Thread.Sleep(250))
                relaunched = GameProcess.FindByArgument(folder, RelaunchSwitch);
            Assert.NotNull(relaunched);
            Assert.True(GameProcess.WaitForWindow(60000), "the relaunched game opened no window");
            GameProcess.CloseWindows();
            // This process was found rather than started here, so its end is awaited through
            // GameProcess.
            Assert.True(GameProcess.WaitForEnd(relaunched, 30000), "closing the relaunched game did not end it");
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void UninstallSwitchRemovesTheGameFolder()
    {
        string folder = GameProcess.NewGameFolder();
        using (Process game = GameProcess.Start(folder, StringTable.Lookup(1402567256)))
            Assert.True(game.WaitForExit(90000), "the uninstall dialog did not finish");
        // The missing executable is taken as the sign that the folder was removed.
        Assert.False(File.Exists(Path.Combine(folder, "fenvivik.exe")));
    }

    [Fact]
    public void PortableModeWithoutArgumentRunsTheGameInItsOwnProcess()
    {
        string folder = GameProcess.NewGameFolder();
        File.WriteAllBytes(Path.Combine(folder, StringTable.Lookup(1402587429)), new byte[0]);
        File.WriteAllBytes(Path.Combine(folder, StringTable.Lookup(1402567239)), new byte[0]);
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "ServerUrl = http://127.0.0.1:" + FreePort() + "/\n");
        using (Process game = GameProcess.Start(folder))
        {
            // WaitForExit returning false after 30 s means the process is still running rather
            // than having exited to relaunch.
            Assert.False(game.WaitForExit(30000), "the game did not run");
            Assert.True(GameProcess.WaitForWindow(60000), "no window opened");
            // No process carrying the relaunch switch shows that the game ran in its own process.
            Assert.Null(GameProcess.FindByArgument(folder, RelaunchSwitch));
            GameProcess.CloseWindows(game);
            Assert.True(game.WaitForExit(30000), "closing the window did not end the process");
            Assert.Equal(0, game.ExitCode);
        }
    }

    [Fact]
    public void CleanupSwitchDeletesCopiedLibrariesAndRestartsWithoutArguments()
    {
        string folder = GameProcess.NewGameFolder();
        string library = Path.Combine(folder, StringTable.Lookup(1402550008));
        File.WriteAllBytes(library, new byte[0]);
        using (Process game = GameProcess.Start(folder, StringTable.Lookup(1402550165)))
            Assert.True(game.WaitForExit(60000));
        Assert.False(File.Exists(library));
        Process restarted = null;
        // Passing null searches for the restart without arguments that this test expects.
        for (int i = 0; i < 120 && restarted == null; i++, Thread.Sleep(250))
            restarted = GameProcess.FindByArgument(folder, null);
        Assert.NotNull(restarted);
        // The restarted game would otherwise keep running after the test.
        restarted.Kill();
    }

    [Fact]
    public void CleanupMarkerFileRestartsOnceThenTheGameRuns()
    {
        string folder = GameProcess.NewGameFolder();
        string marker = Path.Combine(folder, StringTable.Lookup(1402550266));
        File.WriteAllBytes(marker, new byte[0]);
        File.WriteAllBytes(Path.Combine(folder, StringTable.Lookup(1402567239)), new byte[0]);
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "ServerUrl = http://127.0.0.1:" + FreePort() + "/\n");
        using (Process game = GameProcess.Start(folder, RelaunchSwitch))
            Assert.True(game.WaitForExit(60000));
        // Existence is read before the delete, so the marker is removed even when the assert below
        // fails.
        bool left = File.Exists(marker);
        File.Delete(marker); // else a failed run would go on restarting itself
        Assert.False(left);
        Process relaunched = null;
        // At 240 checks × 250 ms, this waits about 60 seconds, twice the other polls, since the
        // game first restarts once before relaunching.
        for (int i = 0; i < 240 && relaunched == null; i++, Thread.Sleep(250))
            relaunched = GameProcess.FindByArgument(folder, RelaunchSwitch);
        Assert.NotNull(relaunched);
        relaunched.Kill();
    }

    [Fact]
    public void RestoreScoresMaintenanceReadsEachLocalScoreOnce()
    {
        Score score = new Score { BeatmapHash = Guid.NewGuid().ToString("N"), PlayerName = "player", Date = DateTime.Now };
        ResourceCache.Add(score);
        // Clearing the key map and the loaded flag makes RunMaintenance read the scores again.
        // Assert.Single then checks that the one added score appears once, not duplicated.
        ResourceCache.filesByKey = null;
        ResourceCache.isLoaded = false;
        try
        {
            fenvivik.GameBase.RunMaintenance(true);
            Assert.Single(ResourceCache.filesByKey[score.BeatmapHash]);
        }
        finally
        {
            // The whole cache directory is deleted recursively, removing the added score's files.
            Directory.Delete(ResourceCache.GetDirectory(), true);
        }
    }

    [Fact]
    public void ConfigSwitchOpensTheLauncherSettingsAndClosingEndsTheProcess()
    {
        string folder = GameProcess.NewGameFolder();
        using (Process game = GameProcess.Start(folder, "-config"))
        using (Process search = Process.Start(new ProcessStartInfo("timeout", "60 xdotool search --sync --onlyvisible --name \"Launcher Configuration\"") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            Assert.True(search.WaitForExit(60000) && search.ExitCode == 0, "the Configuration form did not open");
            GameProcess.CloseWindows(game);
            Assert.True(game.WaitForExit(30000), "closing the form did not end the process");
        }
    }

    /// <summary>
    /// Binding port 0 makes the system assign a free loopback port. The port is read from the
    /// endpoint, then the listener is stopped so the game or server can bind it.
    /// </summary>
    internal static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
