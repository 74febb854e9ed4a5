/*
 * A dialog that lists one preview widget per ResourceCache2 entry, with Select and Cancel buttons.
 * The constructor subscribes the given handler to OnCommit and commits once straight away.
 * currentItem is static, so the chosen widget outlives each menu and is sent again by later menus.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class SelectionMenu : FadeOverlay
{
    private static SelectionMenu instance;

    private TextBox2 textBox;
    private List<BeatmapSelectionWidget> previewPanels;

    private readonly SlidingPanel previewBox;

    private EventHandler selectHandler;

    internal static BeatmapSelectionWidget currentItem;

    static int previewWidth = 65;

    internal SelectionMenu(EventHandler selectHandler)
        : base(LocalisationManager.GetString(FenvivikString.LocationSelectorTitle), true)
    {
        previewBox = new SlidingPanel(new Rectangle(0, 60, 550, 250), Vector2.Zero, false, 0, MatrixElement.PanelPane);

        // The static instance is replaced by the newest menu.
        instance = this;

        OnCommit += selectHandler;
        this.selectHandler = selectHandler;

        bottomOffset = 320;
        AddButton(LocalisationManager.GetString(FenvivikString.Select), Color.Red, ClickSelect);
        // Cancel is given no click action here.
        AddButton(LocalisationManager.GetString(FenvivikString.Cancel), Color.Gray, null);

        previewPanels = new List<BeatmapSelectionWidget>();

        foreach (var source in ResourceCache2.GetEntries())
        {
            previewPanels.Add(new BeatmapSelectionWidget(source.Key));
        }

        // Commits during construction, so the handler runs before the constructor returns.
        ClickSelect();
    }

    public override void Update()
    {
        previewBox.Update();
        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        previewBox.Dispose();
        base.Dispose(disposing);
    }

    internal event EventHandler OnCommit;

    // Commits the current item, the first group's widget until one is picked.
    private void ClickSelect(object sender = null, EventArgs e = null)
    {
        // The first widget is chosen only when nothing is chosen yet; with no entries currentItem
        // stays null, and the handler receives a null sender.
        if (currentItem == null && previewPanels.Count > 0)
            currentItem = previewPanels[0];
        if (OnCommit != null)
            OnCommit(currentItem, EventArgs.Empty);
    }
}
