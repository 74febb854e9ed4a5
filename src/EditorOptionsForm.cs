/*
 * Sets up the editor options dialog. The constructor builds the layout, loads the two list icons,
 * hides two tabs and picks the starting tab. It also reads the stored beat divisor into the
 * divisor picker and lists the beatmap's difficulties. A snapshot of the first selected timing
 * point tells apply to work on the selection. Finally it opens a timing change in the editor
 * history, which closing the form either commits or drops.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Records;
using fenvivik_common.Helpers;

internal sealed partial class EditorOptionsForm : pForm
{
    private readonly EditorMode2 Editor;
    private readonly EditorMode CurrentMode;
    private List<TimingPoint> masters;
    private List<TimingPoint> debugdifficulties;
    private List<TimingPoint> difflist;

    private TimingPoint beatmap_for_project;
    private TimingPoint ActiveEntry;
    private TimingPoint newmaster;
    private TimingPoint previousEntry;

    private bool useAudioUpdate;
    private bool useBgUpdate;
    private bool useTagsUpdate;
    private bool Changed;

    /// <summary>
    /// The shorter constructors default id to true and start_project_selected to false.
    /// </summary>
    internal EditorOptionsForm(EditorMode2 m, EditorMode e) : this(m, e, true)
    {
    }

    internal EditorOptionsForm(EditorMode2 m, EditorMode e, bool id) : this(m, e, id, false)
    {
    }

    int focusDifficultyIndex = -1;
    internal EditorOptionsForm(EditorMode2 m, EditorMode e, bool id, bool start_project_selected)
    {
        Editor = m;
        CurrentMode = e;
        InitializeComponent();

        imagelist.ColorDepth = (Application.RenderWithVisualStyles) ? ColorDepth.Depth32Bit : ColorDepth.Depth24Bit;
        imagelist.Images.Clear();
        // Images 0 and 1 are the icons writeDifficultyTab uses for other difficulties and for the
        // open one.
        imagelist.Images.Add(StringResources.ArrowDown());
        imagelist.Images.Add(StringResources.ArrowRight());

        if (Application.RenderWithVisualStyles)
        {
            foreach (TabPage t in tControl.TabPages)
            {
                t.BackColor = SystemColors.ControlLightLight;
                foreach (Control c in t.Controls)
                {
                    if (c is TrackBar)
                        c.BackColor = SystemColors.ControlLightLight;
                }
            }
        }

        ControlStyleHelper.ApplyStyle(lMasterList, StringTable.Lookup(1402523605));
        tControl.TabPages.Remove(tMatchMaker);
        tControl.TabPages.Remove(tExport);
        // Two tabs are already removed, so index 1 is the object tools tab.
        tControl.SelectedIndex = e == EditorMode.AssistantJoin ? 1 : 0;
        masters = TimingHelper.GetTimingPoints();
        debugdifficulties = new List<TimingPoint>();
        beatmap_for_project = null;
        if (TimingHelper.GetSelectedTimingPoints().Count > 0)
            beatmap_for_project = (TimingPoint)TimingHelper.GetSelectedTimingPoints()[0].Clone();
        // Maps the stored divisor onto the picker items 1, 2, 3, 4, 6 and 8 added in
        // InitializeComponent. Any other value leaves nothing selected, and apply then keeps the
        // stored value.
        switch (m.SavedVolume)
        {
            case 1:
                cDifficultyRuleset.SelectedIndex = 0;
                break;
            case 2:
                cDifficultyRuleset.SelectedIndex = 1;
                break;
            case 3:
                cDifficultyRuleset.SelectedIndex = 2;
                break;
            case 4:
                cDifficultyRuleset.SelectedIndex = 3;
                break;
            case 6:
                cDifficultyRuleset.SelectedIndex = 4;
                break;
            case 8:
                cDifficultyRuleset.SelectedIndex = 5;
                break;
        }
        // Redraw is suspended here and resumed at the end of writeDifficultyTab.
        SuspendRedraw(lMasterList);
        writeDifficultyTab(false);

        if (start_project_selected)
        {
            focusDifficultyIndex = id ? TimingHelper.ActiveBeatmapIndex : TimingHelper.BeatmapOpenedIndex;
        }
        else
        {
            focusDifficultyIndex = id
                            ? TimingHelper.ClosestIndex(TimingHelper.CurrentTime + 50, true)
                            : TimingHelper.ClosestIndex(TimingHelper.CurrentTime + 50, false);
        }
        // The change is begun before the form is shown; the FormClosed handler keeps it only when
        // the dialog result is OK.
        m.ChangeHistory.BeginChange(ChangeType.Timing, null);
        m.ChangeHistory.ignoreChanges = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// In decimal(lo, mid, hi, negative, scale), scale 1 divides by ten, so these bounds run 0.1 to
    /// 20.0, 0.1 to 4.0 and 0.1 to 10.0.
    /// </summary>
    private static readonly decimal old_slidermultiply_min = new decimal(1, 0, 0, false, (byte)1);
    private static readonly decimal old_slidermultiply_max = new decimal(200, 0, 0, false, (byte)1);
    private static readonly decimal old_tickrate_min = new decimal(1, 0, 0, false, (byte)1);
    private static readonly decimal old_tickrate_max = new decimal(40, 0, 0, false, (byte)1);
    private static readonly decimal old_ar_min = new decimal(1, 0, 0, false, (byte)1);
    private static readonly decimal old_ar_max = new decimal(100, 0, 0, false, (byte)1);
}
