/*
 * A borderless splash form that runs one maintenance job on a BackgroundWorker started from its
 * constructor: clearing the Backup folder, reloading the score cache, updating, or uninstalling.
 * The worker thread reaches the UI through UpdateStatus and StatusText, which use Invoke to run on
 * the form's thread, while a 10 ms timer cross-fades four background images in OnPaint. Update,
 * and Uninstall when already elevated, first run DotNetCheck, which waits for the single-instance
 * lock and for .NET 4.0. When the job returns, the completed handler closes the form. The
 * currentDir field is shared between the worker's countdown loops and the label's click handler,
 * and null there means the countdown is paused.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using fenvivik_common.Helpers;
using fenvivik_common;
using fenvivik_common.Updater;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace fenvivik.Helpers.Forms
{
    public partial class Maintenance : pForm
    {
        /// <summary>
        /// Assigned in DotNetCheck once the instance lock is taken, and disposed at the end of
        /// Update. It stays null if the wait ends through HasLegacyExport instead.
        /// </summary>
        private SingleInstance singleInstance;
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private System.Windows.Forms.Timer iTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// The four frames that OnPaint cycles through in order, going from 4 back to 1.
        /// </summary>
        private Image image1 = StringResources.GetBackground1();
        private Image image2 = StringResources.GetBackground2();
        private Image image3 = StringResources.GetBackground3();
        private Image image4 = StringResources.GetBackground4();

        /// <summary>
        /// The last non-null message passed to StatusText. The label shows it instead of the
        /// credits when allow_update_variant is set or the mouse is over the label.
        /// </summary>
        private string status_text = string.Empty;
        private bool allow_update_variant;
        /// <summary>
        /// Set and cleared by the label's mouse enter and leave handlers, so hovering reveals
        /// status_text even when the flag would hide it.
        /// </summary>
        private bool isHovering;

        private IContainer components;
        private SmoothProgressBar smoothProgressBar;
        private Label label;
        private Label info;
        private PictureBox logo;
        private LinkLabelEx linkLabel;

        /// <summary>
        /// One DoWork handler is attached per maintenance type. A type not listed leaves DoWork
        /// empty, so the worker completes at once and the form closes.
        /// </summary>
        public Maintenance(MaintenanceType maintenanceType) : base()
        {
            InitializeComponent();

            switch (maintenanceType)
            {
                case MaintenanceType.AvatarFix:
                    bgWorker.DoWork += this.DeleteBackup;
                    break;

                case MaintenanceType.RestoreLocalScoresFromReplays:
                    bgWorker.DoWork += this.RefreshCache;
                    break;

                case MaintenanceType.Update:
                    // When the main program has not started, the form stops being top-most and
                    // appears in the taskbar with a localised title.
                    if (!FenvivikMain.Started)
                        TopMost = false;
                    ShowInTaskbar = true;
                    Text = StringTable.Lookup(1402567131);
                    bgWorker.DoWork += this.Update;
                    break;

                case MaintenanceType.Uninstall:
                    if (!FenvivikMain.Started)
                        TopMost = false;
                    ShowInTaskbar = true;
                    Text = StringTable.Lookup(1402567112);
                    bgWorker.DoWork += this.Uninstall;
                    break;
            }

            // Progress reporting has to be enabled before the worker starts, because DeleteBackup
            // and RefreshCache call ReportProgress, which throws when it is disabled.
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += BgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
            bgWorker.RunWorkerAsync();

            // Each 10 ms tick adds 0.01 to step, so one image-to-image fade takes 100 ticks and a
            // full cycle through all four images takes 400, subject to the timer's resolution.
            iTimer.Tick += AnimateBackground;
            iTimer.Interval = 10;
            iTimer.Start();
        }

        /// <summary>
        /// The desktop shortcut name comes from the string table. Uninstall deletes this path.
        /// </summary>
        public static string icon_path_desktop
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), StringTable.Lookup(1402567153)); }
        }

        public static string icon_path_startmenu
        {
            // The shortcut sits in a subfolder of the user's Start menu. Uninstall also deletes
            // this file.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), StringTable.Lookup(1402567069), StringTable.Lookup(1402567153)); }
        }

        public static string exe_path
        {
            // Built from the process's current directory, not from where the running executable
            // lives.
            get { return Path.Combine(Environment.CurrentDirectory, "fenvivik!.exe"); }
        }

        #region slanted
        private float step = 0F;

        /// <summary>
        /// step only grows. OnPaint uses its integer part modulo 4 to pick the images and its
        /// fractional part to set the fade amount.
        /// </summary>
        private void AnimateBackground(object sender, EventArgs e)
        {
            step += 0.01f;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image currentImage, nextImage;

            // The integer part of step, taken modulo 4, picks the pair. For step 6.3, (int)(6.3 %
            // 4) is 2, so image3 fades into image4. Since step never goes negative, default only
            // takes the 0 case.
            switch ((int)(step % 4))
            {
                default:
                    currentImage = image1;
                    nextImage = image2;
                    break;
                case 1:
                    currentImage = image2;
                    nextImage = image3;
                    break;
                case 2:
                    currentImage = image3;
                    nextImage = image4;
                    break;
                case 3:
                    currentImage = image4;
                    nextImage = image1;
                    break;
            }

            System.Drawing.Graphics graphics = e.Graphics;

            // Source and destination are both 550x650 pixels, matching the ClientSize set in
            // InitializeComponent, so each image is drawn unscaled.
            int width = 550;
            int height = 650;

            // The current frame is drawn opaque, then the next frame is drawn over it with its
            // alpha scaled by the fractional part of step. At step 6.3, image4 shows at 30 percent
            // over image3.
            graphics.DrawImage(currentImage, new Rectangle(0, 0, width, height), 0, 0, 550, 650, GraphicsUnit.Pixel);
            ColorMatrix matrix = new ColorMatrix();
            ImageAttributes attributes = new ImageAttributes();
            // Matrix33 is the alpha multiplier of a GDI+ colour matrix. The rest of the new matrix
            // is identity, so colours stay unchanged.
            matrix.Matrix33 = step % 1;
            attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            graphics.DrawImage(nextImage, new Rectangle(0, 0, width, height), 0, 0, 550, 650, GraphicsUnit.Pixel, attributes);

            base.OnPaint(e);
        }

        /// <summary>
        /// Disposing the timer on close stops further ticks from invalidating a form that is going
        /// away.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (iTimer != null)
                iTimer.Dispose();

            base.OnClosing(e);
        }

        /// <summary>
        /// Called from the worker thread. Invoke blocks until the form's thread has applied the
        /// value, truncated toward zero, and the localised text. The bar's Value setter clamps
        /// anything outside 0 to 100.
        /// </summary>
        private void UpdateStatus(float value, FenvivikString text)
        {
            Invoke((MethodInvoker)delegate
            {
                smoothProgressBar.Value = (int)value;
                label.Text = LocalisationManager.GetString(text);
            });
        }
        #endregion

        #region Background Worker

        /// <summary>
        /// Runs once the DoWork handler returns or throws. The form closes either way, and e is not
        /// inspected.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only DeleteBackup and RefreshCache report through the worker. Update and Uninstall set
        /// the bar through UpdateStatus.
        /// </summary>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            smoothProgressBar.Value = e.ProgressPercentage;
        }

        #endregion

        #region DotNet Maintenance methods

        /// <summary>
        /// Runs on the worker thread. It closes splash screens and starts localisation on the
        /// form's thread, then waits until this process holds the single-instance lock. If .NET 4.0
        /// is missing, it downloads and runs an installer, then blocks until the framework is
        /// found. Any exception is swallowed, so the caller always carries on.
        /// </summary>
        private void DotNetCheck()
        {
            try
            {
                SplashScreen.CloseAll();
                BringToFrontEx();

                bool localisationInitialised = LocalisationManager.IsInitialised;
                if (!localisationInitialised)
                {
                    Invoke((MethodInvoker)(() => LocalisationManager.Initialise()));

                    // Waits in 100 ms steps for at most 19 passes: the 2000 budget drops by 100
                    // before each check, and the loop stops when it reaches 0.
                    int timeoutLeft = 2000;

                    while (!localisationInitialised && (timeoutLeft -= 100) > 0)
                    {
                        StatusText(StringTable.Lookup(1402567024), true);
                        Thread.Sleep(100);
                    }
                }

                // Retries every 100 ms, showing the already-running message, for as long as
                // another instance holds the lock. HasLegacyExport ends the wait without taking
                // the lock.
                while (true)
                {
                    try
                    {
                        // see if there are any other instances currently running
                        singleInstance = new SingleInstance(FenvivikMain.singleInstanceGuid, 500);
                        break;
                    }
                    catch (TooManyInstancesException)
                    {
                        if (FenvivikMain.HasLegacyExport())
                            break; // have to... can't wait around forever!

                        StatusText(LocalisationManager.GetString(FenvivikString.error_fenvivik_running), true);
                        Thread.Sleep(100);
                    }
                }

                if (!DotNetFramework.CheckInstalled(FrameworkVersion.Framework40, true))
                {
                    Process installProcess = null;
                    // An OS major version below 6 selects a different installer name. That same
                    // name is used as the download target, the process to start and the file
                    // deleted afterwards.
                    string installerPath = Environment.OSVersion.Version.Major < 6 ? StringTable.Lookup(1402566959) : StringTable.Lookup(1402566926);

                    StatusText(LocalisationManager.GetString(FenvivikString.common_DotNetDownload), true);

                    pFileWebRequest wr = new pFileWebRequest(installerPath, StringTable.Lookup(1402567375) + installerPath);
                    wr.DownloadProgress += wr_DownloadProgress;

                    try
                    {
                        // Download and installer failures are ignored. The loop below checks the
                        // framework again instead of relying on the installer's outcome.
                        wr.BlockingPerform();
                        installProcess = Process.Start(installerPath, "/qb");
                        // Polls every 500 ms until the installer exits, holding the bar at 0.
                        while (installProcess != null && !installProcess.HasExited)
                        {
                            StatusText(LocalisationManager.GetString(FenvivikString.common_DotNetInstalling), true);
                            UpdateStatus(0, FenvivikString.common_Percentage);

                            Thread.Sleep(500);
                        }
                    }
                    catch { }

                    GeneralHelper.FileDelete(installerPath);

                    // While the framework is still missing, clicking the status label opens the
                    // download page. The handler is removed once the check passes, and the loop
                    // has no other exit.
                    label.Click += ErrorLink;
                    while (!DotNetFramework.CheckInstalled(FrameworkVersion.Framework40, false))
                    {
                        StatusText(LocalisationManager.GetString(FenvivikString.common_DotNetMissing), true);
                        UpdateStatus(0, FenvivikString.common_Percentage);

                        Thread.Sleep(500);
                    }
                    label.Click -= ErrorLink;
                }

                // Passing null keeps the stored message and flag, and only reapplies which text
                // the label shows.
                StatusText(null, false);
                UpdateStatus(0, FenvivikString.common_Percentage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a byte count into a percentage: 5,000,000 of 20,000,000 bytes gives 25.
        /// </summary>
        private void wr_DownloadProgress(pWebRequest request, long current, long total)
        {
            UpdateStatus((float)current / total * 100.0f, FenvivikString.common_DotNetDownload);
        }

        #endregion

        /// <summary>
        /// Opens the framework download page. UseShellExecute is what lets a URL be started as a
        /// process.
        /// </summary>
        private void ErrorLink(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.microsoft.com/download/en/confirmation.aspx?id=17718") { UseShellExecute = true });
        }

        /// <summary>
        /// Without admin rights, it relaunches elevated with an argument from the string table and
        /// returns, so this form closes. When elevated, it counts down ten seconds, then removes
        /// subfolders, the install folder, leftover files (at reboot), the shortcuts and the
        /// registry keys. Each step swallows its own exceptions, so a failed step never stops the
        /// later ones.
        /// </summary>
        private void Uninstall(object sender, DoWorkEventArgs e)
        {
            if (!FenvivikMain.IsAdministrator)
            {
                FenvivikMain.RunElevated(StringTable.Lookup(1402567256), false);
                return;
            }

            try
            {
                DotNetCheck();

                UpdateStatus(0, FenvivikString.updater_uninstalling);

                // Ten one-second passes, with i as the format argument counting down from 10 to 1.
                for (int i = 10; i > 0; i--)
                {
                    StatusText(string.Format(LocalisationManager.GetString(FenvivikString.updater_backupstarting) + "\n" + LocalisationManager.GetString(FenvivikString.updater_backupabort), i), true);
                    Thread.Sleep(1000);

                    while (currentDir == null)
                        Thread.Sleep(100);
                }

                StatusText(LocalisationManager.GetString(FenvivikString.updater_selfdestruct), true);

                string[] directories = Directory.GetDirectories(Environment.CurrentDirectory);
                // total is the number of subfolders plus 8, while 7 steps follow the loop, so the
                // bar is set to 100 explicitly at the end. With 2 subfolders, total is 10 and the
                // bar reads 10, 20, then 30 to 90, then 100.
                int total = directories.Length + 8, processed = 0;

                foreach (string s in directories)
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    try
                    {
                        //remove the directory
                        Directory.Delete(s, true);
                    }
                    catch { }
                    Thread.Sleep(100);
                }

                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    //remove the current directory
                    Directory.Delete(Environment.CurrentDirectory, true);
                }
                catch { }

                // Files that survived the recursive delete are queued for deletion at reboot.
                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    foreach (string s in Directory.GetFiles(Environment.CurrentDirectory))
                        //remove files asap
                        GeneralHelper.FileDeleteOnReboot(s);
                }
                catch { }

                // A non-recursive delete only succeeds on an empty folder. If it fails, the next
                // step queues the folder itself for deletion at reboot.
                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    //remove the current directory if it's empty
                    Directory.Delete(Environment.CurrentDirectory);
                }
                catch { }

                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    //remove the current directory on restart
                    GeneralHelper.FileDeleteOnReboot(Environment.CurrentDirectory);
                }
                catch { }

                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    ReservedType.Delete();
                }
                catch { }

                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    File.Delete(icon_path_desktop);
                    File.Delete(icon_path_startmenu);
                }
                catch { }

                try
                {
                    UpdateStatus(++processed / (float)total * 100, FenvivikString.common_Percentage);
                    GeneralHelper.RegistryDelete(@"HKEY_CLASSES_ROOT\fenvivik!");
                    GeneralHelper.RegistryDelete(@"HKEY_CURRENT_USER\Software\fenvivik!");
                }
                catch { }
                // After the final 100 percent and message, a 5 s pause keeps the text visible
                // before the worker returns and the form closes.
                UpdateStatus(100f, FenvivikString.common_Percentage);
                StatusText(LocalisationManager.GetString(FenvivikString.updater_uninstallcomplete), true);

                Thread.Sleep(5000);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The candidate install folder for Update, starting as the current directory.
        /// CancelDesignating sets it to null while the folder dialog is open, and the countdown
        /// loops spin until it is set again.
        /// </summary>
        private string currentDir = Environment.CurrentDirectory;

        /// <summary>
        /// After DotNetCheck, a copy running outside an install folder may relocate: it copies the
        /// shim files and its own executable into the target, starts that copy and calls
        /// KillCurrentProcess. Otherwise it reads the release channel when installed, then starts
        /// CommonUpdater and polls its state, repeating whenever a download becomes ready. It
        /// finally disposes the instance lock. Any exception ends in a message box.
        /// </summary>
        private void Update(object sender, DoWorkEventArgs e)
        {
            DotNetCheck();

            try
            {
                // Cuttingedge is used unless an install folder's config supplies a channel.
                ReleaseStream s = ReleaseStream.Cuttingedge;

                // Whether a marker file named in the string table exists in the current directory
                // decides whether this is an existing install.
                bool inInstallDir = File.Exists(StringTable.Lookup(1402567239));

                if (!inInstallDir)
                {
                    //check if we are running from an existing fenvivik! install, and that we might not have permission to write to this directory.
                    List<string> readOnlyFiles = new List<string>(Directory.GetFiles(Environment.CurrentDirectory));
                    // Staying is allowed when FenvivikConfigs.dll is present or the folder holds
                    // exactly one file. Otherwise the target becomes a folder under local
                    // application data.
                    bool canStayHere = File.Exists(@"FenvivikConfigs.dll") || readOnlyFiles.Count == 1;

                    string fenvivik_path = null;
                    bool startNewInstall = false;
                    bool designate = true;

                    // designate is set again only when an elevation attempt fails. That reruns the
                    // countdown so the user can pick another folder.
                    while (designate)
                    {
                        designate = false;

                        if (!canStayHere)
                        {
                            // During the 10 s countdown, clicking the label opens a folder picker
                            // that can replace this default target.
                            currentDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"fenvivik!");

                            label.Click += CancelDesignating;
                            for (int i = 10; i > 0; i--)
                            {
                                StatusText(string.Format(LocalisationManager.GetString(FenvivikString.error_fenvivik_movedir) + "\n" + LocalisationManager.GetString(FenvivikString.updater_movedir_abort), currentDir, i), true);
                                Thread.Sleep(1000);

                                // The countdown holds here while CancelDesignating's dialog has
                                // currentDir set to null.
                                while (currentDir == null)
                                    Thread.Sleep(100);
                            }
                            label.Click -= CancelDesignating;
                        }

                        // Copying is skipped when the target is the current directory. Each pass
                        // either breaks out or, after an elevated run reports success, tries the
                        // copy again.
                        while (currentDir != Environment.CurrentDirectory)
                        {
                            fenvivik_path = Path.Combine(currentDir, "fenvivik!.exe");

                            try
                            {
                                if (!Directory.Exists(currentDir)) Directory.CreateDirectory(currentDir);

                                // Shim files are copied first. Then any fenvivik!.exe in the
                                // target is replaced by the bytes of the running executable,
                                // whatever its own file name is.
                                CopyShim(currentDir);

                                //create a copy in a newly installed fenvivik! (this will become the new fenvivik!.exe)
                                try { File.Delete(fenvivik_path); }
                                catch (IOException) { }

                                byte[] bytes = File.ReadAllBytes(FenvivikMain.GetExecutablePath());
                                using (FileStream fs = File.Create(fenvivik_path))
                                    fs.Write(bytes, 0, bytes.Length);

                                startNewInstall = true;
                                break;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // A non-admin process asks to run elevated with the target folder
                                // as the argument. Success retries the loop, and failure sends
                                // control back to the countdown. An admin that is denied access
                                // still goes on to start the new install.
                                if (!FenvivikMain.IsAdministrator)
                                {
                                    if (FenvivikMain.RunElevated(StringTable.Lookup(1402567286) + currentDir, true))
                                        continue;

                                    designate = true;
                                    break;
                                }

                                startNewInstall = true;
                                break;
                            }
                        }
                    }

                    if (startNewInstall)
                    {
                        //we have the latest shim and library files for this install. kick it off in its own process.
                        Process.Start(fenvivik_path);

                        //and finally kill this process.
                        FenvivikMain.KillCurrentProcess();
                    }
                }

                try
                {
                    if (inInstallDir)
                        s = ConfigBindings.ReleaseChannel.Value;
                }
                catch (Exception ex)
                {
                    FenvivikMain.LogFailureAndTerminate(true, ex);
                }

                StatusText(string.Empty, false);

                bool retry;
                // Each pass saves the config (install folder only), starts a check on the chosen
                // channel and polls the state. Ready resets the updater and sets retry, so a
                // finished download triggers a fresh check. Idle, Error and Aborted end the loop.
                do
                {
                    retry = false;

                    UpdateStatus(0, FenvivikString.common_Percentage);

                    if (inInstallDir) ConfigBindings.Save();

                    CommonUpdater.Check(delegate(pDownloadProgressData[] updateProgress, Exception exp)
                    {
                        // A failed check resets the updater. The polling loop then acts on
                        // whatever state the reset leaves.
                        if (exp != null)
                            CommonUpdater.Reset();
                    }, s, ThreadPriority.Normal);

                    bool polling = true;
                    while (polling)
                    {
                        switch (CommonUpdater.State)
                        {
                            // Completed keeps polling, without sleeping, until the state moves on.
                            case UpdateStates.Completed:
                                StatusText(CommonUpdater.GetStatusString(false), false);
                                UpdateStatus(CommonUpdater.Percentage, FenvivikString.common_Percentage);
                                break;
                            case UpdateStates.Downloading:
                                // Reuses the current allow_update_variant, so whether the text
                                // shows depends on the last StatusText call that had a non-null
                                // message.
                                StatusText(CommonUpdater.GetStatusString(false), allow_update_variant);
                                UpdateStatus(0, FenvivikString.common_Percentage);
                                Thread.Sleep(20);
                                break;
                            case UpdateStates.Idle:
                                StatusText(LocalisationManager.GetString(FenvivikString.updater_uptodatecheckback), true);
                                Thread.Sleep(1000);
                                polling = false;
                                break;
                            case UpdateStates.Ready:
                                CommonUpdater.Reset(true);
                                UpdateStatus(0, FenvivikString.common_Percentage);
                                StatusText(LocalisationManager.GetString(FenvivikString.updater_downloadcomplete), true);
                                Thread.Sleep(5000);
                                polling = false;
                                retry = true;
                                break;
                            case UpdateStates.Error:
                            case UpdateStates.Aborted:
                                StatusText(LocalisationManager.GetString(FenvivikString.updater_uptodatecheckback), false);
                                polling = false;
                                break;
                            default:
                                polling = false;
                                break;
                        }
                    }
                } while (retry);

                // Reached outside an install folder only when the copy stayed where it is. Without
                // a legacy export, shortcuts are made for that folder and QuitForUpdate is set.
                if (!FenvivikMain.HasLegacyExport() && !inInstallDir)
                {
                    // make shortcut icons for the current installation dir
                    FenvivikMain.MakeShortcut(FenvivikMain.ShortcutPath.Desktop, false, null, String.Empty, String.Empty);
                    FenvivikMain.MakeShortcut(FenvivikMain.ShortcutPath.StartMenu, false, null, String.Empty, String.Empty);

                    GameBase.QuitForUpdate = true;
                }

                singleInstance.Dispose(); //we want previous instance to exit now.
                DialogResult = DialogResult.OK;
            }
            catch (Exception exp)
            {
                MessageBox.Show("fenvivik! updater error - please re-run fenvivik! to try again... \n" + exp.ToString());
            }
        }

        /// <summary>
        /// Copies five files from the current directory, each only if it exists, overwriting any
        /// copies in the target. An UnauthorizedAccessException reaches Update's elevation
        /// handling, and other errors reach its outer catch.
        /// </summary>
        private void CopyShim(string path)
        {
            foreach (string file in new[] { StringTable.Lookup(1402567054), "fenvivik!.exe", StringTable.Lookup(1402567097), StringTable.Lookup(1402567007), StringTable.Lookup(1402566981) })
            {
                string currentFilePath = Path.Combine(Environment.CurrentDirectory, file);
                string fileToCopyPath = Path.Combine(path, file);
                if (File.Exists(currentFilePath))
                    File.Copy(currentFilePath, fileToCopyPath, true);
            }
        }

        /// <summary>
        /// Runs on the form's thread when the label is clicked during the countdown. The old folder
        /// is kept before currentDir is nulled to pause the worker, and the dialog then receives it
        /// as the offered choice.
        /// </summary>
        private void CancelDesignating(object sender, EventArgs e)
        {
            string currentDirOld = currentDir;
            currentDir = null; //pauses the designate countdown.

            Invoke((MethodInvoker)delegate { UserDesignateFolder(currentDirOld); });
        }

        /// <summary>
        /// Lets the user pick the install folder; cancelling keeps the one that was offered. Runs on
        /// the form's thread and resumes the paused countdown.
        /// </summary>
        private void UserDesignateFolder(string offeredDir)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = offeredDir, ShowNewFolderButton = true })
                currentDir = dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : offeredDir;
        }

        /// <summary>
        /// Deletes each file in Backup, relative to the current directory, and reports i/n after
        /// each one, so 4 files report 0, 25, 50 and 75 and never 100. The recursive delete then
        /// removes any subfolders. An exception ends the job, and the form still closes.
        /// </summary>
        private void DeleteBackup(object sender, DoWorkEventArgs e)
        {
            if (Directory.Exists(@"Backup"))
            {
                string[] backupFileList = Directory.GetFiles(@"Backup");
                for (int i = 0; i < backupFileList.Length; i++)
                {
                    File.Delete(backupFileList[i]);
                    bgWorker.ReportProgress((int)((float)i / backupFileList.Length * 100.0f));
                }
                Directory.Delete(@"Backup", true);
            }

            DialogResult = DialogResult.OK;
        }

        private void RefreshCache(object sender, DoWorkEventArgs e)
        {
            // The cache starts out empty and counts as loaded, so each score file is read once below.
            ResourceCache.filesByKey = new Dictionary<string, List<Score>>();
            ResourceCache.isLoaded = true;

            // A missing directory returns early, leaving the cache empty but marked loaded, and
            // DialogResult unset.
            if (!Directory.Exists(ResourceCache.GetDirectory()))
                return;

            string[] backupFileList = Directory.GetFiles(ResourceCache.GetDirectory());
            for (int i = 0; i < backupFileList.Length; i++)
            {
                ResourceCache.LoadFromPath(backupFileList[i], false);
                // Progress uses the same i/n scheme as DeleteBackup, so the last file reports just
                // under 100.
                bgWorker.ReportProgress((int)((float)i / backupFileList.Length * 100.0f));
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// A non-null text replaces both the stored message and the flag, while null keeps both and
        /// only reapplies the choice. The label shows the message when the flag is set or the mouse
        /// hovers, and otherwise shows the localised credits. Invoke blocks the worker until the
        /// label is updated.
        /// </summary>
        private void StatusText(string text, bool allow)
        {
            if (text != null)
            {
                allow_update_variant = allow;
                status_text = text;
            }

            if (isHovering || allow_update_variant)
                Invoke((MethodInvoker)VariantText);
            else
                Invoke((MethodInvoker)StandardText);
        }

        #region Win Flow

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://fenvivik.example/thread/265/howtos") { UseShellExecute = true });
        }

        /// <summary>
        /// Hovering shows the stored status even when the flag is off. Leaving restores the choice
        /// the flag makes.
        /// </summary>
        private void ToggleAlternativeText(object sender, EventArgs e)
        {
            isHovering = true;
            StatusText(null, false);
        }

        private void ToggleStandardText(object sender, EventArgs e)
        {
            isHovering = false;
            StatusText(null, false);
        }

        #endregion

        #region Resource Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// CreateRoundRectRgn from GDI, imported under a shorter name. It builds a
        /// rounded-rectangle region handle from corner coordinates and ellipse sizes.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")] static extern IntPtr CreateRRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);
        /// <summary>
        /// Lays out the 550x650 form: a bottom-docked label that doubles as the status line,
        /// switching between status and credits on mouse enter and leave, plus the progress bar,
        /// the logo and a link. The border style ends as None, and the window region is clipped to
        /// 40-pixel rounded corners.
        /// </summary>
        void InitializeComponent()
        {
            this.label = new Label();
            this.smoothProgressBar = new SmoothProgressBar();
            this.info = new Label();
            this.logo = new PictureBox();
            this.linkLabel = new LinkLabelEx();
            ((ISupportInitialize)this.logo).BeginInit();
            base.SuspendLayout();
            this.label.BackColor = Color.Transparent;
            this.label.Dock = DockStyle.Bottom;
            this.label.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label.ForeColor = Color.FromArgb(255, 255, 255);
            this.label.Location = new Point(0, 465);
            this.label.Name = "label1";
            this.label.Size = new Size(380, 55);
            this.label.TabIndex = 1;
            this.label.Text = "This Software was made possible by Example Studio Pty. Ltd.\nFor more information and to donate, visit studio.example or twitter.com/examplestudio";
            this.label.TextAlign = ContentAlignment.TopCenter;
            this.label.MouseEnter += ToggleAlternativeText;
            this.label.MouseLeave += ToggleStandardText;
            this.smoothProgressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            this.smoothProgressBar.BackColor = Color.FromArgb(85, 85, 85);
            this.smoothProgressBar.ForeColor = Color.FromArgb(255, 102, 170);
            this.smoothProgressBar.Location = new Point(20, 550);
            this.smoothProgressBar.Margin = new Padding(0);
            this.smoothProgressBar.Maximum = 100;
            this.smoothProgressBar.Minimum = 0;
            this.smoothProgressBar.Name = "smoothProgressBar1";
            this.smoothProgressBar.ProgressBarColor = Color.FromArgb(255, 102, 170);
            this.smoothProgressBar.Size = new Size(510, 5);
            this.smoothProgressBar.TabIndex = 0;
            this.smoothProgressBar.Value = 0;
            this.info.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            this.info.BackColor = Color.Transparent;
            this.info.Font = new Font("Microsoft Sans Serif", 25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.info.ForeColor = Color.FromArgb(255, 255, 255);
            this.info.Location = new Point(140, 450);
            this.info.Name = "label2";
            this.info.Size = new Size(270, 50);
            this.info.TabIndex = 2;
            this.info.Text = "Updating...";
            this.info.TextAlign = ContentAlignment.MiddleCenter;
            this.logo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.logo.BackColor = Color.Transparent;
            this.logo.Image = StringResources.GetLogo();
            this.logo.Location = new Point(147, 100);
            this.logo.Name = "logo";
            this.logo.Size = new Size(255, 255);
            this.logo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.logo.TabIndex = 3;
            this.logo.TabStop = false;
            this.linkLabel.ActiveLinkColor = Color.FromArgb(255, 143, 214);
            this.linkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = Color.Transparent;
            this.linkLabel.LinkColor = Color.FromArgb(255, 255, 255);
            this.linkLabel.Location = new Point(500, 10);
            this.linkLabel.Name = "ordRules";
            this.linkLabel.Size = new Size(35, 15);
            this.linkLabel.TabIndex = 5;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "Rules";
            this.linkLabel.TextAlign = ContentAlignment.TopRight;
            this.linkLabel.VisitedLinkColor = Color.FromArgb(255, 255, 255);
            this.linkLabel.LinkClicked += linkLabel_LinkClicked;
            base.AutoScaleDimensions = new SizeF(96.0F, 96.0F);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(50, 50, 50);
            base.ClientSize = new Size(550, 650);
            base.Controls.Add(this.linkLabel);
            base.Controls.Add(this.logo);
            base.Controls.Add(this.info);
            base.Controls.Add(this.label);
            base.Controls.Add(this.smoothProgressBar);
            this.DoubleBuffered = true;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "UpdateInProgress";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "UpdateInProgress";
            base.TopMost = true;
            ((ISupportInitialize)this.logo).EndInit();
            base.FormBorderStyle = FormBorderStyle.None;
            base.ResumeLayout(false);
            base.PerformLayout();

            base.Region = CreateRoundedRegion(0, 0, base.Width, base.Height, 40, 40);
        }

        /// <summary>
        /// Runs on the form's thread through StatusText's Invoke.
        /// </summary>
        private void VariantText()
        {
            label.Text = status_text;
        }

        private void StandardText()
        {
            label.Text = LocalisationManager.GetString(FenvivikString.common_Credits);
        }
    }
}
