using System.ComponentModel;
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Records;

internal sealed partial class EditorOptionsForm
{
    private IContainer components;
    private Button btOk;
    private Button btClose;
    private ToolTip toolTip;
    private TabControl tControl;
    private TabPage tBeatmap;
    private TabPage tMatchMaker;
    private TabPage tObjectTools;
    private TabPage tDifficulty;
    private TabControl tabControlDifficulty;
    private TabPage tabPage1;
    private Panel panel1;
    private TabPage tabPage2;
    private TabPage tLogger;
    private GroupBox groupBoxMasterList;
    private CheckBox cbShowAllDifficulties;
    private Panel panel2;
    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButtonOpenMs;
    private ToolStripButton toolStripButtonNewMs;
    private AutoLayoutListView lMasterList;
    private ColumnHeader MapName;
    private ColumnHeader ograName;
    private ColumnHeader artistName;
    private ColumnHeader TitleName;
    private ColumnHeader creatorName;
    private ImageList imagelist;
    private GroupBox groupBoxBeatmapSettings;
    private GroupBox groupBoxBeatmapBonus;
    private Button buttonOpenProject;
    private Label labelBonusOffline;
    private Label labelBonusWebsite;
    private Label labelBonusVideo;
    private NumericUpDown nBonusOffline;
    private RadioButton rbBonusOfflineDisable;
    private RadioButton rbBonusOfflineEnable;
    private RadioButton rbBonusWebsiteDisable;
    private GroupBox groupBox1;
    private GroupBox groupBox2;
    private Button button1;
    private Label label1;
    private NumericUpDown numericUpDown2;
    private RadioButton radioButton1;
    private RadioButton radioButton2;
    private RadioButton radioButton3;
    private RadioButton radioButton4;
    private Label label2;
    private ColumnHeader MDoffline;
    private TabPage tExport;
    private GroupBox groupBoxExportSettings;
    private NumericUpDown numericUpDown3;
    private Button button2;
    private Label labelExportDestination;
    private GroupBox groupBoxWhatToExport;
    private Label label3;
    private NumericUpDown numericUpDown4;
    private RadioButton rbExportDestinationSame;
    private RadioButton rbExportDestinationNew;
    private RadioButton rbExportDestinationExisting;
    private GroupBox groupBoxVideoSpeed;
    private NumericUpDown numericUpDown5;
    private RadioButton rbExportDestinationArchive;
    private RadioButton radioButton5;
    private RadioButton radioButton6;
    private RadioButton radioButton7;
    private GroupBox groupBoxFenvivikCupAssistant;
    private Button btnCopyProgramDatabaseExportFile;
    private Button btnCopyProgramExportFile;
    private Button btnSendExportToProgram;
    private Button btnExportVideoStart;
    private RadioButton rbSongSlowDown;
    private RadioButton rbSongSpeedUp;
    private GroupBox groupBoxTimingOffset;
    private Label labelTimingOffset;
    private NumericUpDown nTimingOffset;
    private TrackBar trackBarSongspeed;
    private LinkLabel linkLabelExportArchiveData;
    private ListBox lbUsedSkins;
    private GroupBox groupBoxExportOptions;
    private Label labelRefreshBackground;
    private CheckBox checkBoxFlushLog;
    private CheckBox checkBoxEditorFilesDlg;
    private CheckBox checkBoxShowExportList;
    private CheckBox checkBoxPauseProgram;
    private DomainUpDown cDifficultyRuleset;
    private Label labelVideoStyle;
    private NumericUpDown nStoryboardUpdate;
    private NumericUpDown nVideoWidth;
    private NumericUpDown nVideoHeight;
    private ContextMenuStrip contextMenu;
    private ToolStripMenuItem logContextCut;
    private ToolStripMenuItem logContextCopy;
    private ToolStripMenuItem logContextPaste;
    private ToolStripMenuItem logContextDelete;
    private ToolStripSeparator logContextSep;
    private ToolStripMenuItem logContextSelect;
    private ToolStripMenuItem logContextRefresh;
    private ToolStripSeparator logContextSep2;
    private CheckBox cbRemoveNewEffectsOnLowerRings;
    private Panel pTimingStyle;
    private Panel pVideoLength;
    private Panel pVideoSize;
    private Label labelEditionText;
    private NumericUpDown numericUpDown1;
    private RadioButton rbUncommonEdition;
    private CheckBox checkBoxUploadExport;

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        imagelist = new ImageList(components);
        contextMenu = new ContextMenuStrip(components);
        logContextCut = new ToolStripMenuItem(); logContextCopy = new ToolStripMenuItem(); logContextPaste = new ToolStripMenuItem(); logContextDelete = new ToolStripMenuItem();
        logContextSelect = new ToolStripMenuItem(); logContextRefresh = new ToolStripMenuItem(); logContextSep = new ToolStripSeparator(); logContextSep2 = new ToolStripSeparator();
        contextMenu.Items.AddRange(new ToolStripItem[] { logContextCut, logContextCopy, logContextPaste, logContextDelete, logContextSep, logContextSelect, logContextRefresh, logContextSep2 });
        tControl = new TabControl { Dock = DockStyle.Fill };
        tBeatmap = new TabPage(); tMatchMaker = new TabPage(); tObjectTools = new TabPage(); tDifficulty = new TabPage(); tLogger = new TabPage(); tExport = new TabPage();
        tControl.TabPages.AddRange(new[] { tBeatmap, tMatchMaker, tObjectTools, tDifficulty, tLogger, tExport });
        tControl.Size = new System.Drawing.Size(480, 420);

        groupBoxMasterList = new GroupBox { Width = 460 }; cbShowAllDifficulties = new CheckBox(); panel2 = new Panel { Height = 28 };
        toolStrip1 = new ToolStrip { Dock = DockStyle.Fill }; toolStripButtonOpenMs = new ToolStripButton(); toolStripButtonNewMs = new ToolStripButton();
        toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButtonOpenMs, toolStripButtonNewMs });
        panel2.Controls.Add(toolStrip1);
        lMasterList = new AutoLayoutListView { View = View.Details, FullRowSelect = true, Height = 220, SmallImageList = imagelist };
        MapName = new ColumnHeader(); ograName = new ColumnHeader(); artistName = new ColumnHeader(); TitleName = new ColumnHeader(); creatorName = new ColumnHeader(); MDoffline = new ColumnHeader();
        lMasterList.Columns.AddRange(new[] { MapName, ograName, artistName, TitleName, creatorName, MDoffline });
        ControlStyleHelper.Stack(groupBoxMasterList, cbShowAllDifficulties, panel2, lMasterList);
        buttonOpenProject = new Button();
        ControlStyleHelper.Stack(tBeatmap, groupBoxMasterList, buttonOpenProject);

        groupBoxBeatmapBonus = new GroupBox { Width = 460 }; labelBonusOffline = new Label(); nBonusOffline = new NumericUpDown(); rbBonusOfflineEnable = new RadioButton(); rbBonusOfflineDisable = new RadioButton();
        labelBonusWebsite = new Label(); rbBonusWebsiteDisable = new RadioButton(); labelBonusVideo = new Label();
        ControlStyleHelper.Stack(groupBoxBeatmapBonus, labelBonusOffline, nBonusOffline, rbBonusOfflineEnable, rbBonusOfflineDisable, labelBonusWebsite, rbBonusWebsiteDisable, labelBonusVideo);
        groupBoxFenvivikCupAssistant = new GroupBox { Width = 460 }; btnCopyProgramDatabaseExportFile = new Button(); btnCopyProgramExportFile = new Button(); btnSendExportToProgram = new Button();
        ControlStyleHelper.Stack(groupBoxFenvivikCupAssistant, btnCopyProgramDatabaseExportFile, btnCopyProgramExportFile, btnSendExportToProgram);
        ControlStyleHelper.Stack(tMatchMaker, groupBoxBeatmapBonus, groupBoxFenvivikCupAssistant);

        groupBox1 = new GroupBox { Width = 460 }; label1 = new Label(); numericUpDown2 = new NumericUpDown(); radioButton1 = new RadioButton(); radioButton2 = new RadioButton(); button1 = new Button();
        ControlStyleHelper.Stack(groupBox1, label1, numericUpDown2, radioButton1, radioButton2, button1);
        groupBox2 = new GroupBox { Width = 460 }; radioButton3 = new RadioButton(); radioButton4 = new RadioButton(); label2 = new Label(); numericUpDown1 = new NumericUpDown();
        ControlStyleHelper.Stack(groupBox2, radioButton3, radioButton4, label2, numericUpDown1);
        groupBoxTimingOffset = new GroupBox { Width = 460 }; labelTimingOffset = new Label(); nTimingOffset = new NumericUpDown { Minimum = -1000, Maximum = 1000 };
        trackBarSongspeed = new TrackBar(); rbSongSlowDown = new RadioButton(); rbSongSpeedUp = new RadioButton();
        ControlStyleHelper.Stack(groupBoxTimingOffset, labelTimingOffset, nTimingOffset, trackBarSongspeed, rbSongSlowDown, rbSongSpeedUp);
        ControlStyleHelper.Stack(tObjectTools, groupBox1, groupBox2, groupBoxTimingOffset);

        tabControlDifficulty = new TabControl { Dock = DockStyle.Fill }; tabPage1 = new TabPage(); tabPage2 = new TabPage();
        tabControlDifficulty.TabPages.AddRange(new[] { tabPage1, tabPage2 });
        panel1 = new Panel { Dock = DockStyle.Fill };
        cDifficultyRuleset = new DomainUpDown { ReadOnly = true }; labelEditionText = new Label(); rbUncommonEdition = new RadioButton(); cbRemoveNewEffectsOnLowerRings = new CheckBox();
        foreach (int divisor in new[] { 1, 2, 3, 4, 6, 8 })
            cDifficultyRuleset.Items.Add(divisor);
        tabPage1.Controls.Add(panel1);
        ControlStyleHelper.Stack(panel1, cDifficultyRuleset, labelEditionText, rbUncommonEdition, cbRemoveNewEffectsOnLowerRings);
        groupBoxBeatmapSettings = new GroupBox { Width = 440 }; pTimingStyle = new Panel { Height = 24 }; labelRefreshBackground = new Label(); nStoryboardUpdate = new NumericUpDown();
        ControlStyleHelper.Stack(groupBoxBeatmapSettings, pTimingStyle, labelRefreshBackground, nStoryboardUpdate);
        ControlStyleHelper.Stack(tabPage2, groupBoxBeatmapSettings);
        tDifficulty.Controls.Add(tabControlDifficulty);

        lbUsedSkins = new ListBox { Height = 260, ContextMenuStrip = contextMenu }; checkBoxFlushLog = new CheckBox(); checkBoxEditorFilesDlg = new CheckBox();
        ControlStyleHelper.Stack(tLogger, lbUsedSkins, checkBoxFlushLog, checkBoxEditorFilesDlg);

        groupBoxExportSettings = new GroupBox { Width = 460 }; labelExportDestination = new Label(); rbExportDestinationSame = new RadioButton(); rbExportDestinationNew = new RadioButton();
        rbExportDestinationExisting = new RadioButton(); rbExportDestinationArchive = new RadioButton(); button2 = new Button(); numericUpDown3 = new NumericUpDown(); linkLabelExportArchiveData = new LinkLabel();
        ControlStyleHelper.Stack(groupBoxExportSettings, labelExportDestination, rbExportDestinationSame, rbExportDestinationNew, rbExportDestinationExisting, rbExportDestinationArchive, button2, numericUpDown3, linkLabelExportArchiveData);
        groupBoxWhatToExport = new GroupBox { Width = 460 }; label3 = new Label(); numericUpDown4 = new NumericUpDown(); radioButton5 = new RadioButton(); radioButton6 = new RadioButton(); radioButton7 = new RadioButton();
        checkBoxShowExportList = new CheckBox(); checkBoxPauseProgram = new CheckBox(); checkBoxUploadExport = new CheckBox();
        ControlStyleHelper.Stack(groupBoxWhatToExport, label3, numericUpDown4, radioButton5, radioButton6, radioButton7, checkBoxShowExportList, checkBoxPauseProgram, checkBoxUploadExport);
        groupBoxVideoSpeed = new GroupBox { Width = 460 }; numericUpDown5 = new NumericUpDown(); labelVideoStyle = new Label(); pVideoLength = new Panel { Height = 24 }; pVideoSize = new Panel { Height = 24 };
        nVideoWidth = new NumericUpDown { Maximum = 4096 }; nVideoHeight = new NumericUpDown { Maximum = 4096, Left = 100 };
        pVideoSize.Controls.AddRange(new Control[] { nVideoWidth, nVideoHeight });
        ControlStyleHelper.Stack(groupBoxVideoSpeed, numericUpDown5, labelVideoStyle, pVideoLength, pVideoSize);
        groupBoxExportOptions = new GroupBox { Width = 460 }; btnExportVideoStart = new Button();
        ControlStyleHelper.Stack(groupBoxExportOptions, btnExportVideoStart);
        tExport.AutoScroll = true;
        ControlStyleHelper.Stack(tExport, groupBoxExportSettings, groupBoxWhatToExport, groupBoxVideoSpeed, groupBoxExportOptions);

        btOk = new Button { DialogResult = DialogResult.OK, Dock = DockStyle.Right }; btClose = new Button { DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
        Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        buttons.Controls.AddRange(new Control[] { btOk, btClose });
        cbShowAllDifficulties.CheckedChanged += (s, e) => writeDifficultyTab(cbShowAllDifficulties.Checked);
        btOk.Click += (s, e) => apply();
        FormClosed += (s, e) => Editor.ChangeHistory.CommitChange(DialogResult != DialogResult.OK, false);
        AcceptButton = btOk;
        CancelButton = btClose;
        ClientSize = new System.Drawing.Size(480, 450);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Controls.Add(tControl);
        Controls.Add(buttons);
    }

    /// <summary>
    /// OK takes the chosen beat divisor and moves the selected timing point (else the one in effect now) by the
    /// offset; the change begun on opening is kept as one undo step, and closing any other way drops it.
    /// </summary>
    private void apply()
    {
        if (cDifficultyRuleset.SelectedItem != null)
            Editor.SavedVolume = (int)cDifficultyRuleset.SelectedItem;
        TimingPoint live = beatmap_for_project != null ? TimingHelper.GetSelectedTimingPoints()[0] : TimingHelper.GetActiveTimingPoint();
        if (live == null || nTimingOffset.Value == 0)
            return;
        Editor.ChangeHistory.RecordObjectAction(ChangeType.Timing, ActionType.MoveTimeline, live);
        live.time += (double)nTimingOffset.Value;
        TimingHelper.SortTimingPoints();
        TimingHelper.RefreshTimingPoints(false);
        Editor.IsDirty = true;
    }

    /// <summary>
    /// Lists the difficulties of the beatmap's set, or every loaded beatmap; the open one is marked.
    /// </summary>
    private void writeDifficultyTab(bool all)
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap current = Editor?.Tracker?.Beatmap ?? BeatmapManager.GetCurrent();
        lMasterList.Items.Clear();
        if (BeatmapManager.loadedBeatmaps != null && current != null)
            foreach (fenvivik.GameplayElements.Beatmaps.Beatmap b in BeatmapManager.loadedBeatmaps)
                if (all || b.folderName == current.folderName)
                    lMasterList.Items.Add(new ListViewItem(new[] { b.difficultyName, b.GetPlayMode().ToString(), b.Artist, b.Title, b.creator, b.submissionStatus.ToString() }) { Tag = b, ImageIndex = b == current ? 1 : 0 });
        fenvivik_common.Helpers.pForm.ResumeRedraw(lMasterList);
    }
}
