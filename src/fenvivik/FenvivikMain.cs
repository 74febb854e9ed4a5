/*
 * Starts the program and, using the first command-line argument and marker files on disk, decides
 * whether to clean up, update, elevate, uninstall, open settings or run the game. The
 * parameterless Main handles the pre-launch steps. Many of its paths end in RestartSelf with a
 * relaunch argument; otherwise it passes the arguments to the async Main, which takes the
 * single-instance guard and calls RunGame. In portable mode, cached by IsPortableMode, restarts
 * and most dialogs are replaced by entries written by WriteCrashLog. Static fields cache the
 * executable path, install directory and portable flag, and carry flags such as restartRequested
 * and tourneyRetryParam between startup, the error handlers and HandleExit.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using fenvivik.Helpers;
using fenvivik.Helpers.Forms;
using fenvivik_common.Helpers;
using fenvivik_common.Libraries;
using fenvivik_common.Updater;

namespace fenvivik
{
    public static partial class FenvivikMain
    {
        /// <summary>
        /// Cache filled on the first GetExecutablePath call; the async Main overwrites it with
        /// args[0] when that argument contains a directory separator.
        /// </summary>
        private static string _initialExecutable;
        /// <summary>
        /// Once set, GetExecutableDirectory returns this value and does not recompute it, even if
        /// _initialExecutable changes later.
        /// </summary>
        private static string _installDirectory;
        /// <summary>
        /// Serves as the SingleInstance key and, through appUserModelId, as the taskbar identity.
        /// </summary>
        internal static Guid singleInstanceGuid = new Guid(StringTable.Lookup(1402549541));
        /// <summary>
        /// Files whose presence at startup brings up the update dialog. The first cleanup argument
        /// deletes them, and HandleMissingLibrary matches a failing image's file name against them.
        /// </summary>
        private static readonly List<string> copiedLibraries = new List<string>
        {
            StringTable.Lookup(1402550008),
            StringTable.Lookup(1402549987),
            StringTable.Lookup(1402549901),
            StringTable.Lookup(1402549945),
            StringTable.Lookup(1402549930),
            StringTable.Lookup(1402549848),
            StringTable.Lookup(1402549827),
            StringTable.Lookup(1402549866),
            StringTable.Lookup(1402549785),
            StringTable.Lookup(1402549765),
            StringTable.Lookup(1402549805),
            StringTable.Lookup(1402550228),
            StringTable.Lookup(1402488912),
            StringTable.Lookup(1402496043),
            StringTable.Lookup(1402496468)
        };
        /// <summary>
        /// Guid.ToString() gives the default hyphenated lowercase form, which is used as the
        /// explicit AppUserModelID and the jump list ApplicationId.
        /// </summary>
        internal static string appUserModelId = singleInstanceGuid.ToString();
        /// <summary>
        /// Set by HandleStartupArguments; in the async Main it makes loadAnyway true even when no
        /// other arguments remain.
        /// </summary>
        internal static bool skipLaunchChecks;
        /// <summary>
        /// Read by HandleExit; set by ScheduleRestart and by RunGame when it catches
        /// UnauthorizedAccessException.
        /// </summary>
        internal static bool restartRequested;
        /// <summary>
        /// Set in RunGame just before the GameBase instance is built.
        /// </summary>
        public static bool Started = false;
        /// <summary>
        /// Starts true. Certain arguments, tournament or drawings mode, or NativeMetrics.IsLimited
        /// clear it, and ShowSplash does nothing once it is false.
        /// </summary>
        private static bool tourneyRetryParam = true;
        /// <summary>
        /// Replaced in Main; in portable mode with no arguments it is rewritten to two entries.
        /// </summary>
        internal static string[] commandLineArgs = Array.Empty<string>();
        /// <summary>
        /// Null until the first IsPortableMode call, then fixed for the life of the process.
        /// </summary>
        private static bool? _isPortableMode;
        /// <summary>
        /// Null until HasLegacyExport first runs, then holds its cached answer.
        /// </summary>
        private static bool? _hasLegacyExport;
        /// <summary>
        /// Makes HandleExit run its restart logic at most once per process.
        /// </summary>
        private static bool exitHandled;
        #region Win32 API Imports

        /// <summary>
        /// Used by HasLegacyExport to check whether a loaded module exports a named function;
        /// returns zero when it does not.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Returns the handle of a module already loaded in this process, or zero; it never loads
        /// one.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        #endregion Win32 API Imports

        /// <summary>
        /// Lazy: ResolveExecutablePath runs only while the cache is null, so the first answer
        /// sticks.
        /// </summary>
        internal static string GetExecutablePath()
        {
            return _initialExecutable ?? (_initialExecutable = ResolveExecutablePath());
        }

        /// <summary>
        /// Tries two file names in AppContext.BaseDirectory, in order. Any exception while probing
        /// is swallowed and falls through to FallbackPaths.
        /// </summary>
        private static string ResolveExecutablePath()
        {
            try
            {
                string baseDirectory = AppContext.BaseDirectory;
                string executable = Path.Combine(baseDirectory, StringTable.Lookup(1402550228));
                if (File.Exists(executable))
                    return executable;

                string alternateExecutable = Path.Combine(baseDirectory, StringTable.Lookup(1402496028));
                if (File.Exists(alternateExecutable))
                    return alternateExecutable;
            }
            catch { }

            // Reached when neither file exists or the probe throws.
            return FallbackPaths.GetExecutablePath();
        }

        /// <summary>
        /// For example, a path ending in dir\name.exe yields "name".
        /// </summary>
        internal static string GetExecutableBaseName()
        {
            return Path.GetFileNameWithoutExtension(GetExecutablePath());
        }

        /// <summary>
        ///     Finds just the name of the current executable file.
        /// </summary>
        internal static string GetExecutableFileName()
        {
            return Path.GetFileName(GetExecutablePath());
        }

        /// <summary>
        /// GetDirectoryName returns null for a root path; BaseDirectory is used instead, and either
        /// result is cached.
        /// </summary>
        internal static string GetExecutableDirectory()
        {
            if (_installDirectory != null)
                return _installDirectory;

            var dir = Path.GetDirectoryName(GetExecutablePath())
                      ?? AppContext.BaseDirectory;

            _installDirectory = dir;
            return dir;
        }


        [SupportedOSPlatform("windows")]
        internal static bool IsAdministrator
        {
            get
            {
                // WindowsIdentity holds a token handle, so the using block releases it after the
                // role check.
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return identity is not null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        /// <summary>
        /// WinForms dialogs and the shell COM calls used for jump lists and shortcuts need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Must run before any window is created, so that the taskbar groups this process's
            // windows under appUserModelId.
            ShellLinkHelper.SetCurrentProcessExplicitAppUserModelID(appUserModelId);
            // Element 0 is the executable path, so the first real argument is at index 1.
            commandLineArgs = Environment.GetCommandLineArgs();
            // Makes the later relative File.Exists and FileDelete calls resolve against the
            // executable's folder rather than wherever the user launched from.
            Environment.CurrentDirectory = Path.GetDirectoryName(GetExecutablePath()) ?? AppContext.BaseDirectory;

            // Must be called before the first window is created; WinForms throws if it is called
            // afterwards.
            Application.SetCompatibleTextRenderingDefault(false);
            // Returns null for every failed assembly load, so resolution fails as it would without
            // a handler.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                return null;
            };
            Logger.LogDirectory = Path.Combine(GetExecutableDirectory(), StringTable.Lookup(1402550213));
            ConfigManagerCompact.BaseDirectory = GetExecutableDirectory();
            // Either marker file asks for a full cleanup restart; ScheduleRestart writes the first
            // one.
            bool fullCleanup = File.Exists(StringTable.Lookup(1402550266)) || File.Exists(StringTable.Lookup(1402550244));
            // Only the first argument is examined here; the rest matter only to the
            // directory-permission branch.
            if (commandLineArgs.Length > 1)
            {
                string firstArg = commandLineArgs[1];
                // Deletes every copied library and one more file, then continues as the plain
                // cleanup switch does.
                if (firstArg == StringTable.Lookup(1402550165))
                {
                    foreach (var copiedLibrary in copiedLibraries)
                        GeneralHelper.FileDelete(copiedLibrary);
                    GeneralHelper.FileDelete(StringTable.Lookup(1402550091));
                    fullCleanup = true;
                }
                else if (firstArg == StringTable.Lookup(1402550144))
                {
                    fullCleanup = true;
                }
                else if (firstArg == StringTable.Lookup(1402550194))
                {
                    // Arguments after the switch are joined with a table separator and then
                    // trimmed, so a path the shell split into several arguments is rejoined. An
                    // empty result makes EnsureDirectoryWritable fall back to the current
                    // directory.
                    var directoryParams = string.Empty;
                    for (var i = 2; i < commandLineArgs.Length; i++)
                        directoryParams = directoryParams + commandLineArgs[i] + StringTable.Lookup(1402489564);

                    // This branch never reaches the game; the process ends once the permission
                    // work or the elevated relaunch is done.
                    EnsureDirectoryWritable(directoryParams.Trim());
                    return;
                }
                else if (firstArg == StringTable.Lookup(1402567256))
                {
                    // Shows the uninstall dialog modally and then ends startup, whatever the
                    // dialog returns.
                    new Maintenance(MaintenanceType.Uninstall).ShowDialog();
                    return;
                }
                else if (firstArg == @"-config")
                {
                    // The launcher settings: Start relaunches the game, closing ends this process.
                    GameBase.Prepare(false, false);
                    // Modal, so Main returns only after the settings window is closed.
                    new Helpers.Forms.Configuration().ShowDialog();
                    return;
                }
                else if (firstArg == StringTable.Lookup(1402550107))
                {
                    // Clearing this flag suppresses the splash screen later in RunGame.
                    tourneyRetryParam = false;
                }
            }

            // Portable mode never runs the cleanup restart, so its marker files are left in place.
            if (fullCleanup && !IsPortableMode())
            {
                // The marker files are removed so that the cleanup runs once.
                GeneralHelper.FileDelete(StringTable.Lookup(1402550266));
                GeneralHelper.FileDelete(StringTable.Lookup(1402550244));
                // Restarts with no arguments, so the new process takes the no-argument path
                // further down.
                RestartSelf(string.Empty);
                return;
            }

            // Checked relative to the current directory set above.
            var matchingStrings = copiedLibraries.FindAll(File.Exists);

            if (matchingStrings.Any())
            {
                // Integer division: with 15 entries, 15 / 2 = 7, so only 1 to 6 files present gets
                // logged.
                if (matchingStrings.Count < copiedLibraries.Count / 2)
                    CommonUpdater.Log(StringTable.Lookup(1402550121), string.Join(StringTable.Lookup(1402489814), matchingStrings));

                // Portable mode records the leftover files in the crash log and carries on without
                // the update dialog.
                if (IsPortableMode())
                    WriteCrashLog(
                        StringTable.Lookup(1402550075),
                        new Exception(StringTable.Lookup(1402550052) + Environment.CurrentDirectory + StringTable.Lookup(1402587335) + string.Join(StringTable.Lookup(1402489814), matchingStrings))
                    );
                else
                {
                    // Cancel aborts startup; any other result continues.
                    var result = new Maintenance(MaintenanceType.Update).ShowDialog();

                    if (result == DialogResult.Cancel)
                        return;
                }
            }

            GeneralHelper.FileDelete(StringTable.Lookup(1402496309));
            GeneralHelper.FileDelete(StringTable.Lookup(1402587388));
            GeneralHelper.FileDelete(StringTable.Lookup(1402587291));

            // Clears the staging folder before the next leftover file is deleted.
            RemoveDeleted();
            GeneralHelper.FileDelete(StringTable.Lookup(1402587273));

            if (!IsPortableMode())
            {
                // Only a launch with no arguments, or with the relaunch switch, finishes a staged
                // update.
                if (commandLineArgs.Length < 2 || commandLineArgs[1] == StringTable.Lookup(1402587321))
                {
                    if (Directory.Exists(StringTable.Lookup(1402587311)))
                    {
                        CommonUpdater.Log(StringTable.Lookup(1402587296));
                        CommonUpdater.Log(StringTable.Lookup(1402587154), Environment.CommandLine);

                        // If moving the staged files fails, the updater state is reset instead.
                        if (!CommonUpdater.MoveInPlace(true))
                            CommonUpdater.Reset(true);

                        CommonUpdater.Log(StringTable.Lookup(1402587194));
                        // The new process starts with the relaunch switch, and this one is killed,
                        // so the return is reached only if the kill fails.
                        RelaunchAndExit();
                        return;
                    }
                }
            }

            // A launch with no arguments passes through the update dialog and then restarts
            // itself with the relaunch switch, so the game itself only runs when an argument is
            // present. Portable mode, which neither updates nor starts a new process, goes on in
            // this one as the relaunched game would.
            if (commandLineArgs.Length < 2 && IsPortableMode())
                commandLineArgs = new[] { commandLineArgs[0], StringTable.Lookup(1402587321) };
            else if (commandLineArgs.Length < 2)
            {
                // RelaunchAndExit kills this process, so the Wait call below runs only on the
                // argument and portable paths.
                new Maintenance(MaintenanceType.Update).ShowDialog();
                RelaunchAndExit();
            }
            // Blocks the STA thread until the async Main completes.
            Main(commandLineArgs).Wait();
        }

        /// <summary>
        /// The new process receives the relaunch switch, so it skips the no-argument update path.
        /// In portable mode RestartSelf starts nothing, and this simply ends the program.
        /// </summary>
        internal static void RelaunchAndExit()
        {
            RestartSelf(StringTable.Lookup(1402587321));
            KillCurrentProcess();
        }

        /// <summary>
        /// Deletes the top-level files and then the folder. A subfolder or a file that could not be
        /// removed makes the non-recursive Directory.Delete throw, and that exception is ignored.
        /// </summary>
        private static void RemoveDeleted()
        {
            if (!Directory.Exists(StringTable.Lookup(1402587611)))
                return;

            foreach (var filename in Directory.GetFiles(StringTable.Lookup(1402587611)))
                GeneralHelper.FileDelete(filename);

            try
            {
                Directory.Delete(StringTable.Lookup(1402587611));
            }
            catch { }
        }

        private static async Task Main(string[] args)
        {
            // Quotes are stripped; only a value containing a directory separator replaces the
            // cached executable path.
            string executable = args[0].Trim('"');
            if (executable.IndexOf(Path.DirectorySeparatorChar) >= 0)
                _initialExecutable = executable;

            // Maintenance switches end the process here; every other switch may only rewrite args.
            if (args.Length > 1 && HandleStartupArguments(ref args))
                return;

            bool tourneyFlag = File.Exists(StartupScreen.GetTourneyFlagPath());
            bool drawingsFlag = File.Exists(StartupChecker.GetDrawingsFlagPath());
            // Holds everything after args[0], or null when nothing follows it. The tournament and
            // skip-checks switches empty args, so their argString is null.
            string argString = args.Length > 1 ? string.Join(StringTable.Lookup(1402489564), args, 1, args.Length - 1) : null;
            // For example, the tournament switch leaves argString null and skipLaunchChecks false,
            // so loadAnyway rests on the tourney flag file alone. The non-short-circuit |
            // evaluates both sides.
            bool loadAnyway = (argString != null || skipLaunchChecks) | tourneyFlag;
            SingleInstance fenvivikInstance = null;

            try
            {
                try
                {
                    // This early return also skips the Discord client disposal and HandleExit
                    // below.
                    if (!loadAnyway)
                        return;
                }
                catch { }

                // This line is reached only when loadAnyway is true, so -1 is the value passed.
                fenvivikInstance = new SingleInstance(singleInstanceGuid, loadAnyway ? -1 : 5000);

                try
                {
                    try
                    {
                        // A second instance that has arguments leaves; one whose argString is null
                        // carries on into RunGame.
                        if (!fenvivikInstance.IsFirstInstance && argString != null)
                            return;

                        // Tourney mode comes from the flag file only when no tournament argument
                        // already set GameBase.Tournament.
                        await RunGame(argString, tourneyFlag && !GameBase.Tournament, drawingsFlag);
                    }
                    catch (BadImageFormatException e)
                    {
                        // HandleMissingLibrary logs and restarts only for names in
                        // copiedLibraries; any other bad image is dropped here without a log
                        // entry.
                        HandleMissingLibrary(e);
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged, and outside portable mode a modal error
                        // dialog is shown.
                        WriteCrashLog(StringTable.Lookup(1402549555), e);
                        if (!IsPortableMode())
                            new ErrorDialog(e, true).ShowDialog();
                    }
                }
                finally
                {
                    // Releases the single-instance guard before the exit steps run.
                    if (fenvivikInstance != null) fenvivikInstance.Dispose();
                }
                fenvivikInstance = null;
            }
            catch (TooManyInstancesException)
            {
            }
            fenvivik_common.Helpers.DiscordRPC.rpcClient.Dispose();
            // Restarts only if an update completed or a restart was requested.
            HandleExit(false);
        }

        /// <summary>
        /// Returns true when a switch was fully handled and the process should stop; returns false
        /// to keep starting, sometimes after replacing args.
        /// </summary>
        private static bool HandleStartupArguments(ref string[] args)
        {
            if (args.Length < 2)
                return false;

            string firstArg = args[1];
            if (firstArg == StringTable.Lookup(1402495584))
            {
                // Both maintenance switches reset the current directory first and differ only in
                // the bool passed to RunMaintenance.
                Environment.CurrentDirectory = Path.GetDirectoryName(GetExecutablePath()) ?? Environment.CurrentDirectory;
                GameBase.RunMaintenance(false);
                return true;
            }

            if (firstArg == StringTable.Lookup(1402495498))
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(GetExecutablePath()) ?? Environment.CurrentDirectory;
                GameBase.RunMaintenance(true);
                return true;
            }

            if (firstArg == StringTable.Lookup(1402587596))
            {
                // args is left unchanged, so argString is non-null later and loadAnyway is true.
                GameBase.AlternateStart = true;
                return false;
            }

            if (firstArg == StringTable.Lookup(1402587643))
            {
                GameBase.Tournament = true;
                if (args.Length > 2)
                {
                    // With args {exe, switch, "3"}, the client id becomes 3 and the name becomes a
                    // table prefix followed by "3". A non-numeric value or one outside ±32767
                    // makes short.Parse throw, and because this call sits outside the async Main's
                    // try blocks, the exception escapes it.
                    GameBase.TournamentClientId = short.Parse(args[2]);
                    GameBase.TournamentClientName = StringTable.Lookup(1402587544) + args[2];
                }
                tourneyRetryParam = false;
                // With args emptied, the game starts only if the tourney flag file exists.
                args = new string[0];
                return false;
            }

            if (firstArg == StringTable.Lookup(1402587621))
            {
                // args is emptied, so loadAnyway comes from this flag alone.
                skipLaunchChecks = true;
                args = new string[0];
                return false;
            }

            return false;
        }

        /// <summary>
        /// Installs the error handlers, prepares GameBase, applies the tournament and drawings
        /// modes, shows the splash screen, raises process priority, builds the game and hands its
        /// loop to a thread. Each failure type gets its own recovery.
        /// </summary>
        private static async Task RunGame(string startArg, bool tourneyMode, bool drawingsMode)
        {
            // A start argument beginning with the table prefix is dropped, so GameBase receives an
            // empty string.
            if (startArg != null && startArg.StartsWith(StringTable.Lookup(1402489724)))
                startArg = null;

            // The handlers are attached before Prepare, so failures during preparation reach
            // LogError.
            AppDomain.CurrentDomain.UnhandledException += ErrorHandling_UnhandledException;
            Application.ThreadException += ErrorHandling_ThreadException;
            GameBase.Prepare(false, false);

            try
            {
                GameHolder holder = new GameHolder();

                // Drawings mode also turns on tournament-manager mode; its own startup mode then
                // overrides Tourney.
                if (tourneyMode | drawingsMode)
                {
                    GameBase.Tournament = true;
                    GameBase.TournamentManager = true;
                    GameBase.StartupMode = FenvivikModes.Tourney;
                    tourneyRetryParam = false;
                }

                if (NativeMetrics.IsLimited())
                    tourneyRetryParam = false;

                if (drawingsMode)
                {
                    GameBase.TournamentDrawings = true;
                    GameBase.StartupMode = FenvivikModes.SelectDrawings;
                }

                // Called after the flags above, so tournament, drawings and limited systems skip
                // the splash.
                ShowSplash();

                Started = true;

                using (Process process = Process.GetCurrentProcess())
                {
                    process.PriorityBoostEnabled = true;
                    // The priority belongs to the process, so it stays in effect after the Process
                    // object is disposed.
                    process.PriorityClass = ProcessPriorityClass.High;

                    using (new ExecutionGuard(1))
                    {
                        holder.Game = new GameBase(startArg ?? string.Empty);
                        // RunGameLoop is handed to ErrorLog.RunThread under a table name, and the
                        // thread ErrorLog.GetThread returns is then raised to the highest
                        // priority.
                        ErrorLog.RunThread(new ThreadRunner(StringTable.Lookup(1402549518), holder.RunGameLoop));
                        ErrorLog.GetThread().SetPriority(ThreadPriority.Highest);
                    }
                }
            }
            catch (MissingManifestResourceException e)
            {
                // Passes true, so the restart carries the library-cleanup argument.
                LogFailureAndTerminate(true, e);
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                // HandleExit later sees this flag and restarts with no arguments.
                restartRequested = true;
            }
            catch (TypeInitializationException e)
            {
                LogFailureAndTerminate(true, e);
            }
            catch (Exception e)
            {
                WriteCrashLog(StringTable.Lookup(1402549555), e);

                // A bad image from one of the copied libraries ends in a cleanup restart instead
                // of a dialog.
                if (e is BadImageFormatException badImage && HandleMissingLibrary(badImage))
                    return;

                // Portable mode disconnects, ignoring any error, and exits with code -1 instead of
                // showing a dialog.
                if (IsPortableMode())
                {
                    try
                    {
                        BanchoSession.Disconnect();
                    }
                    catch { }

                    Environment.Exit(-1);
                    return;
                }

                // After the dialog closes, execution falls through to the final disconnect.
                new ErrorDialog(e, true).ShowDialog();
            }

            BanchoSession.Disconnect();
        }

        private static void ShowSplash()
        {
            if (!tourneyRetryParam)
                return;

            try
            {
                BitmapHolder holder = new BitmapHolder { bitmap = StringResources.GetSplashBitmap() };
                // The splash runs its own message loop through Application.Run on a pool thread,
                // while this thread goes on building the game.
                Task.Run(new Action(holder.Display));
            }
            catch { }
        }

        private static void LogError(Exception e, bool waitForever)
        {
            // Bundles the exception and the terminating flag so the scheduled dialog can use them
            // later.
            ExceptionContext context = new ExceptionContext();
            context.exception = e;
            context.waitForever = waitForever;

            WriteCrashLog(StringTable.Lookup(1402587522), context.exception);

            // The checks run in order: copied-library bad image, portable exit, wrapped exception,
            // type initialization, and then the dialog.
            if (context.exception is BadImageFormatException badImage && HandleMissingLibrary(badImage))
                return;

            if (IsPortableMode())
            {
                try
                {
                    BanchoSession.Disconnect();
                }
                catch { }

                Environment.Exit(-1);
                return;
            }

            // A WrappedException switches the release channel to Stable and saves it, ignoring
            // save failures, before a restart with the plain cleanup argument.
            if (context.exception is WrappedException)
            {
                try
                {
                    ConfigBindings.ReleaseChannel.Value = ReleaseStream.Stable;
                    ConfigBindings.Save();
                }
                catch { }

                LogFailureAndTerminate(false, context.exception);
            }

            if (context.exception is TypeInitializationException typeInitialization)
                LogFailureAndTerminate(true, typeInitialization);

            // The dialog is queued on the game scheduler instead of being shown on the faulting
            // thread.
            GameBase.Scheduler.Add(context.ShowErrorDialog, false);

            // ShowErrorDialog never clears waitForever; it calls Environment.Exit instead, and
            // that ends this 60-second sleep loop along with the process.
            while (context.waitForever)
                Thread.Sleep(60000);
        }

        /// <summary>
        /// Returns true only when it has started the cleanup restart. A name matches either exactly
        /// or with the table suffix appended to it.
        /// </summary>
        private static bool HandleMissingLibrary(BadImageFormatException e)
        {
            if (e.FileName == null)
                return false;

            if (!copiedLibraries.Contains(e.FileName) && !copiedLibraries.Contains(e.FileName + StringTable.Lookup(1402587564)))
                return false;

            LogFailureAndTerminate(true, e);
            return true;
        }

        /// <summary>
        /// With forceRestart false, a restart happens after a completed update (unless the game is
        /// exiting) or when restartRequested is set.
        /// </summary>
        private static void HandleExit(bool forceRestart)
        {
            if (exitHandled)
                return;

            exitHandled = true;

            if (GameBase.UpdateState == UpdateStates.Completed && GameBase.Mode != FenvivikModes.Exit)
            {
                // Restart errors after an update are ignored, so shutdown still finishes.
                try
                {
                    RestartSelf(string.Empty);
                }
                catch { }
            }
            else if (restartRequested | forceRestart)
            {
                RestartSelf(string.Empty);
            }
        }

        /// <summary>
        /// Sets restartRequested for HandleExit. Unless an update has completed, it also writes the
        /// first cleanup marker, so the next launch runs the full cleanup restart.
        /// </summary>
        internal static void ScheduleRestart(bool restartNow)
        {
            restartRequested = true;

            if (GameBase.UpdateState != UpdateStates.Completed)
                File.WriteAllBytes(StringTable.Lookup(1402550266), new byte[0]);

            // When restartNow is false, the restart waits for HandleExit at shutdown.
            if (!restartNow)
                return;

            RestartSelf(string.Empty);
            KillCurrentProcess();
        }

        /// <summary>
        /// The bool chooses the restart argument: true gives the library-deleting cleanup switch,
        /// false the plain cleanup switch. Both values are also written to the crash log and the
        /// updater log.
        /// </summary>
        internal static void LogFailureAndTerminate(bool context, Exception e)
        {
            WriteCrashLog(StringTable.Lookup(1402587553) + context.ToString() + StringTable.Lookup(1402495006), e);
            // Portable mode exits with -1 and does not restart.
            if (IsPortableMode())
            {
                Environment.Exit(-1);
                return;
            }

            CommonUpdater.Log(StringTable.Lookup(1402587459), context.ToString());

            if (e != null)
                CommonUpdater.Log(StringTable.Lookup(1402587496), e.ToString());

            RestartSelf(context ? StringTable.Lookup(1402550165) : StringTable.Lookup(1402550144));

            KillCurrentProcess();
        }

        /// <summary>
        /// Discord disposal errors are ignored. Process.Kill on the current process ends it at
        /// once, so no finally blocks or exit handlers run after it.
        /// </summary>
        internal static void KillCurrentProcess()
        {
            try
            {
                fenvivik_common.Helpers.DiscordRPC.rpcClient.Dispose();
            }
            catch { }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Portable mode is on if an environment variable equals a table value, if a marker file
        /// exists in BaseDirectory, or if any argument matches a switch ignoring case. Any
        /// exception counts as false, and the answer is cached.
        /// </summary>
        internal static bool IsPortableMode()
        {
            if (_isPortableMode.HasValue)
                return _isPortableMode.Value;

            bool result = false;

            try
            {
                // The == comparison is ordinal and case-sensitive.
                if (Environment.GetEnvironmentVariable(StringTable.Lookup(1402587443)) == StringTable.Lookup(1402498734))
                    result = true;
                else if (File.Exists(Path.Combine(AppContext.BaseDirectory, StringTable.Lookup(1402587429))))
                    result = true;
                else
                {
                    // Reads the real process arguments, so rewriting commandLineArgs does not
                    // change the result.
                    foreach (string arg in Environment.GetCommandLineArgs())
                    {
                        if (string.Equals(arg, StringTable.Lookup(1402587862), StringComparison.OrdinalIgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch { }

            _isPortableMode = result;
            return result;
        }

        /// <summary>
        /// Appends one entry to a log in BaseDirectory and never throws. IsPortableMode does not
        /// log, so calling it here cannot recurse.
        /// </summary>
        internal static void WriteCrashLog(string context, Exception e)
        {
            try
            {
                var baseDir = AppContext.BaseDirectory;
                var logPath = Path.Combine(baseDir, StringTable.Lookup(1402587851));

                // Rotate if too big
                try
                {
                    var fi = new FileInfo(logPath);
                    // Above 1 MiB (1,048,576 bytes) the log is renamed with a suffix, replacing
                    // any earlier rotated copy, so at most one old file is kept.
                    if (fi.Exists && fi.Length > 1024 * 1024)
                    {
                        var rot = logPath + StringTable.Lookup(1402587898);
                        if (File.Exists(rot)) File.Delete(rot);
                        File.Move(logPath, rot);
                    }
                }
                catch { }

                // Each entry has a header with the local time, the context, the process path and
                // the portable flag, followed by the exception text (or a placeholder when e is
                // null) and a blank line.
                string text =
                    StringTable.Lookup(1402587887) + DateTime.Now.ToString(StringTable.Lookup(1402587875)) + StringTable.Lookup(1402473566) + context +
                    StringTable.Lookup(1402587785) + (Environment.ProcessPath ?? StringTable.Lookup(1402523536)) +
                    StringTable.Lookup(1402587835) + IsPortableMode() +
                    Environment.NewLine +
                    (e?.ToString() ?? StringTable.Lookup(1402587823)) +
                    Environment.NewLine + Environment.NewLine;

                File.AppendAllText(logPath, text);
            }
            catch { }
        }

        /// <summary>
        /// In portable mode it only logs the reason. Otherwise it starts the running executable
        /// from BaseDirectory, without the shell, with the reason split into arguments.
        /// </summary>
        internal static void RestartSelf(string reason)
        {
            if (IsPortableMode())
            {
                WriteCrashLog(StringTable.Lookup(1402587731),
                    new Exception(StringTable.Lookup(1402587765) + reason + StringTable.Lookup(1402565976)));
                return;
            }

            try
            {
                var fileName = Environment.ProcessPath ?? StringTable.Lookup(1402496028);
                var workingDirectory = AppContext.BaseDirectory;

                var startInfo = new ProcessStartInfo()
                {
                    FileName = fileName,
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false
                };

                var invokedName = Path.GetFileNameWithoutExtension(fileName);
                // When the process file name matches the table name, the app file in BaseDirectory
                // becomes the first argument, ahead of the reason's words.
                if (invokedName.Equals(StringTable.Lookup(1402587667), StringComparison.OrdinalIgnoreCase))
                {
                    var appPath = Path.Combine(workingDirectory, StringTable.Lookup(1402550228));
                    startInfo.ArgumentList.Add(appPath);
                }

                // An empty separator array splits on whitespace and RemoveEmptyEntries drops
                // blanks, so "a  b" gives two arguments and an empty reason gives none.
                foreach (var arg in reason.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries))
                    startInfo.ArgumentList.Add(arg);

                Process.Start(startInfo);
            }
            catch (Exception pe)
            {
                // A failed start is logged, and the caller continues; most callers then kill this
                // process anyway.
                WriteCrashLog(StringTable.Lookup(1402587654), pe);
            }
        }

        /// <summary>
        /// Builds two jump list categories whose tasks relaunch the executable with switches that
        /// Main and HandleStartupArguments recognise: skip checks, no splash, both cleanups, both
        /// maintenance modes and uninstall. Returns false on any exception.
        /// </summary>
        public static bool RegisterFenvivikJumpListTasks()
        {
            bool added = false;

            try
            {
                string names = GetExecutablePath();
                // The same table replacement is applied in MakeShortcut, so both point at the same
                // file.
                names = names.Replace(StringTable.Lookup(1402587564), StringTable.Lookup(1402495757));

                // Matches the id set in Main, so the jump list attaches to this process's taskbar
                // group.
                TaskbarManager.Instance.ApplicationId = appUserModelId;

                var tasks = JumpList.CreateJumpList();
                tasks.KnownCategoryToDisplay = JumpListKnownCategoryType.Neither;
                // Existing tasks are cleared first, so repeated calls do not stack entries.
                tasks.ClearAllUserTasks();

                var debugTools = new JumpListCustomCategory(StringTable.Lookup(1402587692));
                var settings = new JumpListCustomCategory(StringTable.Lookup(1402588123));

                debugTools.AddJumpListItems(
                    new JumpListLink(names, StringTable.Lookup(1402588100))
                    {
                        Arguments = StringTable.Lookup(1402587621),
                        IconReference = new IconReference(names, 0)
                    },
                    new JumpListLink(names, StringTable.Lookup(1402588138))
                    {
                        Arguments = StringTable.Lookup(1402550107),
                        IconReference = new IconReference(names, 0)
                    });

                settings.AddJumpListItems(
                    new JumpListLink(names, StringTable.Lookup(1402588052))
                    {
                        Arguments = StringTable.Lookup(1402550144),
                        IconReference = new IconReference(names, 0)
                    },
                    new JumpListLink(names, StringTable.Lookup(1402588034))
                    {
                        Arguments = StringTable.Lookup(1402550165),
                        IconReference = new IconReference(names, 0)
                    },
                    new JumpListLink(names, StringTable.Lookup(1402588073))
                    {
                        Arguments = StringTable.Lookup(1402495584),
                        IconReference = new IconReference(names, 0)
                    },
                    new JumpListLink(names, StringTable.Lookup(1402587987))
                    {
                        Arguments = StringTable.Lookup(1402495498),
                        IconReference = new IconReference(names, 0)
                    },
                    new JumpListLink(names, StringTable.Lookup(1402588028))
                    {
                        Arguments = StringTable.Lookup(1402567256),
                        IconReference = new IconReference(names, 0)
                    }
                );

                tasks.AddCustomCategories(debugTools, settings);
                // Refresh commits the list to the shell; added is set only after it succeeds.
                tasks.Refresh();

                added = true;
            }
            catch (Exception)
            {
            }

            return added;
        }

        /// <summary>
        /// Returns true only when a new shortcut was written. An existing file without overwrite,
        /// or any exception, gives false and no notification.
        /// </summary>
        public static bool MakeShortcut(ShortcutPath pathType = ShortcutPath.InstallDir, bool overwrite = false,
                                        string name = null, string description = "", string args = "")
        {
            bool success = false;

            string path = Environment.CurrentDirectory;

            switch (pathType)
            {
                case ShortcutPath.Desktop:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    break;
                case ShortcutPath.StartMenu:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    break;
                case ShortcutPath.Programs:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    break;
                case ShortcutPath.QuickLaunch:
                    // Quick Launch sits under the roaming AppData folder, at a table subpath.
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.Lookup(1402588007));
                    break;
                case ShortcutPath.Startup:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    break;
                case ShortcutPath.SendTo:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                    break;
                case ShortcutPath.InstallDir:
                default:
                    path = Environment.CurrentDirectory;
                    break;
            }

            string execPath = GetExecutablePath();
            execPath = execPath.Replace(StringTable.Lookup(1402587564), StringTable.Lookup(1402495757));

            // A null name uses a default file name from the table; otherwise the table extension
            // is appended to the name.
            string shortcutPath = Path.Combine(path, name != null ? name + StringTable.Lookup(1402587939) : StringTable.Lookup(1402587960));

            try
            {
                if (!File.Exists(shortcutPath) || overwrite)
                {
                    try
                    {
                        // Exactly one of these is empty: a non-empty args goes to arguments, while
                        // an empty args leaves arguments empty and supplies the table value
                        // instead.
                        string arguments = args != string.Empty ? args : string.Empty;
                        string emptyArgsValue = args != string.Empty ? string.Empty : StringTable.Lookup(1402588376);

                        ShellLinkHelper.CreateShortcut(
                            shortcutPath,
                            execPath,
                            arguments,
                            description != string.Empty ? description : StringTable.Lookup(1402588353),
                            null,
                            execPath,
                            0,
                            emptyArgsValue,
                            1,
                            appUserModelId
                        );

                        success = true;
                    }
                    finally
                    {
                        // The message ends with the enum name, for example "Desktop".
                        if (success)
                            NotificationHub.ShowMessageMassive(StringTable.Lookup(1402588304) + pathType, Color.Green, 5, null);
                    }
                }
                else
                    throw new Exception(StringTable.Lookup(1402588341));
            }
            catch (Exception)
            {
            }

            return success;
        }

        /// <summary>
        /// Attempts to restart the program as an administrator.
        /// </summary>
        internal static bool RunElevated(string args, bool errorIfShown)
        {
            // A shell verb applies only when UseShellExecute is true.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = GetExecutablePath(),
                Arguments = args == null ? string.Empty : args,
                Verb = StringTable.Lookup(1402588247)
            };

            try
            {
                Process p = Process.Start(startInfo);

                // With errorIfShown, it waits up to 60 seconds. A null process or an exit in time
                // returns true without killing this process; a child still running after that
                // shows a message and returns false.
                if (errorIfShown)
                {
                    if (p == null || p.WaitForExit(60000))
                        return true;

                    TopMostMessageBox.Show(StringTable.Lookup(1402588235) + (args ?? StringTable.Lookup(1402493410)) + StringTable.Lookup(1402588220));
                    return false;
                }
            }
            catch
            {
                // Any failure to start, such as the user declining the elevation prompt, returns
                // false and leaves this process running.
                return false;
            }

            // Without errorIfShown, the current process is killed once the elevated copy has
            // started.
            KillCurrentProcess();
            return true;
        }

        /// <summary>
        /// A non-administrator relaunches elevated with a table switch plus the path and waits; an
        /// administrator creates the directory if needed and sets its permissions.
        /// </summary>
        internal static void EnsureDirectoryWritable(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = Environment.CurrentDirectory;


            if (!IsAdministrator)
            {
                RunElevated(StringTable.Lookup(1402567286) + path, true);
                return;
            }

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            GeneralHelper.SetDirectoryPermissions(path);
        }

        /// <summary>
        /// Skips this process. Each other match is asked to close its main window, and only those
        /// where that request fails are killed, and only when kill is true. The first exception
        /// stops the loop.
        /// </summary>
        internal static void KillProcessesByName(string name, bool kill)
        {
            try
            {
                int myProcess = Process.GetCurrentProcess().Id;

                foreach (Process p in Process.GetProcessesByName(name))
                    if (p.Id != myProcess && !p.CloseMainWindow())
                        if (kill)
                            p.Kill();
            }
            catch { }
        }

        /// <summary>
        /// Checked only on Win32NT and only against a module already loaded; the answer is cached
        /// after the first call.
        /// </summary>
        internal static bool HasLegacyExport()
        {
            if (_hasLegacyExport.HasValue)
                return _hasLegacyExport.Value;

            IntPtr module = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetModuleHandle(StringTable.Lookup(1402588638)) : IntPtr.Zero;
            if (module == IntPtr.Zero)
            {
                _hasLegacyExport = false;
            }
            else
            {
                IntPtr export = GetProcAddress(module, StringTable.Lookup(1402588622));
                _hasLegacyExport = export != IntPtr.Zero;
            }

            return _hasLegacyExport.Value;
        }

        private static void ErrorHandling_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Non-Exception objects are wrapped using their text, and IsTerminating becomes
            // waitForever.
            LogError(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)), e.IsTerminating);
        }

        private static void ErrorHandling_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // UI-thread exceptions never block the caller.
            LogError(e.Exception, false);
        }

        private sealed partial class GameHolder
        {
            /// <summary>
            /// Set in RunGame before RunGameLoop is handed to its thread.
            /// </summary>
            public GameBase Game;

            internal void RunGameLoop()
            {
                Game.Run();
            }
        }

        private sealed partial class BitmapHolder
        {
            /// <summary>
            /// Assigned before Display is queued; the splash form is disposed when its message loop
            /// ends.
            /// </summary>
            public System.Drawing.Bitmap bitmap;

            internal void Display()
            {
                using (SplashScreen splash = new SplashScreen(bitmap))
                    Application.Run(splash);
            }
        }

        private sealed partial class ExceptionContext
        {
            public Exception exception;
            public bool waitForever;

            /// <summary>
            /// Runs from the game scheduler, where LogError queued it.
            /// </summary>
            internal void ShowErrorDialog()
            {
                new ErrorDialog(exception, waitForever).ShowDialog();

                // A terminating error keeps its thread asleep until the dialog is closed.
                if (waitForever)
                    Environment.Exit(-1);
            }
        }

        /// <summary>
        /// InstallDir is 0, and it is also what MakeShortcut falls back to for any unlisted value.
        /// </summary>
        public enum ShortcutPath
        {
            InstallDir = 0,
            Desktop = 1,
            StartMenu = 2,
            Programs = 3,
            QuickLaunch = 4,
            Startup = 5,
            SendTo = 6,
        }
    }
}
