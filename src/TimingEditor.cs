/*
 * Editor tool for timing points. While the tool is running, each Update refreshes the tick overlay
 * and metronome, re-reads the beatmap's timing points from TimingHelper and clears a selection
 * that fell off the end. Initialize builds the overlay and metronome once, Draw renders the
 * overlay only while running, and AddTimingPoint inserts a point as one recorded change.
 * Deactivate stops the tool and commits the change history.
 */
using System.Collections.Generic;

internal sealed class TimingEditor : EditorToolBase
{
    private bool initialised;
    /// <summary>
    /// -1 means no selection.
    /// </summary>
    private int selectedIndex = -1;
    internal SliderTickOverlay Sample;
    private ColourCycleBar colourBar;
    internal TextSprite Header;
    internal TextSprite Footer;
    internal TextSprite Marker;
    private CheckBox2 checkBox;
    private TextSprite infoText;
    private bool dragging;
    private TextSprite bpmText;
    private TextSprite offsetText;
    private double dragStartTime;
    private double dragEndTime;
    internal bool IsSelected;
    internal bool CanEdit;
    internal bool CanDelete;
    internal bool IsDirty;
    private TimingPoint selectedPoint;
    internal List<TimingPoint> TimingPoints;
    private Dictionary<TimingPoint, List<Drawable2>> pointSprites = new Dictionary<TimingPoint, List<Drawable2>>();
    private bool needsRefresh;
    private SpriteManager2 spriteManager;

    internal TimingEditor(EditorMode2 mode) : base(mode)
    {
        spriteManager = new SpriteManager2();
        // Replaced by TimingHelper's list on every update.
        TimingPoints = new List<TimingPoint>();
    }

    internal override void Update()
    {
        if (IsRunning)
            OnUpdate();
    }

    internal override void Deactivate()
    {
        IsRunning = false;
        selectedIndex = -1;
        Editor.ChangeHistory.CommitChange(false, false);
    }

    protected override void OnUpdate()
    {
        Sample?.Update();
        metronome?.Update();
        TimingPoints = TimingHelper.GetTimingPoints();
        // The list can shrink between updates, so an index past its end is cleared.
        if (selectedIndex >= TimingPoints.Count)
            selectedIndex = -1;
    }

    /// <summary>
    /// Adds a timing point at the current time, copying the one in force there; undoable.
    /// </summary>
    internal TimingPoint AddTimingPoint(bool inherited)
    {
        TimingPoint current = TimingHelper.GetActiveTimingPoint();
        // Inherited points get -100, a multiplier of 1 in TimingPoint.GetTransformerSpeed;
        // otherwise the active point's beat length is used, or 500 ms (120 BPM) when there is
        // none.
        double beatLength = inherited ? -100 : current?.beatLength ?? 500;
        // With no active point, the short constructor supplies defaults; otherwise meter, sample
        // sets, volume and effects are copied, and only uninherited points are timing changes.
        TimingPoint point = current == null ? new TimingPoint(TimingHelper.CurrentTime, beatLength) : new TimingPoint(TimingHelper.CurrentTime, beatLength, current.Meter, current.SampleSet, current.CustomSampleSet, current.Volume, !inherited, current.Effects);
        // The add is recorded in the change history before the list changes; the list is then
        // sorted and refreshed, and the change committed.
        Changes.RecordObjectAction(fenvivik.GameModes.Edit.Records.ChangeType.Timing, fenvivik.GameModes.Edit.Records.ActionType.Add, point);
        TimingHelper.GetTimingPoints().Add(point);
        TimingHelper.SortTimingPoints();
        TimingHelper.RefreshTimingPoints(true);
        Changes.CommitChange(false, false);
        Editor.IsDirty = true;
        selectedPoint = point;
        return point;
    }

    private MetronomeComponent metronome;

    /// <summary>
    /// The guides are made once, with the tools: the velocity bar with its tapping buttons, and the metronome.
    /// </summary>
    internal override void Initialize()
    {
        base.Initialize();
        // base.Initialize runs on every call, but the guides are built only the first time.
        if (initialised)
            return;
        Sample = new SliderTickOverlay(fenvivik.GameBase.Instance, Editor);
        colourBar = Sample.Timeline;
        metronome = new MetronomeComponent();
        initialised = true;
    }

    internal override void Close()
    {
        base.Close();
        // Null when Initialize never ran.
        colourBar?.spriteManager.Dispose();
    }

    internal override void Draw()
    {
        base.Draw();
        if (IsRunning && Sample != null)
            Sample.Draw();
    }
}
