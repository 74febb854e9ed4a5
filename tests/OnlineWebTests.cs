/*
 * Exercises the game's online web features against a local test server over real HTTP: the beatmap
 * listing and how its lines are parsed, downloads from the listing into the songs folder, row
 * thumbnails and layout, score submission and online scores, error reports, and map package
 * submission. WebStandIn writes two zipped map sets into a fresh game folder, points
 * ConfigBindings.ServerUrl at its port and starts OnlineTests.Server over them. Each test that
 * needs the server creates one in a using block, so the server is disposed afterwards. Work the
 * game schedules is advanced by Pump, and tests assert only after it returns. Several tests set
 * static state such as BeatmapManager.currentFolder or config bindings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Helpers;
using fenvivik_common.Libraries.Osz2;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class OnlineWebTests
{
    /// <summary>
    /// Map text with {0} as the title and {1} as the artist, shared by the zipped sets, the
    /// submitted package and the score test's hash.
    /// </summary>
    const string Map = "fenvivik file format v14\n\n[General]\nAudioFilename: audio.wav\nMode: 0\n\n[Metadata]\nTitle:{0}\nArtist:{1}\nCreator:tester\nVersion:Normal\nTags:stand in\n\n[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n100,100,1000,1,0\n";

    /// <summary>
    /// The stand-in over a folder holding two .osz files, on the port the client's web paths were made with.
    /// </summary>
    sealed class WebStandIn : IDisposable
    {
        /// <summary>
        /// Fresh game folder that holds the unzipped map folders, the sets folder of .osz files
        /// and, in some tests, a Songs folder.
        /// </summary>
        internal readonly string Folder = GameProcess.NewGameFolder();
        readonly OnlineTests.Server server;

        internal WebStandIn()
        {
            // ServerUrl is first set to a free port; then the port is read back from
            // LocalisedStrings.PathE and ServerUrl is set again, so the URL ends on the same port
            // as PathE and the server started below listens there.
            ConfigBindings.ServerUrl.Value = "http://127.0.0.1:" + StartTests.FreePort() + "/";
            int port = new Uri(LocalisedStrings.PathE).Port;
            ConfigBindings.ServerUrl.Value = "http://127.0.0.1:" + port + "/";
            string sets = Path.Combine(Folder, "sets");
            foreach (string name in new[] { "Blue Sky|Alpha", "Night Road|Beta" })
            {
                string dir = Path.Combine(Folder, name.Split('|')[0]);
                Directory.CreateDirectory(dir);
                // Split turns "Blue Sky|Alpha" into ["Blue Sky", "Alpha"], which become the format
                // arguments, giving Title:Blue Sky and Artist:Alpha.
                File.WriteAllText(Path.Combine(dir, "map.osu"), string.Format(Map, name.Split('|')));
                // An 8 by 6 PNG goes into every set; the thumbnail test checks the width of 8
                // against it.
                using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(8, 6))
                    image.Save(Path.Combine(dir, "bg.png"), System.Drawing.Imaging.ImageFormat.Png);
                Directory.CreateDirectory(sets);
                // Zips the map folder recursively, with the null filter taking every file, into
                // sets/<title>.osz, e.g. sets/Blue Sky.osz.
                new FastZip().CreateZip(Path.Combine(sets, name.Split('|')[0] + ".osz"), dir, true, null);
            }
            // The game folder and the sets folder are passed as quoted arguments, so paths with
            // spaces stay whole.
            server = new OnlineTests.Server(port, " \"" + Folder + "\" \"" + sets + "\"");
        }

        /// <summary>
        /// Tests assert on the result, so a true value means the server reported the text within
        /// the time given.
        /// </summary>
        internal bool WaitFor(string text, int milliseconds) => server.WaitFor(text, milliseconds);

        /// <summary>
        /// Runs the game's scheduled work until the condition holds or ten seconds pass.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before each update, so if it already holds, no scheduled
            // work runs. On timeout the method returns quietly, and the caller's asserts report
            // the failure.
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                GameBase.Scheduler.Update();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The listing as BeatmapSelectScreen asks for it, one entry a line.
        /// </summary>
        internal List<BeatmapEntry> Search(string query)
        {
            // The query is URL-encoded and the credentials are sent empty.
            pWebRequest request = new pWebRequest(BuildInfo.GetApiEndpoint() + "web/fenvivik-search.php?q=" + GeneralHelper.UrlEncodeParam(query) + "&r=4&m=-1&d=0&p=0&username=&password=");
            request.BlockingPerform();
            // The first line of the reply is a count, and each further non-empty line is one
            // listing. For example, "2\n<row>\n<row>\n" gives two entries, and RemoveEmptyEntries
            // drops the trailing blank line.
            string[] reply = request.ResponseString.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<BeatmapEntry> entries = new List<BeatmapEntry>();
            for (int i = 1; i < reply.Length; i++)
                entries.Add(new BeatmapEntry(reply[i]));
            // The parsed rows must match the server's count; an empty reply would fail at
            // reply[0].
            Assert.Equal(entries.Count, int.Parse(reply[0]));
            return entries;
        }

        public void Dispose() => server.Dispose();
    }

    [Fact]
    public void OnlineSearchListsTheFolderAndTextNarrowsIt()
    {
        using (WebStandIn server = new WebStandIn())
        {
            // The string-table query returns both sets, while "night" narrows the listing to the
            // set whose title matches.
            Assert.Equal(2, server.Search(StringTable.Lookup(1402508311)).Count);
            BeatmapEntry found = Assert.Single(server.Search("night"));
            Assert.Equal("Night Road", found.Title);
            Assert.Equal("Beta", found.Artist);
        }
    }

    // The online search box, empty as its screen opens, is hit by a click on it, so that it can take the keyboard.
    [Fact]
    public void EmptySearchBoxIsHitByAClickOnIt()
    {
        // The box has size 18, stands at (20, 20) and is 300 wide. Field points are mapped to
        // screen coordinates before the hit test, so (200, 30) falls inside the box and (200, 60)
        // falls below it.
        EmptyTextSprite box = new EmptyTextSprite(18, new Microsoft.Xna.Framework.Vector2(20f, 20f), 300f, false, 1.1f);
        Assert.True(box.Frame.HitTest(box.Frame.FieldToScreen(new Microsoft.Xna.Framework.Vector2(200f, 30f))));
        Assert.False(box.Frame.HitTest(box.Frame.FieldToScreen(new Microsoft.Xna.Framework.Vector2(200f, 60f))));
        box.Dispose();
    }

    [Fact]
    public void ListingLineIsReadByPosition()
    {
        // Fields are read by position after splitting on '|': 0 is the filename, 3 the creator, 7
        // the id, 8 the plays, 11 the ranking and 13 the tags split on commas. Here field 7 ("7")
        // gives BeatmapId 7.
        BeatmapEntry entry = new BeatmapEntry("7 A - T.osu|T|A|me|pending|9.5|2020-01-02|7|12|0|0|3||x,y");
        Assert.Equal("7 A - T.osu", entry.Filename);
        Assert.Equal("me", entry.Creator);
        Assert.Equal(7, entry.BeatmapId);
        Assert.Equal(12, entry.Plays);
        Assert.Equal(3, entry.Ranking);
        Assert.Equal(new[] { "x", "y" }, entry.Tags);
        // A twelve-field line has no tags field and leaves Tags null; a non-numeric id ("x") makes
        // the constructor throw.
        Assert.Null(new BeatmapEntry("1|T|A|me|0|0|2020-01-02|1|0|0|0|0").Tags);
        Assert.ThrowsAny<Exception>(() => new BeatmapEntry("1|T|A|me|0|0|2020-01-02|x|0|0|0|0"));
    }

    [Fact]
    public void ClickedEntryIsStartedByTheDownloadOverlayAndLandsInTheSongsFolder()
    {
        using (WebStandIn server = new WebStandIn())
        {
            // Downloads unpack into this folder, inside the test's own game folder.
            BeatmapManager.currentFolder = Path.Combine(server.Folder, "Songs");
            BeatmapEntry entry = Assert.Single(server.Search("blue"));
            // Layout builds the row's sprites. Clicking the first one queues a FileDownloader, in
            // Waiting state, in the static OnlineLobbyOverlay.downloads; the overlay's Update then
            // moves it to Downloading.
            entry.Layout(Microsoft.Xna.Framework.Vector2.Zero);
            entry.Sprites[0].Click();
            FileDownloader download = Assert.Single(OnlineLobbyOverlay.downloads);
            Assert.Equal(DownloadStatus.Waiting, download.Parent);
            OnlineLobbyOverlay overlay = new OnlineLobbyOverlay(null);
            overlay.Initialize();
            overlay.Update();
            Assert.Equal(DownloadStatus.Downloading, download.Parent);
            // The server logs "download" when the request arrives; pumping then lets the scheduled
            // completion run.
            Assert.True(server.WaitFor("download", 10000));
            WebStandIn.Pump(() => download.Parent == DownloadStatus.Completed);
            Assert.Equal(DownloadStatus.Completed, download.Parent);
            // The unpacked .osu is expected under the id-artist-title pattern that listing
            // filenames use.
            Assert.Contains("Title:Blue Sky", File.ReadAllText(Path.Combine(BeatmapManager.currentFolder, "1 Alpha - Blue Sky.osu")));
        }
    }

    [Fact]
    public void ListedRowShowsItsSetsImageFetchedFromTheServer()
    {
        using (WebStandIn server = new WebStandIn())
        {
            BeatmapEntry entry = Assert.Single(server.Search("night"));
            entry.Layout(Microsoft.Xna.Framework.Vector2.Zero);
            // The row holds exactly one DownloadSprite. Its Update is called inside the pump
            // condition, so it is driven on each poll.
            DownloadSprite thumbnail = Assert.Single(entry.Sprites.FindAll(s => s is DownloadSprite)) as DownloadSprite;
            WebStandIn.Pump(() => { thumbnail.Update(); return thumbnail.IsDownloaded; });
            Assert.Equal(8, thumbnail.Texture.Width);
        }
    }

    // The first row stands at x 10 (BeatmapSelectScreen); the download panel covers the listing's left end up to x 122.
    [Fact]
    public void ListedRowShowsItsTitleAndArtistRightOfTheDownloadPanel()
    {
        BeatmapEntry entry = new BeatmapEntry("1|Blue Sky|Alpha|me|0|0|2020-01-02|1|0|0|0|0");
        entry.Layout(new Microsoft.Xna.Framework.Vector2(10f, 0f));
        // Find returns the first TextSprite with that text; if there is none, the null result
        // throws before the comparison.
        foreach (string text in new[] { "Blue Sky", "Alpha" })
            Assert.True(entry.Sprites.Find(s => (s as TextSprite)?.Text == text).Velocity.X > 122f);
    }

    [Fact]
    public void DownloadFailsWhenTheLastListingHeldMoreThanOneSet()
    {
        using (WebStandIn server = new WebStandIn())
        {
            BeatmapManager.currentFolder = Path.Combine(server.Folder, "Songs");
            // An empty query lists both sets, so this listing holds two. The downloader is built
            // from the first entry and started directly, without the overlay.
            FileDownloader download = new FileDownloader(server.Search(string.Empty)[0], false);
            bool? succeeded = null;
            // Stays null until FinishedHandlers reports, then holds the success flag that the pump
            // waits for.
            download.FinishedHandlers += ok => succeeded = ok;
            download.Start();
            WebStandIn.Pump(() => succeeded != null);
            Assert.False(succeeded);
            // The failed download leaves no file in the songs folder.
            Assert.Empty(Directory.GetFiles(BeatmapManager.currentFolder));
        }
    }

    [Fact]
    public void SongSelectListsOnlineScoresAfterAScoreIsSubmitted()
    {
        using (WebStandIn server = new WebStandIn())
        {
            // fileHash is the lowercase MD5 of the same text zipped into the Blue Sky set, so it
            // identifies that map.
            Beatmap beatmap = new Beatmap { fileHash = Md5(string.Format(Map, "Blue Sky", "Alpha")), fileName = "map.osu" };
            Score played = new Score(beatmap, "dave") { TotalScore = 5000, MaxCombo = 12, Count300 = 10, Count100 = 2, CountMiss = 1 };
            bool submitted = false;
            played.SubmissionComplete += s => submitted = true;
            // Submission completes outside this call; SubmissionComplete sets the flag the pump
            // waits on. Position 1 is first place for the only score.
            played.Submit();
            WebStandIn.Pump(() => submitted);
            Assert.Equal(1, played.Position);
            // With the ranking view on Top and only this beatmap loaded, the tree fetches its
            // online scores into beatmap.onlineScores and shows them as rows in localScores.
            ConfigBindings.RankingView.Value = fenvivik.GameModes.Select.RankingType.Top;
            BeatmapManager.loadedBeatmaps = new List<Beatmap> { beatmap };
            BeatmapTreeComponent tree = new BeatmapTreeComponent(null);
            tree.Initialize();
            tree.Update();
            WebStandIn.Pump(() => tree.localScores.Count > 0);
            Score score = Assert.Single(beatmap.onlineScores);
            Assert.Equal("dave", score.PlayerName);
            Assert.Equal(1, score.Position);
            // The row text starts with the score in the current culture's N0 format (5,000 in
            // English) and ends with the player's name.
            Assert.StartsWith(5000.ToString("N0"), Assert.Single(tree.localScores).Text);
            Assert.EndsWith("dave", tree.localScores[0].Text);
            // The ranking view is static config, so it is set back to Local for later tests.
            ConfigBindings.RankingView.Value = fenvivik.GameModes.Select.RankingType.Local;
            tree.Dispose();
        }
    }

    [Fact]
    public void ErrorReportArrivesAtTheStandIn()
    {
        using (WebStandIn server = new WebStandIn())
        {
            // The server's log is searched for the report's feedback text, and the wait allows 20
            // seconds.
            StatsUploader.ReportError(new ExceptionFeedback { Feedback = "it broke", Type = "Test" }, StringTable.Lookup(1402495593));
            Assert.True(server.WaitFor("it broke", 20000));
        }
    }

    [Fact]
    public void SubmittedPackageIsListed()
    {
        using (WebStandIn server = new WebStandIn())
        {
            string dir = Path.Combine(server.Folder, "new");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "new.osu"), string.Format(Map, "Fresh Upload", "Gamma"));
            // MapPackage packs the folder recursively into new.osz2 beside it; Save writes the
            // file that is posted below.
            MapPackage package = new MapPackage(Path.Combine(server.Folder, "new.osz2"));
            package.AddDirectory(dir, true);
            package.Save();
            // Posts the raw .osz2 bytes to PathE with s=0 as the set id. The first line of the
            // response is the id the server assigned, 3 here, and a search for the new title lists
            // the set under that id.
            HttpWebRequest post = (HttpWebRequest)WebRequest.Create(LocalisedStrings.PathE + "?s=0&u=me&c=1&m=");
            post.Method = "POST";
            byte[] data = File.ReadAllBytes(Path.Combine(server.Folder, "new.osz2"));
            using (Stream stream = post.GetRequestStream())
                stream.Write(data, 0, data.Length);
            using (StreamReader reader = new StreamReader(post.GetResponse().GetResponseStream()))
                Assert.Equal("3", reader.ReadLine());
            Assert.Equal(3, Assert.Single(server.Search("fresh")).BeatmapId);
        }
    }

    /// <summary>
    /// The submission form posts the set under its BeatmapSetID (the parser keeps it in beatmapId) and shows the answer.
    /// </summary>
    [Fact]
    public void SubmissionFormSendsTheSetsIdAndShowsTheAnswer()
    {
        using (WebStandIn server = new WebStandIn())
        {
            string dir = Path.Combine(server.Folder, "Songs", "Mine");
            Directory.CreateDirectory(dir);
            // Inserts BeatmapID 501 and BeatmapSetID 9 after the Tags line, so the parsed map
            // carries set id 9.
            File.WriteAllText(Path.Combine(dir, "mine.osu"), string.Format(Map, "Mine", "Delta").Replace("Tags:stand in", "Tags:stand in\nBeatmapID:501\nBeatmapSetID:9"));
            BeatmapManager.Initialize(false);
            BeatmapManager.currentFolder = Path.Combine(server.Folder, "Songs");
            BeatmapManager.SetCurrent(new Beatmap(Path.Combine(dir, "mine.osu")));
            using (ImportForm form = new ImportForm(null, false, true))
            {
                form.Show();
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // Private members are reached by reflection. The pump keeps Windows Forms messages
                // flowing with DoEvents until the form's worker is idle, and only then is
                // startUpload invoked.
                System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)typeof(ImportForm).GetField("worker", flags).GetValue(form);
                WebStandIn.Pump(() => { System.Windows.Forms.Application.DoEvents(); return !worker.IsBusy; });
                typeof(ImportForm).GetMethod("startUpload", flags).Invoke(form, null);
                // The request query must carry s=9, and the server must log that it kept set 9.
                Assert.True(server.WaitFor("?s=9&", 20000), "the set's id was not sent");
                Assert.True(server.WaitFor("submitted set 9", 5000), "the stand-in kept no set 9");
                System.Windows.Forms.Label status = (System.Windows.Forms.Label)typeof(ImportForm).GetField("statusLabel", flags).GetValue(form);
                // Waits for the upload's worker to finish, so its answer has reached the label and
                // the panel before they are read.
                WebStandIn.Pump(() => { System.Windows.Forms.Application.DoEvents(); return !worker.IsBusy; });
                Assert.Contains("submitted as set 9", status.Text);
                Assert.True(((System.Windows.Forms.Panel)typeof(ImportForm).GetField("progressPanel", flags).GetValue(form)).Visible, "the answer's panel is hidden");
            }
        }
    }

    static string Md5(string text)
    {
        // BitConverter gives uppercase hex pairs joined by hyphens ("AB-CD-..."); removing the
        // hyphens and lowering the case yields the 32-character lowercase hash.
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).ToLowerInvariant();
    }
}
