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
    readonly List<Beatmap> beatmaps;
    readonly bool isNew;
    readonly bool isUpdate;
    string packagePath;
    long packageSize;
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
    bool firstRun = true;

    internal ImportForm(EditorMode2 editor, bool isNew, bool isUpdate)
    {
        this.editor = editor;
        this.isNew = isNew;
        this.isUpdate = isUpdate;

        InitializeComponent();

        // Loads the beatmap before the included maps are gathered on the next lines.
        EditorMode2.LoadBeatmap(true);

        announceCheckBox.Checked = (bool)ConfigBindings.EnableAnnouncements;
        notifyCheckBox.Checked = (bool)ConfigBindings.EnableScoreNotifications;

        // Copies the loaded maps that pass isIncluded when the form opens.
        beatmaps = BeatmapManager.loadedBeatmaps.FindAll(isIncluded);

        BanchoSession.UpdateStatus(bStatus.Submitting, false);

        worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        worker.DoWork += worker_DoWork;
        // Starts the upload work only after both handlers are attached, so completion cannot be
        // missed.
        worker.RunWorkerAsync();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // While cancel is enabled, the first close becomes a cancel request and stays open until
        // closeConfirmed is set.
        if (cancelButton.Enabled && !closeConfirmed)
        {
            cancelButton_Click(this, null);
            e.Cancel = true;
            return;
        }

        editor.ResumeEditing();
        // Sets the flag before aborting the request and worker, so the work sees the cancel.
        cancelled = true;

        if (request != null)
            request.Abort();

        if (worker != null)
            worker.CancelAsync();

        // Input, status and packages are released only after the base close runs.
        base.OnClosing(e);

        GameBase.SetInputBlocked(false);
        BanchoSession.UpdateStatus(bStatus.Editing, false);

        // Both packages are disposed here, not in Dispose, so they are released when the form
        // closes.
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
}
