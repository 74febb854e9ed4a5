/*
 * Shows an overlay listing the loaded beatmaps, filtered by the collection chosen in a collapsible
 * section and by search text, and sorted by the tree sort setting. Sort, collection and search
 * changes only set needsRefresh. Update calls ScheduleRefresh every frame, which turns that flag
 * into a deadline 200 ms past the previous frame time, and Update rebuilds the list once that
 * deadline has passed. RefreshList swaps every row's text sprite in sb2, which sits inside a
 * sliding panel whose content height grows with the row count. Clicking a row makes its beatmap
 * current and moves the highlight to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Helpers;

internal sealed partial class BeatmapSelectionScreen : FadeOverlay
{
    private CollapsibleSection tbSkin;
    private TextSprite previewInformation;
    private readonly SlidingPanel seSampleManager;
    private BeatmapListView skinListBox;
    private ArrowSelector arrowSelector;
    private SpriteManager2 sb2;
    private SpriteManager2 sb3;
    private int StateChangeDelay;
    public bool needsRefresh;
    public Beatmap selectedBeatmap;
    private List<Beatmap> beatmaps = new List<Beatmap>();
    private List<BeatmapPanel> panels = new List<BeatmapPanel>();

    public BeatmapSelectionScreen()
        : base(LocalisationManager.GetString(FenvivikString.SelectOptions_Title), true)
    {
        overlayContainer.Add(new HoverSprite(new Vector2(10, 79), new Vector2(GameBase.Window.GetWidth() - 20, 1), 1, Color.White));

        overlayContainer.Add(new HoverSprite(new Vector2(10, 440), new Vector2(GameBase.Window.GetWidth() - 20, 1), 1, Color.White));

        // The scroll area fills the band between the two rules, since 80 + 360 = 440; its width is
        // 640 times the window ratio less 20 px of side margins.
        Rectangle sampleBounds = new Rectangle(10, 80, (int) (640 * GameBase.Window.GetRatio()) - 20, 360);

        seSampleManager = new SlidingPanel(sampleBounds, Vector2.Zero, true, 0, MatrixElement.Centre);
        sb2 = new SpriteManager2(true);
        sb3 = new SpriteManager2(true);

        sb2.Load(GameBase.Window.GetBackground());

        previewInformation =
            new TextSprite(LocalisationManager.GetString(FenvivikString.SelectOptions_General_PreviewMessage) + StringTable.Lookup(1402488860),
                           20, new Vector2(10, 30), 2, true, new Color(254, 220, 97));

        tbSkin = new CollapsibleSection(sb3, StringTable.Lookup(1402502034), new Vector2(10,
                                                                                 55
                                                                     ), 140, 3);

        skinListBox = new BeatmapListView(20, new Vector2(10, 50), 20, DrawLayer.Overlay);

        // -1 means no rebuild is pending; Update only acts on a positive deadline.
        StateChangeDelay = -1;

        overlayContainer.Add<Sprite>(skinListBox.Children);

        overlayContainer.Add(previewInformation);
        seSampleManager.Add(sb2);

        skinListBox.AddChangeHandler(new TextBox2.FocusChangedHandler(OnSearchChanged));

        AddSortChangedHandler(SortChanged);

        // The first entry stands for all beatmaps; RefreshList applies no collection filter while
        // it is chosen.
        tbSkin.Add(StringTable.Lookup(1402502034), StringTable.Lookup(1402502034));

        tbSkin.SetSelected(StringTable.Lookup(1402502034), true);

        // Each key here also maps to a list of file hashes that RefreshList uses as the
        // collection's members.
        foreach (string key in ResourceCache2.GetEntries().Keys)
        {
            tbSkin.Add(key, key);
        }

        tbSkin.AddChangedHandler(new EventHandler(OnCollectionChanged));

        // The current beatmap is assigned before the initial RefreshList call below.
        selectedBeatmap = BeatmapManager.GetCurrent();

        // Builds the list once so the screen is filled before any change arrives.
        RefreshList();
    }

    public override void Update()
    {
        // Neither force nor immediate is passed, so a pending change only sets a deadline here.
        ScheduleRefresh(false, false);

        base.Update();

        seSampleManager.Update();

        ProgressBarComponent.OverlayTweenA.Scale = 1;

        // Focus is taken back every frame so typing always goes to the search filter.
        if (!skinListBox.HasFocus() || !skinListBox.Input.IsFocused)
            skinListBox.SetFocus(true);

        // For example, a change seen when the previous frame time is 1000 sets 1200; the first
        // frame past 1200 rebuilds, and the reset to -1 makes that happen once.
        if (StateChangeDelay > 0 && StateChangeDelay < GameBase.PreviousFrameTime)
        {
            StateChangeDelay = -1;
            RefreshList();
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        skinListBox.Dispose();
        seSampleManager.Dispose();
    }

    private string lastCollection;

    private void AddSortChangedHandler(EventHandler handler) => ConfigBindings.TreeSortSetting.ValueChanged += handler;

    private void SortChanged(object sender, EventArgs e) => needsRefresh = true;

    private void OnCollectionChanged(object sender, EventArgs e) => needsRefresh = true;

    private void OnSearchChanged(TextBox2 sender, bool committed) => needsRefresh = true;

    /// <summary>
    /// Each frame: a change waits 200 ms before the list is rebuilt, so typing does not rebuild per key.
    /// </summary>
    private void ScheduleRefresh(bool force, bool immediate)
    {
        // With no pending change and no force, nothing happens.
        if (!needsRefresh && !force)
            return;
        needsRefresh = false;
        if (immediate)
            RefreshList();
        else
            StateChangeDelay = (int)GameBase.PreviousFrameTime + 200;
    }

    /// <summary>
    /// Lists the beatmaps of the chosen collection (all for the first choice) that match the search text.
    /// </summary>
    private void RefreshList()
    {
        string collection = tbSkin.Tag as string;
        List<string> hashes = null;
        // hashes stays null for no choice, for the all entry, or for an unknown key, and null
        // means no collection filter.
        if (collection != null && collection != StringTable.Lookup(1402502034))
            ResourceCache2.GetEntries().TryGetValue(collection, out hashes);
        lastCollection = collection;
        // A null search text counts as empty, so every beatmap passes the search test.
        string search = skinListBox.GetText() ?? string.Empty;
        beatmaps.Clear();
        if (BeatmapManager.loadedBeatmaps != null)
            foreach (Beatmap b in BeatmapManager.loadedBeatmaps)
                if ((hashes == null || hashes.Contains(b.fileHash)) && (search.Length == 0 || BeatmapTreeComponent.MatchesSearch(b, search)))
                    beatmaps.Add(b);
        beatmaps.Sort((a, b) => BeatmapTreeComponent.Compare(a, b, ConfigBindings.TreeSortSetting.Value));
        // Old rows leave sb2 and are disposed before the list is dropped, so stale rows are not
        // drawn.
        foreach (BeatmapPanel panel in panels)
        {
            sb2.Remove(panel.Text);
            panel.Text.Dispose();
        }
        panels.Clear();
        for (int i = 0; i < beatmaps.Count; i++)
        {
            // Rows sit 18 px apart from y 85: row 0 at 85, row 2 at 121.
            BeatmapPanel panel = new BeatmapPanel(beatmaps[i], new Vector2(10, 85 + i * 18), OnPanelClicked);
            // The highlight survives a rebuild by comparing each beatmap with selectedBeatmap.
            panel.SetSelected(beatmaps[i] == selectedBeatmap);
            panels.Add(panel);
            sb2.Add(panel.Text);
        }
        // Content height follows the rows, e.g. 30 beatmaps give 30 * 18 + 10 = 550.
        seSampleManager.SetContentSize(new Vector2(seSampleManager.Area.Width, beatmaps.Count * 18 + 10));
    }

    private void OnPanelClicked(object sender, EventArgs e)
    {
        // The sender must be a Sprite whose Tag holds its panel, or the cast throws.
        BeatmapPanel clicked = (BeatmapPanel)((Sprite)sender).Tag;
        selectedBeatmap = clicked.Beatmap;
        BeatmapManager.SetCurrent(selectedBeatmap);
        foreach (BeatmapPanel panel in panels)
            panel.SetSelected(panel == clicked);
    }
}
