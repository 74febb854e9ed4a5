/*
 * Check claims the shared State under a lock and runs Perform on a background thread, which
 * reports through the callback. Perform fetches the release's file list with pWebRequest and keeps
 * entries whose local MD5 differs. It then downloads each one with pFileWebRequest, updating
 * Percentage, and verifies its hash. State, Percentage and files are static and read by
 * GetStatusString; the lock covers only Check and Reset, and Perform writes State without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using fenvivik;
using fenvivik_common.Helpers;

namespace fenvivik_common.Updater
{
    public delegate void UpdateCompleteHandler(pDownloadProgressData[] files, Exception e);

    /// <summary>
    /// Compares the game folder with the file list that the update server gives for a release
    /// stream, downloads the files that differ into the pending-update folder and moves them in
    /// place. While the game runs, the move waits for the next start.
    /// </summary>
    public static class CommonUpdater
    {
        private static readonly object sync = new object();
        private static List<pDownloadProgressData> files = new List<pDownloadProgressData>();

        public static UpdateStates State = UpdateStates.Idle;

        public static float Percentage;

        /// <summary>
        /// Folder names come from StringTable; as relative paths they resolve against the current
        /// directory, like the game files.
        /// </summary>
        private static string UpdateFolder => StringTable.Lookup(1402587311);

        private static string DeletedFolder => StringTable.Lookup(1402587611);

        /// <summary>
        /// The stream name is lowercased into the query, e.g. action "check" gives
        /// ".../web/check-updates.php?action=check&amp;stream=" followed by that name.
        /// </summary>
        private static string ServerUrl(string action, ReleaseStream stream) =>
            BuildInfo.GetWebUrl() + "web/check-updates.php?action=" + action + "&stream=" + stream.ToString().ToLowerInvariant();

        public static void Log(string text, params string[] values)
        {
            // Extra values are joined with spaces after the text, e.g. Log("moved", "a.dll") logs
            // "moved a.dll".
            Logger.Log(values.Length == 0 ? text : text + " " + string.Join(" ", values), LoggingTarget.Update, LogLevel.Important);
        }

        /// <summary>
        /// Starts a check on a thread of its own; a check already running is left to finish.
        /// </summary>
        public static void Check(UpdateCompleteHandler callback, ReleaseStream stream, ThreadPriority priority)
        {
            lock (sync)
            {
                // Only a running download blocks a new check; the Ready, Completed and Error
                // states allow another one.
                if (State == UpdateStates.Downloading)
                    return;
                State = UpdateStates.Downloading;
                Percentage = 0;
            }

            // As a background thread, it does not keep the process alive on exit.
            Thread thread = new Thread(delegate()
            {
                Exception error = null;
                try
                {
                    Perform(stream);
                }
                catch (Exception e)
                {
                    error = e;
                    // files may still hold the list found before the failure, so the callback
                    // receives it along with the error.
                    State = UpdateStates.Error;
                    Log("update check failed:", e.Message);
                }
                callback?.Invoke(files.ToArray(), error);
            }) { IsBackground = true, Priority = priority, Name = "Updater" };
            thread.Start();
        }

        private static void Perform(ReleaseStream stream)
        {
            pWebRequest list = new pWebRequest(ServerUrl("check", stream));
            list.BlockingPerform();

            // One "path<TAB>md5<TAB>size" line per file of the release.
            List<pDownloadProgressData> changed = new List<pDownloadProgressData>();
            foreach (string line in list.ResponseString.Split('\n'))
            {
                // Trimming drops a trailing '\r'. Lines with fewer than three fields, such as a
                // blank last line, are skipped.
                string[] parts = line.Trim().Split('\t');
                // Paths that are rooted or contain ".." are dropped before any local file is
                // touched.
                if (parts.Length < 3 || !IsInsideGameFolder(parts[0]))
                    continue;
                string local = parts[0].Replace('/', Path.DirectorySeparatorChar);
                // Files that already match the listed hash are left alone; the hash strings are
                // compared exactly, case included.
                if (File.Exists(local) && CryptoHelper.GetMd5String(File.ReadAllBytes(local)) == parts[1])
                    continue;
                // A size that long.Parse cannot read throws and fails the whole check.
                changed.Add(new pDownloadProgressData { filename = parts[0], hash = parts[1], filesize = long.Parse(parts[2]) });
            }

            // Published before downloading so GetStatusString can show the count.
            files = changed;
            if (changed.Count == 0)
            {
                State = UpdateStates.Idle;
                return;
            }

            Log("downloading", changed.Count.ToString());
            // Max keeps the divisor at least 1 when all sizes are 0. With sizes 300 and 700 and
            // 500 bytes read, Percentage is 50.
            long total = Math.Max(1, changed.Sum(f => f.filesize));
            foreach (pDownloadProgressData file in changed)
            {
                pFileWebRequest download = new pFileWebRequest(Path.Combine(UpdateFolder, file.filename.Replace('/', Path.DirectorySeparatorChar)),
                    ServerUrl("get", stream) + "&file=" + GeneralHelper.UrlEncodeParam(file.filename));
                download.DownloadProgress += delegate(pWebRequest r, long current, long length)
                {
                    // Each file keeps its own byte count, so the sum covers finished and current
                    // files alike.
                    file.downloaded = current;
                    Percentage = changed.Sum(f => f.downloaded) * 100f / total;
                };
                // Downloads run one at a time. A failure throws out of Perform, and files already
                // fetched stay in the pending folder.
                download.BlockingPerform();
                // The hash is checked on the final file, so a mismatched file remains in the
                // pending folder when the exception ends the check.
                if (CryptoHelper.GetMd5String(File.ReadAllBytes(download.Filename)) != file.hash)
                    throw new IOException("hash mismatch: " + file.filename);
            }

            Percentage = 100;
            // While the game is running, the files wait for a restart (Completed). Otherwise they
            // are moved now, in-use files included, giving Ready or Error.
            State = FenvivikMain.Started ? UpdateStates.Completed : MoveInPlace(true) ? UpdateStates.Ready : UpdateStates.Error;
        }

        private static bool IsInsideGameFolder(string path)
        {
            // For example, "skins/a.png" passes, while "", "/x" and "a/../b" are rejected.
            return path.Length > 0 && !Path.IsPathRooted(path) && !path.Split('/', '\\').Contains("..");
        }

        /// <summary>
        /// Moves the pending files over the game's files. With replaceInUse a file that can't be
        /// deleted (in use) is moved aside into the deleted-files folder, which the next start
        /// clears.
        /// </summary>
        public static bool MoveInPlace(bool replaceInUse)
        {
            // No pending folder means there is nothing to move, which counts as success.
            if (!Directory.Exists(UpdateFolder))
                return true;

            try
            {
                string root = Path.GetFullPath(UpdateFolder);
                foreach (string source in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string target = source.Substring(root.Length + 1);
                    string directory = Path.GetDirectoryName(target);
                    if (directory.Length > 0)
                        Directory.CreateDirectory(directory);

                    if (!GeneralHelper.FileDelete(target))
                    {
                        if (!replaceInUse)
                            return false;
                        Directory.CreateDirectory(DeletedFolder);
                        // The ticks suffix keeps repeated moves of the same name from colliding.
                        File.Move(target, Path.Combine(DeletedFolder, Path.GetFileName(target) + "." + DateTime.Now.Ticks));
                    }

                    File.Move(source, target);
                    Log("moved", target);
                }

                // The folder is removed only after every file has moved; an early return or
                // exception leaves the rest pending for a later call.
                Directory.Delete(root, true);
                return true;
            }
            catch (Exception e)
            {
                Log("move failed:", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Back to Idle; with clearPending the pending-update folder goes as well.
        /// </summary>
        public static void Reset(bool clearPending = false)
        {
            lock (sync)
            {
                State = UpdateStates.Idle;
                Percentage = 0;
                // Reset does not stop a running check thread, which can still set State when it
                // ends.
                files = new List<pDownloadProgressData>();
            }

            if (clearPending && Directory.Exists(UpdateFolder))
            {
                try
                {
                    Directory.Delete(UpdateFolder, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// The state as text; the long form adds the file count and progress while downloading.
        /// </summary>
        public static string GetStatusString(bool brief)
        {
            // Updating shares the downloading text, Aborted shares the error text, and Idle or any
            // other state gets the up-to-date text.
            switch (State)
            {
                case UpdateStates.Downloading:
                case UpdateStates.Updating:
                    string text = LocalisationManager.GetString(FenvivikString.updater_downloading);
                    // The cast truncates, e.g. 3 files at 42.7% give " (3, 42%)" after the text.
                    return brief ? text : text + " (" + files.Count + ", " + (int)Percentage + "%)";
                case UpdateStates.Ready:
                    return LocalisationManager.GetString(FenvivikString.updater_downloadcomplete);
                case UpdateStates.Completed:
                    return LocalisationManager.GetString(FenvivikString.updater_restartrequired);
                case UpdateStates.Error:
                case UpdateStates.Aborted:
                    return LocalisationManager.GetString(FenvivikString.updater_error);
                default:
                    return LocalisationManager.GetString(FenvivikString.updater_uptodatecheckback);
            }
        }
    }
}
