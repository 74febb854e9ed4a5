/// <summary>
/// Beatmap selector for use during editor.
/// </summary>
internal sealed partial class BeatmapPickerForm : fenvivik_common.Helpers.pForm
{
    /// <summary>
    /// Editor instance captured at construction; when a new beatmap is being created, its current
    /// item decides which row starts selected.
    /// </summary>
    private EditorMode2 editor;

    /// <summary>
    /// Entries in display order; entry i always matches row i of beatmapList, which accept relies
    /// on when it indexes by SelectedIndex.
    /// </summary>
    private System.Collections.Generic.List<BeatmapEntry2> entries;

    private bool isNewBeatmap;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.ListBox beatmapList;

    private System.Windows.Forms.Label infoLabel;

    private System.Windows.Forms.CheckBox checkBox;

    private System.Windows.Forms.Panel buttonPanel;

    /// <param name="isNewBeatmap">Creating a new beatmap or opening an existing one?</param>
    internal BeatmapPickerForm(bool isNewBeatmap) : base()
    {
        editor = EditorMode2.Instance;
        InitializeComponent();
        this.isNewBeatmap = isNewBeatmap;
        // Only an existing beatmap being opened shows the check box.
        if (isNewBeatmap)
        {
            ((System.Windows.Forms.Control)checkBox).Visible = false;
        }
        base.TopLevel = true;
        entries = new System.Collections.Generic.List<BeatmapEntry2>();
        BeatmapEntry2 entry;
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap;
        int i;
        // Candidate files come from the package's map list when the current beatmap is an osz2
        // package, and otherwise from a pattern search of its folder.
        System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>)(BeatmapManager.GetCurrent().isOsz2Package ? BeatmapManager.GetCurrent().GetMapPackage().MapFiles : System.IO.Directory.GetFiles(BeatmapManager.GetCurrent().GetFolderPath(), StringTable.Lookup(1402479084))));
        BeatmapEntry2 newEntry;
        if (BeatmapManager.GetCurrent().GetLocalFolder() != null)
        {
            // A file from the local folder is added only when no listed file has the same file
            // name, compared without regard to case.
            string[] localFiles = System.IO.Directory.GetFiles(BeatmapManager.GetCurrent().GetLocalFolder(), StringTable.Lookup(1402479084));
            for (i = 0; i < localFiles.Length; i++)
            {
                string localFile = localFiles[i];
                if (!files.Exists(file => MatchesFile(file, localFile)))
                {
                    files.Add(localFile);
                }
            }
        }
        if (BeatmapManager.GetCurrent().GetLocalFolder() != null)
        {
            // The local folder is processed before the file-name lookups below.
            BeatmapManager.ProcessFolder(BeatmapManager.GetCurrent().GetLocalFolder());
        }
        foreach (string file in files)
        {
            entry = new BeatmapEntry2();
            beatmap = BeatmapManager.GetBeatmapByFileName(System.IO.Path.GetFileName(file));
            // A file without a loaded beatmap is listed by its file name with sort key 10; a
            // loaded one shows its difficulty name and is keyed by its star rating for the mode.
            if (beatmap == null)
            {
                entry.Title = StringTable.Lookup(1402479072) + System.IO.Path.GetFileName(file);
                entry.FileName = System.IO.Path.GetFileName(file);
                entry.SortKey = 10d;
            }
            else
            {
                entry.Beatmap = beatmap;
                entry.FileName = beatmap.fileName;
                entry.Title = string.Format(StringTable.Lookup(1402478995), beatmap.difficultyName);
                entry.SortKey = beatmap.GetStarRatingForMode();
            }
            System.ExtensionMethods.GeneralExtensions.AddInPlace<BeatmapEntry2>(entries, entry);
        }
        foreach (BeatmapEntry2 item in entries)
        {
            beatmapList.Items.Add(item);
        }
        // For a new beatmap a blank entry goes first in both the list and the control, so their
        // indexes stay aligned. It is selected when the editor has no current item; otherwise that
        // item's beatmap is selected.
        if (isNewBeatmap)
        {
            newEntry = new BeatmapEntry2();
            newEntry.Title = StringTable.Lookup(1402488374);
            entries.Insert(0, newEntry);
            beatmapList.Items.Insert(0, newEntry);
            if (editor.ModeLayer.CurrentItem == null)
            {
                ((System.Windows.Forms.ListBox)beatmapList).SelectedIndex = 0;
                return;
            }
            SelectBeatmap(editor.ModeLayer.CurrentItem.Beatmap);
            return;
        }
        // Opening an existing difficulty preselects the current beatmap.
        SelectBeatmap(BeatmapManager.GetCurrent());
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The entry chosen with OK; its Beatmap is null for a new difficulty or a file not loaded yet.
    /// </summary>
    internal BeatmapEntry2 SelectedEntry;

    /// <summary>
    /// Lays out the list to fill the form, the label on top, and the check box and button bar
    /// docked at the bottom. Double-clicking a row and clicking OK both go through accept, while
    /// Cancel closes the form with a Cancel result.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        beatmapList = new System.Windows.Forms.ListBox();
        infoLabel = new System.Windows.Forms.Label();
        checkBox = new System.Windows.Forms.CheckBox();
        buttonPanel = new System.Windows.Forms.Panel();
        System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
        System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
        SuspendLayout();
        infoLabel.Dock = System.Windows.Forms.DockStyle.Top;
        infoLabel.Height = 24;
        infoLabel.Text = StringTable.Lookup(1402478995);
        beatmapList.Dock = System.Windows.Forms.DockStyle.Fill;
        beatmapList.DoubleClick += delegate { accept(); };
        checkBox.Dock = System.Windows.Forms.DockStyle.Bottom;
        checkBox.Text = StringTable.Lookup(1402488374);
        okButton.Text = fenvivik_common.Helpers.LocalisationManager.GetString(fenvivik_common.Helpers.FenvivikString.Select);
        okButton.Dock = System.Windows.Forms.DockStyle.Right;
        okButton.Click += delegate { accept(); };
        cancelButton.Text = fenvivik_common.Helpers.LocalisationManager.GetString(fenvivik_common.Helpers.FenvivikString.Cancel);
        cancelButton.Dock = System.Windows.Forms.DockStyle.Right;
        cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        buttonPanel.Height = 30;
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Controls.Add(cancelButton);
        Controls.Add(beatmapList);
        Controls.Add(infoLabel);
        Controls.Add(checkBox);
        Controls.Add(buttonPanel);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new System.Drawing.Size(360, 300);
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        ResumeLayout(false);
    }

    /// <summary>
    /// Two paths name the same difficulty when their file names match, whatever the folder.
    /// </summary>
    private static bool MatchesFile(string file, string other)
    {
        // Example: "songs\a\Hard.osu" and "local\HARD.osu" match, because only the file names are
        // compared, ordinally and ignoring case.
        return string.Equals(System.IO.Path.GetFileName(file), System.IO.Path.GetFileName(other), System.StringComparison.OrdinalIgnoreCase);
    }

    private void SelectBeatmap(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
    {
        // Entries are matched by reference. A null argument selects the first entry without a
        // beatmap, and when nothing matches the selection is left as it was.
        int index = entries.FindIndex(e => e.Beatmap == beatmap);
        if (index >= 0)
            beatmapList.SelectedIndex = index;
    }

    /// <summary>
    /// A loaded difficulty becomes the current beatmap and the editor reopens on it.
    /// </summary>
    private void accept()
    {
        // With no row selected the dialog stays open and SelectedEntry is unchanged.
        if (beatmapList.SelectedIndex < 0)
            return;
        SelectedEntry = entries[beatmapList.SelectedIndex];
        DialogResult = System.Windows.Forms.DialogResult.OK;
        // Only a loaded beatmap other than the current one becomes current and sends the game back
        // into edit mode. A new or unloaded entry just closes the form with OK, and the caller can
        // read it from SelectedEntry.
        if (SelectedEntry.Beatmap != null && SelectedEntry.Beatmap != BeatmapManager.GetCurrent())
        {
            BeatmapManager.SetCurrent(SelectedEntry.Beatmap);
            fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Edit, true);
        }
        Close();
    }
}
