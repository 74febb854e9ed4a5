/*
 * Imports beatmaps into the song folder in the background and shows progress in a header bar at
 * the top of the screen. StartImport or ForceRun launches DoStaticImport as an async task. That
 * task either unpacks loose files and archives through rarcFile or compares the folder's entry
 * count with the last refresh count; it then scans, may wait for a bulk-removal answer, saves the
 * database and calls FinishImport. UpdateProgress draws the bar and the time estimate from the
 * static counters totalTasks and TaskDone, which the import task writes. The bar's state is two
 * flags, barHidden for faded in or out and barUp for raised or lowered, while isFinishing holds
 * the finished bar in place until delayed callbacks hide and reset it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common;
using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Select
{
    public partial class BeatmapImportNew
    {
        /// <summary>
        /// One container for every sprite of the bar; DrawContainer draws it.
        /// </summary>
        internal static SpriteManager2 importContainer = new SpriteManager2(true) { IsTransparent = true };
        internal static Sprite headerBackground;
        internal static Sprite headerAccent;
        internal static Sprite headerShadow;
        internal static Sprite progressBar;
        internal static TextSprite leftStatusText;
        internal static TextSprite rightStatusText;
        internal static TextSprite titleText;
        internal static TextSprite subtitleText;
        /// <summary>
        /// The idle accent colour. FinishImport turns the accent green and ResetProgress restores
        /// this colour.
        /// </summary>
        internal static Color accentColour = new Color(255, 204, 34);
        /// <summary>
        /// The expected task count. At 0 no import is tracked and UpdateProgress does nothing.
        /// </summary>
        internal static int totalTasks = 0;
        /// <summary>
        /// The number of files handled so far; rarcFile increments it and ResetProgress sets it
        /// back to zero.
        /// </summary>
        public static int TaskDone = 0;
        /// <summary>
        /// True from FinishImport until OnImportFinishedLate. While it is set, plain off calls and
        /// hover loss leave the bar showing.
        /// </summary>
        internal static bool isFinishing = false;
        /// <summary>
        /// Set when the folder's entry count changed or a run was forced. Together with askConfirm
        /// and more than 1000 loaded beatmaps, it brings up the bulk-removal prompt.
        /// </summary>
        internal static bool needsPrompt;
        /// <summary>
        /// Cleared by doBegin at the end of every run and set again by SetPromptMode.
        /// </summary>
        private static bool enabled = true;
        /// <summary>
        /// The game time the run began, or resumed after the prompt; the remaining-time estimate is
        /// measured from it.
        /// </summary>
        internal static int startTime;
        internal static bool isRunning = false;
        /// <summary>
        /// The running import. Its completion state decides whether StartImport may launch another
        /// run.
        /// </summary>
        private static Task AsyncLoadTask;
        private static List<float> Totals = new List<float>();
        /// <summary>
        /// The bar starts hidden and raised. bar_in and off switch barHidden, bar_down and bar_up
        /// switch barUp, and each one does nothing if the bar is already in the wanted state.
        /// </summary>
        private static bool barHidden = true;
        private static bool barUp = true;
        /// <summary>
        /// Whether a large change needs confirmation. It is also the flag DoStaticImport polls, and
        /// PromptBulkRemoval clears it to end the wait.
        /// </summary>
        private static bool askConfirm;

        internal static bool IsEnabled()
        {
            return enabled;
        }

        internal static bool IsTaskRunning()
        {
            // A task that has finished or faulted, or was never started, counts as not running.
            return AsyncLoadTask != null && !AsyncLoadTask.IsCompleted;
        }

        internal BeatmapImportNew()
        {
            // Every sprite goes into a static field and the static container, so the static
            // methods can drive them later.
            headerBackground = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopCentre, Origin2.Game, Vector2.Zero, 0.4f, true, new Color(0, 0, 0, 230), null);
            headerBackground.Size = new Vector2(700, 80);
            importContainer.Add(headerBackground);

            headerAccent = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopCentre, Origin2.Game, new Vector2(0, 50), 0.41f, true, accentColour, null);
            headerAccent.Size = new Vector2(700, 2);
            importContainer.Add(headerAccent);

            headerShadow = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopCentre, Origin2.Game, new Vector2(0, 48.5f), 0.405f, true, new Color(41, 41, 41), null);
            headerShadow.Size = new Vector2(700, 2);
            importContainer.Add(headerShadow);

            // The bar's left end sits at x = -218.75; UpdateProgress and FinishImport set its
            // width, up to 700.
            progressBar = new Sprite(GameBase.WhitePixel, SpriteType.TopCentre, Anchor.TopLeft, Origin2.Game, new Vector2(-218.75f, 48.5f), 0.406f, true, Color.White, null);
            importContainer.Add(progressBar);

            leftStatusText = new TextSprite(string.Empty, 14, new Vector2(-218.75f, 48.5f), Vector2.Zero, 0.42f, true, Color.White, true)
            {
                Field = SpriteType.TopCentre,
                Origin = Anchor.BottomLeft
            };

            importContainer.Add(leftStatusText);

            rightStatusText = new TextSprite(string.Empty, 14, new Vector2(218.75f, 48.5f), Vector2.Zero, 0.42f, true, Color.White, true)
            {
                Field = SpriteType.TopCentre,
                Origin = Anchor.BottomRight
            };

            importContainer.Add(rightStatusText);

            titleText = new TextSprite(StringTable.Lookup(1402507500), 17, new Vector2(0, 5), Vector2.Zero, 0.42f,
                                 true, Color.White, true)
            {
                Field = SpriteType.TopCentre,
                TextBold = true,
                Origin = Anchor.TopCentre
            };

            importContainer.Add(titleText);

            subtitleText = new TextSprite(string.Empty, 12, new Vector2(0, 22), Vector2.Zero, 0.42f, true, Color.White, true)
            {
                Field = SpriteType.TopCentre,
                Origin = Anchor.TopCentre
            };

            importContainer.Add(subtitleText);

            // These are the same vectors that bar_up moves each sprite to.
            headerBackground.Velocity = new Vector2(0, -48);
            headerAccent.Velocity = new Vector2(0, 2);
            headerShadow.Velocity = new Vector2(0, 0);
            progressBar.Velocity = new Vector2(-218.75f, 0);

            // Everything starts fully transparent, matching barHidden being true.
            titleText.Opacity = 0;
            subtitleText.Opacity = 0;
            leftStatusText.Opacity = 0;
            rightStatusText.Opacity = 0;
            headerBackground.Opacity = 0;
            headerAccent.Opacity = 0;
            headerShadow.Opacity = 0;
            progressBar.Opacity = 0;

            // Not clickable while hidden; bar_in and off switch this, and hovering lowers or
            // raises the bar.
            headerBackground.IsClickable = false;
            headerBackground.OnHover += OnHeaderHover;
            headerBackground.OnHoverLost += OnHeaderHoverLost;
        }

        static void bar_in()
        {
            // Fades the bar in and makes sure it is raised; the text stays hidden until bar_down
            // reveals it.
            if (barHidden)
            {
                barHidden = false;
                bar_up();
                headerBackground.IsClickable = true;
                headerBackground.FadeIn(300, EasingType.None, 0);
                headerAccent.FadeIn(300, EasingType.None, 0);
                headerShadow.FadeIn(300, EasingType.None, 0);
                progressBar.FadeIn(300, EasingType.None, 0);
            }
        }

        /// <summary>
        /// Fades out only when currently shown unless forced; a hidden bar, or the finished bar
        /// until OnImportFinished forces it off, is left as it is by a plain call.
        /// </summary>
        static void off(bool force)
        {
            // Example: doBegin runs right after FinishImport and calls off(false) while
            // isFinishing is still true, so the bar stays until OnImportFinished calls off(true) a
            // second later.
            if ((!barHidden && !isFinishing) || force)
            {
                barHidden = true;
                // Raising the bar here means the next bar_in starts from the raised layout.
                bar_up();
                headerBackground.IsClickable = false;
                headerBackground.FadeOut(300, EasingType.None, 0);
                headerAccent.FadeOut(300, EasingType.None, 0);
                headerShadow.FadeOut(300, EasingType.None, 0);
                progressBar.FadeOut(300, EasingType.None, 0);
            }
        }

        static void bar_down()
        {
            // Lowers the bar to full height and reveals the text; the status lines fade in over
            // 600 instead of 300.
            if (barUp)
            {
                barUp = false;
                headerBackground.MoveTo(Vector2.Zero, 300, EasingType.Out);
                headerAccent.MoveTo(new Vector2(0, 50), 300, EasingType.Out);
                headerShadow.MoveTo(new Vector2(0, 48.5f), 300, EasingType.Out);
                progressBar.MoveTo(new Vector2(-218.75f, 48.5f), 300, EasingType.Out);
                titleText.FadeIn(300, EasingType.None, 0);
                subtitleText.FadeIn(300, EasingType.None, 0);
                leftStatusText.FadeIn(600, EasingType.None, 0);
                rightStatusText.FadeIn(600, EasingType.None, 0);
            }
        }

        static void bar_up()
        {
            // Hides the text quickly (100) and moves the sprites back over the slower 500, leaving
            // only a strip showing.
            if (!barUp)
            {
                barUp = true;
                headerBackground.MoveTo(new Vector2(0, -48), 500, EasingType.Out);
                headerAccent.MoveTo(new Vector2(0, 2), 500, EasingType.Out);
                headerShadow.MoveTo(new Vector2(0, 0), 500, EasingType.Out);
                progressBar.MoveTo(new Vector2(-218.75f, 0), 500, EasingType.Out);
                titleText.FadeOut(100, EasingType.None, 0);
                subtitleText.FadeOut(100, EasingType.None, 0);
                leftStatusText.FadeOut(100, EasingType.None, 0);
                rightStatusText.FadeOut(100, EasingType.None, 0);
            }
        }

        internal void UpdateProgress()
        {
            // With no tracked import there is nothing to update.
            if (totalTasks == 0) return;

            // All tasks are done: finish once, since isFinishing blocks any repeat.
            if (TaskDone == totalTasks && !isFinishing)
            {
                FinishImport();
                return;
            }

            // The task ended before TaskDone reached totalTasks, so the bar is hidden and the
            // counters cleared.
            if (!IsTaskRunning() && !isFinishing)
            {
                off(false);
                ResetProgress();
                return;
            }

            leftStatusText.Text = string.Format(StringTable.Lookup(1402507403), TaskDone, totalTasks);
            // The fraction done, which stays between 0 and 1 while TaskDone is at most totalTasks.
            float c = (float)TaskDone / totalTasks;

            if (!barHidden)
            {
                // Average time per finished task times the tasks left, dividing by 1 while nothing
                // is done. Example: 20000 ms for 4 of 10 tasks gives 5000 × 6 = 30000 ms, shown as
                // 0 minutes and 30 seconds.
                float timeLeft = (float)(GameBase.Time - startTime) / (TaskDone == 0 ? 1 : TaskDone) * (totalTasks - TaskDone);
                int minutes = (int)timeLeft / 60000;
                int seconds = (int)(timeLeft % 60000) / 1000;
                string secondsText = seconds.ToString();
                // Single-digit seconds get a looked-up string put in front.
                if (secondsText.Length == 1) secondsText = StringTable.Lookup(1402489514) + secondsText;

                rightStatusText.Text = StringTable.Lookup(1402507445) + minutes.ToString() + StringTable.Lookup(1402488860) + secondsText;
            }
            // Capped at 700, so a TaskDone above totalTasks cannot draw past the bar.
            progressBar.Size = new Vector2(Math.Min(700, c * 700), 2);
        }

        internal static void FinishImport()
        {
            // Set first, so that hover loss and plain off calls keep the bar shown during the
            // green phase.
            isFinishing = true;
            bar_in();
            bar_down();
            titleText.FadeColour(Color.LimeGreen, 200, false, EasingType.None);
            headerAccent.FadeColour(Color.LimeGreen, 200, false, EasingType.None);
            progressBar.Size = new Vector2(700, 2);
            progressBar.FadeColour(Color.LimeGreen, 200, false, EasingType.None);
            leftStatusText.FadeOut(0, EasingType.None, 0);
            rightStatusText.FadeOut(0, EasingType.None, 0);
            subtitleText.Text = string.Empty;
            titleText.Text = StringTable.Lookup(1402507357);

            // The bar hides after 1000, and the reset follows 300 later, once the 300 fade-out
            // started by off(true) has run.
            GameBase.Scheduler.AddDelayed(OnImportFinished, 1000, false);
            GameBase.Scheduler.AddDelayed(OnImportFinishedLate, 1300, false);

            // Song select, multiplayer select and match setup are re-entered by changing to the
            // same mode.
            if (GameBase.Mode == FenvivikModes.SelectPlay || GameBase.Mode == FenvivikModes.SelectMulti ||
                GameBase.Mode == FenvivikModes.MatchSetup)
                GameBase.ChangeMode(GameBase.Mode, true, 0);
        }

        internal void DrawContainer()
        {
            importContainer.Draw();
        }

        internal static void ResetProgress()
        {
            // Restores the idle title and colours at once (duration 0) and zeroes the counters,
            // which stops UpdateProgress until a new total is set.
            titleText.Text = StringTable.Lookup(1402507500);
            subtitleText.Text = string.Empty;
            titleText.FadeColour(Color.White, 0, false, EasingType.None);
            progressBar.FadeColour(Color.White, 0, false, EasingType.None);
            progressBar.Size = new Vector2(0, 2);
            headerAccent.FadeColour(accentColour, 0, false, EasingType.None);

            Totals.Clear();
            totalTasks = 0;
            TaskDone = 0;
            isRunning = false;
        }

        internal static void StartImport()
        {
            // Does nothing while the game is hidden.
            if (GameBase.IsHidden) return;
            // Only one import runs at a time. A call during a run is ignored, though any flags
            // ForceRun set beforehand stay changed.
            if (!IsTaskRunning())
            {
                AsyncLoadTask = GameBase.RunAsync(DoStaticImport, StringTable.Lookup(1402511244));
            }
        }

        internal static void SetPromptMode(bool silent)
        {
            // Silent mode clears the prompt flag; either way the importer is re-enabled after
            // doBegin disabled it.
            needsPrompt = !silent;
            enabled = true;
        }

        /// <summary>
        /// Beatmap importer run asynchronously.
        /// </summary>
        private static void DoStaticImport()
        {
            isRunning = true;

            // Clears the previous run's counters and colours before the bar is shown.
            ResetProgress();
            bar_in();
            bar_down();

            // The bar is shown fully lowered and raised again after 3000.
            GameBase.Scheduler.AddDelayed(bar_up, 3000, false);

            startTime = GameBase.Time;

            // -1 marks the path that did not count the folder, so refreshCount is left alone at
            // the end.
            int beatmapCount = -1;

            // rarcFile runs first and unpacks any loose files. If it handled any, or if ignored or
            // known beatmap paths exist, no prompt is asked and the total becomes the ignored-path
            // count, replacing the total rarcFile set.
            if (rarcFile() || BeatmapManager.ignoredPaths.Count > 0 || BeatmapManager.beatmapPaths.Count > 0)
            {
                needsPrompt = false;
                totalTasks = BeatmapManager.ignoredPaths.Count;
            }
            else
            {
                // The entry count is subfolders plus files, compared with the count stored at the
                // last refresh.
                beatmapCount = Directory.GetDirectories(BeatmapManager.currentFolder).Length + Directory.GetFiles(BeatmapManager.currentFolder).Length;

                totalTasks = beatmapCount;

                if (BeatmapManager.refreshCount != beatmapCount)
                {
                    string text = null;

                    // Example: refreshCount 0 gives the no-beatmaps text and no confirmation; 120
                    // stored against 130 entries gives the new-beatmaps text; 130 against 120
                    // gives the hidden-beatmaps text.
                    if (BeatmapManager.refreshCount == 0)
                    {
                        text = LocalisationManager.GetString(FenvivikString.NoBeatmapsInstalled);
                        askConfirm = false;
                    }
                    else if (BeatmapManager.refreshCount < beatmapCount)
                    {
                        text = LocalisationManager.GetString(FenvivikString.NewBeatmapsInstalled);
                    }
                    else
                    {
                        text = LocalisationManager.GetString(FenvivikString.HiddenBeatmapsInstalled);
                    }

                    subtitleText.Text = text;
                    // Any change in count asks for a prompt, but the prompt shows only when
                    // askConfirm is also set.
                    needsPrompt = true;
                }
            }

            // The scanner's messages are shown as subtitle text through ShowStatus.
            BeatmapManager.ScanBeatmapFiles(ShowStatus);

            // The confirmation is only asked for libraries with more than 1000 loaded beatmaps.
            if (needsPrompt && askConfirm && BeatmapManager.loadedBeatmaps.Count > 1000)
            {
                bool userResponse = false;

                // The dialog runs on its own task and clears askConfirm when answered.
                GameBase.RunAsync(
                    delegate { userResponse = BeatmapManagerDialog.PromptBulkRemoval(); }, null
                    );

                // Polls every 50 ms until askConfirm is false.
                while (askConfirm)
                    Thread.Sleep(50);

                // Declining skips saving, FinishImport and the refreshCount update; doBegin still
                // hides the bar and disables the importer.
                if (!userResponse)
                {
                    GameBase.Scheduler.Add(doBegin, false);

                    return;
                }

                // Restarts the clock so the time spent on the prompt is not counted in the
                // estimate.
                startTime = GameBase.Time;
            }

            BeatmapManager.SaveBeatmapDatabase(needsPrompt, askConfirm);

            FinishImport();

            // Stores the new count so the next run compares against it.
            if (beatmapCount >= 0) BeatmapManager.refreshCount = beatmapCount;

            // Scheduled after FinishImport, so its off(false) meets isFinishing still set.
            GameBase.Scheduler.Add(doBegin, false);
        }

        /// <summary>
        /// Moves loose beatmap and audio files into their own subfolders and unpacks archives into
        /// new subfolders, one file at a time in listing order. Returns true if any such file was
        /// handled, even when it failed; Osr and Osk files are skipped and temporary files are
        /// deleted.
        /// </summary>
        private static bool rarcFile()
        {
            bool success = false;
            string pathDir = BeatmapManager.currentFolder;

            int TotalBeatmapCount = 0;
            foreach (string di in Directory.GetFiles(BeatmapManager.currentFolder))
            {
                switch (GeneralHelper.GetFileType(di))
                {
                    case FileType.Fenvivik:
                    case FileType.Osz:
                    case FileType.Zip:
                        TotalBeatmapCount += 1;
                        break;
                    default:
                        break;
                }
            }

            // Total counts only Fenvivik, Osz and Zip files, yet audio files also add to TaskDone
            // below.
            totalTasks = TotalBeatmapCount;

            foreach (string diFiles in Directory.GetFiles(BeatmapManager.currentFolder))
            {
                string newFolder;
                switch (GeneralHelper.GetFileType(diFiles))
                {
                    case FileType.Osr:
                    case FileType.Osk:
                        continue;
                    case FileType.Fenvivik:
                    case FileType.Audio:
                        // Each loose file goes into a folder named after it without the extension,
                        // for example song.mp3 into song/song.mp3. A newly made folder is added to
                        // beatmapPaths and counted in refreshCount.
                        string fileBeatmap = Path.GetFileName(diFiles);
                        TaskDone++;

                        ShowStatus(string.Format(LocalisationManager.GetString(FenvivikString.BeatmapImporting),
                                                      (fileBeatmap.Length > 50
                                                           ? (fileBeatmap.Remove(50) + StringTable.Lookup(1402473723))
                                                           : fileBeatmap)));

                        // Folder watching is switched off around the move and switched back on
                        // after the catch, so it is restored on failure too.
                        BeatmapManager.beatmapWatcher.EnableRaisingEvents = false;
                        try
                        {
                            newFolder = Path.Combine(pathDir,
                                                          Path.GetFileNameWithoutExtension(diFiles));
                            if (!Directory.Exists(newFolder))
                            {
                                Directory.CreateDirectory(newFolder);
                                BeatmapManager.beatmapPaths.Add(newFolder);
                                BeatmapManager.refreshCount++;
                            }

                            newFolder = Path.Combine(newFolder, fileBeatmap);
                            // If the move fails a copy is tried; if that fails too, only a message
                            // is shown and the original stays where it is.
                            if (!GeneralHelper.FileMove(diFiles, newFolder, true))
                            {
                                try
                                {
                                    File.Copy(diFiles, newFolder);
                                }
                                catch
                                {
                                    NotificationHub.ShowMessage(string.Format(
                                        LocalisationManager.GetString(FenvivikString.BeatmapMoveError), fileBeatmap));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other failure shows a message and moves the file into the
                            // malformed-beatmaps folder.
                            eUpdateText(e, diFiles);
                        }
                        BeatmapManager.beatmapWatcher.EnableRaisingEvents = true;

                        success = true;
                        break;
                    case FileType.Osz:
                    case FileType.Zip:
                        TaskDone++;

                        string fileArchive = Path.GetFileName(diFiles);
                        // The folder name is the archive name without its extension, minus a
                        // looked-up substring, then stripped for Windows paths.
                        string fileArchiveDir =
                            Path.GetFileNameWithoutExtension(diFiles).Replace(StringTable.Lookup(1402511274), string.Empty);
                        fileArchiveDir = GeneralHelper.WindowsPathStrip(fileArchiveDir);

                        ShowStatus(string.Format(LocalisationManager.GetString(FenvivikString.BeatmapImporting),
                                                    (fileArchive.Length > 50
                                                         ? (fileArchive.Remove(50) + StringTable.Lookup(1402473723))
                                                         : fileArchive)));

                        // The limit for songs-path length plus twice the folder name; past it, the
                        // extracted tree's longest path is measured instead.
                        int MAX_BEATMAPPATH_LENGTH = 212;

                        string tempArchive = GeneralHelper.GetTempPath(StringTable.Lookup(1402511197));
                        GeneralHelper.FileDelete(tempArchive);

                        List<string> failedFolders = new List<string>();
                        List<string> failedFiles = new List<string>();
                        try
                        {
                            var ZipEvents = new FastZipEvents();

                            // Failing folders and files are collected instead of stopping the
                            // extraction.
                            ZipEvents.DirectoryFailure += delegate(object sender, ScanFailureEventArgs e)
                            {
                                failedFolders.Add(sender.ToString());
                            };
                            ZipEvents.FileFailure += delegate(object sender, ScanFailureEventArgs e)
                            {
                                failedFiles.Add(sender.ToString());
                            };

                            // The third argument is the file filter, a looked-up string.
                            new FastZip(ZipEvents).ExtractZip(diFiles, tempArchive, StringTable.Lookup(1402501603));

                            // Partial extraction is kept only if it still holds at least one .fenvivik
                            // and one audio file.
                            if (failedFolders.Count + failedFiles.Count > 0)
                            {
                                Update(failedFolders, failedFiles);

                                // The throw sends an unusable extraction into the catch below.
                                if (!validateBeatmapExtraction(tempArchive))
                                    throw new Exception(StringTable.Lookup(1402511181));
                            }

                            // Example: a 100-character songs path and a 30-character name give 100
                            // + 60 < 212, so the extracted part is taken to be 30 long, and 100 +
                            // 30 + 30 - 248 is negative, so nothing is trimmed.
                            int beatmapsDataPathLength = Path.GetFullPath(pathDir).Length;
                            int beatmapExtractedDataPathLength = fileArchiveDir.Length;

                            // With a 200-character songs path, 200 + 60 ≥ 212, so the extracted
                            // length becomes the longest path under the temp folder minus the temp
                            // folder's own length.
                            if (beatmapsDataPathLength + fileArchiveDir.Length * 2 >= MAX_BEATMAPPATH_LENGTH)
                                beatmapExtractedDataPathLength = GeneralHelper.GetMaxPathLength(tempArchive) - tempArchive.Length;

                            int charsToTrim = beatmapsDataPathLength + fileArchiveDir.Length +
                                              beatmapExtractedDataPathLength - 248;
                            if (charsToTrim > 0)
                            {
                                // we're gonna trim .osz name
                                if (charsToTrim < fileArchiveDir.Length - 1)
                                {
                                    // Example: path 200, name 30, extracted 40 gives 22 characters
                                    // to trim; 22 < 29, so the name is cut to 8. The name always
                                    // keeps at least two characters.
                                    fileArchiveDir = fileArchiveDir.Remove(fileArchiveDir.Length - charsToTrim);
                                }
                                else
                                {
                                    // A name too short to trim lands in the path-too-long message.
                                    throw new PathTooLongException();
                                }
                            }

                            var FileDetail = new FileInfo(diFiles);
                            // The read-only flag is cleared before the archive is deleted at the
                            // end.
                            if ((FileDetail.Attributes & FileAttributes.ReadOnly) > 0)
                                FileDetail.Attributes &= ~FileAttributes.ReadOnly;

                            string newDir = Path.Combine(pathDir, fileArchiveDir);
                            // The temp tree becomes the new beatmap folder, recorded once in
                            // beatmapPaths, and then the archive is deleted.
                            GeneralHelper.RecursiveMove(tempArchive, newDir);

                            BeatmapManager.refreshCount++;
                            if (!BeatmapManager.beatmapPaths.Contains(newDir)) BeatmapManager.beatmapPaths.Add(newDir);
                            GeneralHelper.FileDelete(diFiles);
                        }
                        catch (Exception e)
                        {
                            // The failure list is shown again unless the path was too long. The
                            // archive then goes to the malformed folder through eUpdateText, and
                            // the temp folder is removed, with errors ignored.
                            if (!(e is PathTooLongException))
                            {
                                if (failedFolders.Count + failedFiles.Count > 0)
                                {
                                    Update(failedFolders, failedFiles);
                                }
                            }

                            eUpdateText(e, diFiles);

                            try
                            {
                                Directory.Delete(tempArchive, true);
                            }
                            catch { }
                        }

                        // Set even when the archive failed, so a run with only broken archives
                        // still returns true.
                        success = true;
                        break;
                    case FileType.Temporary:
                        GeneralHelper.FileDelete(diFiles);
                        break;
                    default:
                        break;
                }
            }
            return success;
        }

        internal static void ShowStatus(string input)
        {
            subtitleText.Text = input;
        }

        /// <summary>
        /// Extraction counts as usable only if the top folder has at least one .fenvivik file and one
        /// audio file; subfolders are not searched.
        /// </summary>
        private static bool validateBeatmapExtraction(string archivePath)
        {
            if (!Directory.Exists(archivePath))
                return false;

            bool validBeatmap = false;
            int beatmapFileCount = 0;
            foreach (string diArchived in Directory.GetFiles(archivePath))
            {
                FileType archiveFileType = GeneralHelper.GetFileType(diArchived);
                switch (archiveFileType)
                {
                    case FileType.Fenvivik:
                        beatmapFileCount++;
                        break;
                    case FileType.Audio:
                        validBeatmap = true;
                        break;
                    default:
                        break;
                }
            }

            // Example: two .fenvivik files with no audio file fail the check.
            return validBeatmap && beatmapFileCount > 0;
        }

        private static void Update(List<string> denied, List<string> invalid)
        {
            // One message: a looked-up header, then each failed folder path and each failed file
            // path, each followed by a looked-up separator.
            var text = new StringBuilder(StringTable.Lookup(1402511208));
            foreach (string filePath in denied)
            {
                text.Append(filePath + StringTable.Lookup(1402489414));
            }
            foreach (string filePath in invalid)
            {
                text.Append(filePath + StringTable.Lookup(1402489414));
            }
            NotificationHub.ShowMessage(text.ToString());
        }

        private static void eUpdateText(Exception e, string file)
        {
            // The message depends on the exception type. Afterwards the file is moved into the
            // malformed-beatmaps folder, and any error in that step is ignored.
            string fileName = Path.GetFileName(file);
            if (e is PathTooLongException)
            {
                NotificationHub.ShowMessage(string.Format(StringTable.Lookup(1402511112), fileName));
            }
            else
            {
                NotificationHub.ShowMessage(string.Format(LocalisationManager.GetString(FenvivikString.ExtractFailed), fileName));
            }
            try
            {
                Directory.CreateDirectory(BeatmapManager.MalformedBeatmapsDirectory);

                GeneralHelper.FileMove(file, Path.Combine(BeatmapManager.MalformedBeatmapsDirectory, fileName), true);
            }
            catch {}
        }

        private static void doBegin()
        {
            // Runs at the end of every import run, whether or not the prompt was accepted. It
            // marks the list unsorted, disables the importer until SetPromptMode, and hides the
            // bar unless finishing.
            BeatmapManager.isSorted = false;
            needsPrompt = false;
            enabled = false;
            off(false);
        }

        public static void ForceRun(bool promptOnFull)
        {
            // Ignored while a dialog is pending; otherwise it forces the prompt flag and sets
            // whether a large change needs confirmation, then starts.
            if (GameBase.HasPendingDialog)
                return;

            askConfirm = promptOnFull;
            needsPrompt = true;

            StartImport();
        }

        /// <summary>
        /// Readies the library at start; a beatmap file or archive given as the start argument is put in the song folder first.
        /// </summary>
        internal static void ImportStartFile(string file)
        {
            BeatmapManager.Initialize(false);
            // Quotes around a command-line path are removed; a null or missing file becomes
            // Unknown and nothing is copied.
            file = file?.Trim('"');
            FileType type = string.IsNullOrEmpty(file) || !File.Exists(file) ? FileType.Unknown : GeneralHelper.GetFileType(file);
            string target = type == FileType.Unknown ? null : Path.Combine(BeatmapManager.currentFolder, Path.GetFileName(file));
            // Only beatmap files and archives are copied, and not when the file already sits at
            // the target. Unknown types never reach GetFullPath, since their target is null.
            if ((type == FileType.Osz || type == FileType.Zip || type == FileType.Fenvivik) && Path.GetFullPath(file) != Path.GetFullPath(target))
                File.Copy(file, target, true);
            // The run always follows, without bulk-removal confirmation.
            ForceRun(false);
        }

        static void OnHeaderHover(object sender, EventArgs e)
        {
            bar_down();
        }

        static void OnHeaderHoverLost(object sender, EventArgs e)
        {
            // During the finished phase the bar stays lowered when the pointer leaves.
            if (!isFinishing) bar_up();
        }

        static void OnImportFinished()
        {
            off(true);
        }

        static void OnImportFinishedLate()
        {
            ResetProgress();
            // Runs 300 after OnImportFinished. Clearing isFinishing last lets off and hover work
            // normally again.
            isFinishing = false;
        }

        /// <summary>
        /// Asks whether the scan's result stands when many beatmaps went missing; answering ends the wait in DoStaticImport.
        /// </summary>
        internal static class BeatmapManagerDialog
        {
            internal static bool PromptBulkRemoval()
            {
                // Shows the subtitle as the message and the title as the caption; Yes gives true.
                bool result = fenvivik.Helpers.TopMostMessageBox.Show(subtitleText.Text, titleText.Text, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
                // Clearing this ends DoStaticImport's 50 ms poll.
                askConfirm = false;
                return result;
            }
        }
    }
}
