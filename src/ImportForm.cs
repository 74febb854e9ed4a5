/*
 * A dialog that packs the beatmap set being edited and uploads it. The constructor saves the open
 * map, collects the set's maps, sets the submitting status and starts the background worker. The
 * worker's first run builds a package file in the temp folder; when it completes, Submit is
 * enabled. Submit saves the options and runs the worker again, which streams the file to the
 * server in 16 KB chunks with progress reports, then reads back the set id, thread address and
 * message. On error, a panel offers retry of the same stage; closing aborts the work, restores the
 * editing status and disposes the packages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common;
using fenvivik_common.Helpers;
using fenvivik_common.Libraries.Osz2;

internal sealed partial class ImportForm : pForm
{
    /// <summary>
    /// Maps of the current set, taken once in the constructor.
    /// </summary>
    readonly List<Beatmap> beatmaps;
    readonly bool isNew;
    readonly bool isUpdate;
    string packagePath;
    long packageSize;
    /// <summary>
    /// Set on close; the upload loop checks it between chunks.
    /// </summary>
    bool cancelled;
    int beatmapSetId;
    string serverMessage;
    string threadUrl;
    int threadId;
    bool hasErrors;
    DateTime startTime;
    int uploadedBytes;
    int[] beatmapIds;
    bool isApproved;
    bool exceedsLimit;
    MapPackage package;
    MapPackage previousPackage;
    EditorMode2 editor;
    int retryCount;
    bool closeConfirmed;
    double uploadSpeed;
    pWebRequest request;
    IContainer components;
    TextBox messageTextBox;
    Label statusLabel;
    Panel optionsPanel;
    RadioButton pendingRadioButton;
    RadioButton wipRadioButton;
    Button cancelButton;
    ProgressBar uploadProgress;
    Button submitButton;
    Panel progressPanel;
    Label progressLabel;
    Panel resultPanel;
    Button viewButton;
    CheckBox announceCheckBox;
    CheckBox notifyCheckBox;
    Label infoLabel;
    Label warningLabel;
    Panel errorPanel;
    Label errorLabel;
    Button retryButton;
    Label titleLabel;
    Button openFolderButton;
    Label sizeLabel;
    Label speedLabel;
    Button closeButton;
    Panel headerPanel;
    Panel footerPanel;
    Panel contentPanel;
    Panel separatorPanel;
    Label hintLabel;
    Button helpButton;
    readonly BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
    /// <summary>
    /// True until Submit is pressed; it picks which stage worker_DoWork runs, and a retry repeats
    /// that same stage.
    /// </summary>
    bool firstRun = true;

    internal ImportForm(EditorMode2 editor, bool isNew, bool isUpdate)
    {
        this.editor = editor;
        this.isNew = isNew;
        this.isUpdate = isUpdate;

        InitializeComponent();

        // The set is saved before packing, so the package holds the current edit.
        EditorMode2.SaveOpenBeatmap(true);

        announceCheckBox.Checked = (bool)ConfigBindings.EnableAnnouncements;
        notifyCheckBox.Checked = (bool)ConfigBindings.EnableScoreNotifications;

        beatmaps = BeatmapManager.loadedBeatmaps.FindAll(isIncluded);

        BanchoSession.UpdateStatus(bStatus.Submitting, false);

        worker.WorkerReportsProgress = true;
        // The percentage is worked from the shared fields: 49152 of 98304 bytes gives 50. Max(1,
        // …) avoids dividing by zero while the size is still 0. The speed label shows whole KB per
        // second.
        worker.ProgressChanged += (s, e) => { uploadProgress.Value = (int)(100L * uploadedBytes / Math.Max(1, packageSize)); speedLabel.Text = ((int)(uploadSpeed / 1024)).ToString(@"N0"); };
        worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        worker.DoWork += worker_DoWork;
        worker.RunWorkerAsync();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // The first close while Cancel is enabled goes through cancelButton_Click, which sets
        // closeConfirmed and calls Close again, so the cleanup below runs in that call; this close
        // is cancelled.
        if (cancelButton.Enabled && !closeConfirmed)
        {
            cancelButton_Click(this, null);
            e.Cancel = true;
            return;
        }

        editor.ResumeEditing();
        cancelled = true;

        // Stops any running request and asks the worker to stop; cancelled also halts the chunk
        // loop.
        if (request != null)
            request.Abort();

        if (worker != null)
            worker.CancelAsync();

        base.OnClosing(e);

        // Game input is unblocked and the status returns to Editing.
        GameBase.SetInputBlocked(false);
        BanchoSession.UpdateStatus(bStatus.Editing, false);

        // Both the current and the previously built package are disposed.
        if (package != null)
            package.Dispose();

        if (previousPackage != null)
            previousPackage.Dispose();

        GameBase.Form.Focus();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// The form: status and progress at the top, the submission options, the result with its
    /// buttons, and an error panel with retry.
    /// </summary>
    void InitializeComponent()
    {
        components = new Container();
        T make<T>(Control parent, int x, int y, int w, int h) where T : Control, new()
        {
            T c = new T { Left = x, Top = y, Width = w, Height = h };
            parent.Controls.Add(c);
            return c;
        }
        SuspendLayout();
        ClientSize = new System.Drawing.Size(420, 300);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        headerPanel = make<Panel>(this, 0, 0, 420, 50);
        titleLabel = make<Label>(headerPanel, 10, 8, 400, 20);
        hintLabel = make<Label>(headerPanel, 10, 28, 400, 18);
        separatorPanel = make<Panel>(this, 0, 50, 420, 2);
        separatorPanel.BackColor = System.Drawing.SystemColors.ControlDark;
        contentPanel = make<Panel>(this, 0, 52, 420, 200);
        progressPanel = make<Panel>(contentPanel, 0, 0, 420, 110);
        statusLabel = make<Label>(progressPanel, 10, 10, 400, 20);
        uploadProgress = make<ProgressBar>(progressPanel, 10, 35, 400, 20);
        progressLabel = make<Label>(progressPanel, 10, 60, 400, 20);
        sizeLabel = make<Label>(progressPanel, 10, 85, 200, 20);
        speedLabel = make<Label>(progressPanel, 210, 85, 200, 20);
        optionsPanel = make<Panel>(contentPanel, 0, 110, 420, 90);
        pendingRadioButton = make<RadioButton>(optionsPanel, 10, 0, 190, 20);
        wipRadioButton = make<RadioButton>(optionsPanel, 210, 0, 190, 20);
        wipRadioButton.Checked = true;
        announceCheckBox = make<CheckBox>(optionsPanel, 10, 25, 190, 20);
        notifyCheckBox = make<CheckBox>(optionsPanel, 210, 25, 190, 20);
        messageTextBox = make<TextBox>(optionsPanel, 10, 50, 400, 20);
        infoLabel = make<Label>(optionsPanel, 10, 72, 200, 18);
        warningLabel = make<Label>(optionsPanel, 210, 72, 200, 18);
        warningLabel.ForeColor = System.Drawing.Color.DarkRed;
        resultPanel = make<Panel>(contentPanel, 0, 110, 420, 90);
        viewButton = make<Button>(resultPanel, 10, 10, 120, 25);
        openFolderButton = make<Button>(resultPanel, 140, 10, 120, 25);
        resultPanel.Visible = false;
        errorPanel = make<Panel>(contentPanel, 0, 0, 420, 200);
        errorLabel = make<Label>(errorPanel, 10, 10, 400, 120);
        retryButton = make<Button>(errorPanel, 10, 140, 120, 25);
        errorPanel.Visible = false;
        footerPanel = make<Panel>(this, 0, 252, 420, 48);
        helpButton = make<Button>(footerPanel, 10, 10, 80, 25);
        submitButton = make<Button>(footerPanel, 150, 10, 80, 25);
        cancelButton = make<Button>(footerPanel, 240, 10, 80, 25);
        closeButton = make<Button>(footerPanel, 330, 10, 80, 25);
        submitButton.Enabled = false;
        closeButton.Enabled = false;
        cancelButton.Text = LocalisationManager.GetString(FenvivikString.General_Cancel);
        submitButton.Click += (s, e) => startUpload();
        retryButton.Click += (s, e) => { errorPanel.Visible = false; retryCount++; worker.RunWorkerAsync(); };
        cancelButton.Click += cancelButton_Click;
        closeButton.Click += (s, e) => { closeConfirmed = true; Close(); };
        openFolderButton.Click += (s, e) => System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(packagePath));
        viewButton.Click += (s, e) => { if (threadUrl != null) System.Diagnostics.Process.Start(threadUrl); };
        ResumeLayout(false);
    }

    /// <summary>
    /// Maps of the set being edited.
    /// </summary>
    bool isIncluded(Beatmap beatmap) => BeatmapManager.GetCurrent() != null && beatmap.folderName == BeatmapManager.GetCurrent().folderName;

    /// <summary>
    /// With the button disabled and closeConfirmed set, the Close call here passes OnClosing's
    /// guard and runs the cleanup.
    /// </summary>
    void cancelButton_Click(object sender, EventArgs e)
    {
        closeConfirmed = true;
        cancelButton.Enabled = false;
        Close();
    }

    /// <summary>
    /// Locks the options, saves the two check boxes to config, and switches the worker from packing
    /// to uploading by clearing firstRun.
    /// </summary>
    void startUpload()
    {
        submitButton.Enabled = false;
        optionsPanel.Enabled = false;
        ConfigBindings.EnableAnnouncements.Value = announceCheckBox.Checked;
        ConfigBindings.EnableScoreNotifications.Value = notifyCheckBox.Checked;
        firstRun = false;
        // The start of the upload, used for the speed figure in worker_DoWork.
        startTime = DateTime.Now;
        worker.RunWorkerAsync();
    }

    /// <summary>
    /// First run: packs the set's folder into a package with its metadata. Later runs: posts the
    /// package to the submission endpoint and reads the set id and thread from the reply.
    /// </summary>
    void worker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Falls back to the current map when no loaded map matched the set; with neither, the run
        // throws and the error panel shows the message.
        Beatmap first = beatmaps.Count > 0 ? beatmaps[0] : BeatmapManager.GetCurrent();
        if (first == null)
            throw new InvalidOperationException(StringTable.Lookup(1402545176));
        if (firstRun)
        {
            // The package is named after the set's folder, with directory separators turned into
            // '_', so it lands as a single file in the temp folder.
            packagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), first.folderName.Replace(System.IO.Path.DirectorySeparatorChar, '_') + @".osz2");
            // The old package is kept so OnClosing can dispose it.
            previousPackage = package;
            package = new MapPackage(packagePath);
            package.AddDirectory(first.GetFolderPath(), true);
            package.AddMetadata(MapMetaType.Title, first.GetDisplayTitle());
            package.AddMetadata(MapMetaType.Artist, first.GetDisplayArtist());
            package.AddMetadata(MapMetaType.Creator, first.creator);
            package.AddMetadata(MapMetaType.Source, first.source);
            package.AddMetadata(MapMetaType.SetID, first.beatmapId.ToString());
            package.Save();
            // The saved file's size drives the progress bar and the size label.
            packageSize = new System.IO.FileInfo(packagePath).Length;
            // The parser keeps the set's id in beatmapId and the map's own in beatmapSetId.
            beatmapSetId = first.beatmapId;
            // The maps' own ids, in the order of the beatmaps list.
            beatmapIds = beatmaps.ConvertAll(b => b.beatmapSetId).ToArray();
            return;
        }
        byte[] data = System.IO.File.ReadAllBytes(packagePath);
        // Query: set id, escaped user name, c=1 when Pending is chosen or 0 for WIP, and the
        // escaped message.
        string url = LocalisedStrings.PathE + @"?s=" + beatmapSetId + @"&u=" + Uri.EscapeDataString(GameBase.User.GetUsername()) + @"&c=" + (pendingRadioButton.Checked ? 1 : 0) + @"&m=" + Uri.EscapeDataString(messageTextBox.Text);
        System.Net.HttpWebRequest post = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        post.Method = @"POST";
        post.ContentType = @"application/octet-stream";
        using (System.IO.Stream stream = post.GetRequestStream())
        {
            // 40000 bytes go out as chunks of 16384, 16384 and 7232, and uploadedBytes ends at
            // 40000.
            for (int offset = 0; offset < data.Length && !cancelled; offset += 16384)
            {
                int count = Math.Min(16384, data.Length - offset);
                stream.Write(data, offset, count);
                uploadedBytes = offset + count;
                // Bytes per second since Submit; the 0.001 s floor avoids dividing by zero right
                // after the start.
                uploadSpeed = uploadedBytes / Math.Max(0.001, (DateTime.Now - startTime).TotalSeconds);
                // The report runs the ProgressChanged handler on the UI thread, which reads
                // uploadedBytes and uploadSpeed.
                worker.ReportProgress(0);
            }
        }
        if (cancelled)
        {
            // A cancelled upload ends without reading a reply.
            e.Cancel = true;
            return;
        }
        using (System.Net.WebResponse response = post.GetResponse())
        using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
        {
            // The reply: the set id, the thread's address, then any message of the server.
            string[] lines = reader.ReadToEnd().Split('\n');
            // If the first line is not a number, TryParse sets beatmapSetId to 0.
            int.TryParse(lines[0].Trim(), out beatmapSetId);
            threadUrl = lines.Length > 1 ? lines[1].Trim() : null;
            serverMessage = lines.Length > 2 ? string.Join(Environment.NewLine, lines, 2, lines.Length - 2) : string.Empty;
        }
    }

    void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // After a close or cancel, the form's controls are left alone.
        if (cancelled || e.Cancelled)
            return;
        hasErrors = e.Error != null;
        // Each completion hides or shows the error panel, so a successful retry clears an earlier
        // error.
        errorPanel.Visible = hasErrors;
        if (hasErrors)
        {
            errorPanel.BringToFront();
            errorLabel.Text = e.Error.Message;
            return;
        }
        // Package size in whole KB.
        sizeLabel.Text = (packageSize / 1024).ToString(@"N0");
        // An upload finished: the result panel replaces the options, only Close stays active, and
        // every map of the set takes the returned set id.
        if (!firstRun)
        {
            optionsPanel.Visible = false;
            resultPanel.Visible = true;
            statusLabel.Text = serverMessage;
            cancelButton.Enabled = false;
            closeButton.Enabled = true;
            foreach (Beatmap beatmap in beatmaps)
                beatmap.beatmapId = beatmapSetId;
            return;
        }
        // Packing finished: the bar resets and Submit waits for the user.
        uploadProgress.Value = 0;
        submitButton.Enabled = true;
    }
}
