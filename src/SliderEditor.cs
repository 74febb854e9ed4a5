/*
 * An editor tool over the open beatmap's hit objects: clicking an object selects it and a drag
 * moves the selection, clicking empty space places a circle, and keys delete, clear the selection
 * or open the coordinate dialog. Placements, deletions and mouse and absolute moves are recorded
 * in ChangeHistory and committed; rotate, scale, flip, time reversal and polygon placement edit
 * objects in place through Transform or Editor calls on Timeline. Update runs only while
 * IsRunning, and each run drops hidden objects from the selection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameModes.Edit.Forms;
using fenvivik;
using fenvivik_common;

internal partial class SliderEditor : EditorToolBase
{
	protected bool IsEditing;

	protected bool IsDragging;

	internal ProgressIndicator ActiveSlider;

	private TextSprite statusText;

	private Sprite[] gridSprites;

	internal List<HitObject2> SelectedObjects;

	/// <summary>
	/// The manager of the beatmap open in the editor, or null before one is loaded.
	/// </summary>
	internal HitObjectManager CurrentItem => Timeline?.Beatmap != null ? Timeline : null;

	protected EditorCurveMode CurveMode;

	internal HitObject2 HoveredObject;

	private double lastClickTime;

	private bool wasClicked;

	protected Vector2 AnchorPosition;

	protected Vector2 DragOrigin;

	internal bool IsDirty;

	private Vector2 lastMousePosition;

	private int clickCount;

	private bool isSnapping;

	private TimelineItem hoveredTimelineItem;

	private bool isResizing;

	protected HitObject2 FirstObject;

	private SliderObject draggedSlider;

	protected bool CanDelete;

	protected bool CanInsert;

	private CurveType curveType = CurveType.PerfectCurve;

	protected readonly Color GhostColor = new Color((byte)255, (byte)255, (byte)255, (byte)20);

	private readonly Color highlightColour = new Color((byte)255, (byte)255, (byte)255, (byte)50);

	internal bool IsVisible = true;

	private bool isPlacingBreak;

	private BreakPeriod activeBreak;

	internal bool IsPinned;

	internal bool IsLocked;

	internal bool IsGrouped;

	internal bool IsOverlapping;

	private bool isCopying;

	internal List<HitObject2> AllObjects;

	internal SliderObject PreviousSlider;

	internal int SelectedIndex;

	protected bool IsPreviewing;

	private bool showGrid = true;

	private TextSprite hintText;

	internal SliderObject NextSlider;

	private Vector2 selectionStart;

	private bool isBoxSelecting;

	private Sprite[] selectionSprites;

	internal static Dictionary<HitSounds, bool> VisibilityMap;

	private RotationSpinner rotationControl;

	private int gridSize;

	private int beatSnap;

	private TextSprite positionText;

	private Vector2 lastGridPosition;

	private PathSegment activeSegment;

	private bool isRotating;

	private bool isScaling;

	private Vector2 rotationCenter;

	private Sprite cursorSprite;

	private InputListener inputListener;

	private TextSprite startTimeText;

	private TextSprite endTimeText;

	internal CollapsibleSection StartHandle;

	internal CollapsibleSection EndHandle;

	protected TextSprite LengthLabel;

	protected CoordinateForm CoordinateDialog;

	protected HitObject2 ReferenceObject;

	private bool isTaikoMode;

	internal HitObjectManager Playfield;

	private TextSprite modeText;

	private List<HitObject2> clipboard = new List<HitObject2>();

	private static readonly Color gridColour = new Color((byte)255, (byte)255, (byte)255, (byte)150);

	private static readonly Color shadowColour = new Color((byte)0, (byte)0, (byte)0, (byte)100);

	private static readonly Color whiteColour = new Color((byte)255, (byte)255, (byte)255, (byte)255);

	private static readonly Color warningColour = new Color((byte)255, (byte)40, (byte)40, (byte)255);

	public SliderEditor(EditorMode2 mode) : base(mode)
	{
		AllObjects = new List<HitObject2>();
		SelectedObjects = new List<HitObject2>();
		isTaikoMode = mode.PlayMode == PlayModes.Taiko;
		KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(OnKeyPressed));
		// -1 means no index is selected.
		SelectedIndex = -1;
	}

	internal enum EditorCurveMode
	{
		None,
		Placing
	}

	internal List<int> SelectedPoints = new List<int>();

	/// <summary>
	/// Circles from the last PlacePolygon, removed when it runs again.
	/// </summary>
	private readonly List<HitObject2> polygonObjects = new List<HitObject2>();

	internal bool HasSelection => SelectedObjects.Count > 0;

	internal List<HitObject2> SelectedHitObject => SelectedObjects;

	internal bool IsSelectingMultiple() => isBoxSelecting;

	internal override void Update()
	{
		if (IsRunning)
			OnUpdate();
	}

	internal override void Deactivate()
	{
		IsRunning = false;
		IsDragging = false;
		// Commits any open record, such as a move started by MouseDown whose drag the cleared
		// IsDragging means MouseUp will no longer finish.
		Editor.ChangeHistory.CommitChange(false, false);
	}

	protected override void OnUpdate()
	{
		RemoveHiddenFromSelection();
	}

	internal override bool HoldsMouse() => IsDragging;

	internal HitObject2 ObjectAt(Vector2 position)
	{
		// FindLast gives the latest object in list order within half a circle size of the point
		// and less than 1000 from the current time; CircleSize 64 means a 32-unit reach.
		return Timeline.HitObjects.FindLast(h => Vector2.Distance(h.BasePosition, position) <= HitObjectManager.CircleSize / 2f && System.Math.Abs(h.StartTime - TimingHelper.CurrentTime) < 1000);
	}

	/// <summary>
	/// A click on an object selects it and starts a move; a click on empty space places a circle.
	/// </summary>
	internal override bool MouseDown()
	{
		if (!IsRunning)
			return false;
		Vector2 position = InputState.gamefieldPosition;
		HitObject2 hit = ObjectAt(position);
		if (hit != null)
		{
			// Without Ctrl a click replaces the selection; with Ctrl it adds to it.
			if (!KeyboardHandler.ControlPressed)
				SelectedObjects.Clear();
			if (!SelectedObjects.Contains(hit))
				SelectedObjects.Add(hit);
			// Positions are recorded before the drag; MouseUp moves the objects and commits this
			// record.
			Editor.ChangeHistory.RecordListAction(fenvivik.GameModes.Edit.Records.ChangeType.HitObject, fenvivik.GameModes.Edit.Records.ActionType.MoveGamefield, SelectedObjects);
			DragOrigin = position;
			IsDragging = true;
			return true;
		}
		// Empty space clears the selection, places a circle at the current time and commits at
		// once.
		SelectedObjects.Clear();
		PlaceCircle(position, TimingHelper.CurrentTime);
		Editor.ChangeHistory.CommitChange(false, false);
		return true;
	}

	internal override bool MouseUp()
	{
		if (!IsDragging)
			return false;
		IsDragging = false;
		// Offset is the whole mouse travel since the press: down at (100, 100) and up at (130, 90)
		// moves every selected object by (30, -10).
		MoveSelection(InputState.gamefieldPosition - DragOrigin, false);
		Editor.ChangeHistory.CommitChange(false, false);
		return true;
	}

	internal HitObject2 PlaceCircle(Vector2 position, int time)
	{
		// The last argument is true only when nothing is selected and the beatmap has no objects
		// yet.
		HitCircle circle = new HitCircle(Timeline, position, time, SelectedObjects.Count == 0 && Timeline.HitObjects.Count == 0);
		Editor.AddHitObject(circle, true, true);
		// Combo numbers are redone after every insert.
		Editor.ReadjustComboNumbering(true);
		return circle;
	}

	/// <summary>
	/// Moves the selection by an offset, or with absolute set puts its first object at the position.
	/// </summary>
	internal void MoveSelection(Vector2 offset, bool absolute)
	{
		if (SelectedObjects.Count == 0)
			return;
		if (absolute)
		{
			Editor.ChangeHistory.RecordListAction(fenvivik.GameModes.Edit.Records.ChangeType.HitObject, fenvivik.GameModes.Edit.Records.ActionType.MoveGamefield, SelectedObjects);
			// Absolute mode turns the target into an offset from the first selected object, so the
			// group keeps its shape: target (256, 192) with the first object at (200, 100) moves
			// all by (56, 92).
			offset -= SelectedObjects[0].BasePosition;
		}
		foreach (HitObject2 h in SelectedObjects)
			h.SetPosition(h.BasePosition + offset, false);
		Timeline.UpdatePositions();
		if (absolute)
			Editor.ChangeHistory.CommitChange(false, false);
	}

	internal void DeleteSelection()
	{
		if (SelectedObjects.Count == 0)
			return;
		Editor.ChangeHistory.BeginChange(fenvivik.GameModes.Edit.Records.ChangeType.HitObject, null);
		// Iterates a copy, so removals that touch SelectedObjects cannot break the loop.
		foreach (HitObject2 h in new List<HitObject2>(SelectedObjects))
			Editor.RemoveHitObject(h, true);
		Editor.ReadjustComboNumbering(true);
		Editor.ChangeHistory.CommitChange(false, false);
	}

	internal bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
	{
		// While the tool is not running every key passes on.
		if (!IsRunning)
			return false;
		switch (key)
		{
		case Microsoft.Xna.Framework.Input.Keys.Delete:
			DeleteSelection();
			return true;
		case Microsoft.Xna.Framework.Input.Keys.X:
			// Only Ctrl together with Left Shift opens the dialog; other X presses pass on.
			if (!KeyboardHandler.ControlPressed || !InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftShift))
				return false;
			// Ctrl+Shift+X types the coordinates of the selection.
			GameBase.Scheduler.Add(() => Editor.ShowDialog(ref CoordinateDialog, new CoordinateForm()), true);
			return true;
		case Microsoft.Xna.Framework.Input.Keys.Escape:
			// Escape is consumed only when there is a selection to clear.
			if (SelectedObjects.Count == 0)
				return false;
			SelectedObjects.Clear();
			return true;
		}
		return false;
	}

	internal void RefreshSelection(bool keep)
	{
		// Drops selected objects no longer on the timeline; keep false also forgets selected
		// slider points.
		SelectedObjects.RemoveAll(h => !Timeline.HitObjects.Contains(h));
		if (!keep)
			SelectedPoints.Clear();
	}

	internal void Refresh()
	{
		RefreshSelection(true);
		Timeline.UpdatePositions();
	}

	internal void RefreshObjects(List<object> objects)
	{
		Refresh();
	}

	/// <summary>
	/// Centre of the selection, or of the playfield when nothing is selected or the centre is asked for.
	/// </summary>
	internal Vector2 GetSelectionCentre(bool playfieldCentre)
	{
		if (playfieldCentre || SelectedObjects.Count == 0)
			return new Vector2(256, 192);
		// The early return above means Count is never zero here; objects at (0, 0) and (100, 50)
		// give (50, 25).
		Vector2 sum = Vector2.Zero;
		foreach (HitObject2 h in SelectedObjects)
			sum += h.BasePosition;
		return sum / SelectedObjects.Count;
	}

	private void Transform(System.Func<Vector2, Vector2> map)
	{
		// Sliders get each control point mapped as well as their position; the timeline is
		// refreshed once after all objects.
		foreach (HitObject2 h in SelectedObjects)
		{
			SliderObject slider = h as SliderObject;
			if (slider != null)
				for (int i = 0; i < slider.ControlPoints.Count; i++)
					slider.ControlPoints[i] = map(slider.ControlPoints[i]);
			h.SetPosition(map(h.BasePosition), false);
		}
		Timeline.UpdatePositions();
	}

	/// <summary>
	/// Rotates the selection by degrees around its centre or the playfield's.
	/// </summary>
	internal void RotateSelection(int degrees, bool selectionCentre)
	{
		// The flag is inverted because GetSelectionCentre's argument asks for the playfield
		// centre.
		Vector2 centre = GetSelectionCentre(!selectionCentre);
		double a = degrees * System.Math.PI / 180.0;
		float cos = (float)System.Math.Cos(a), sin = (float)System.Math.Sin(a);
		// Rotation about centre: 90 degrees around (0, 0) takes (10, 0) to (0, 10).
		Transform(p => centre + new Vector2((p.X - centre.X) * cos - (p.Y - centre.Y) * sin, (p.X - centre.X) * sin + (p.Y - centre.Y) * cos));
	}

	internal void RotateClockwise() => RotateSelection(90, true);

	internal void RotateAntiClockwise() => RotateSelection(-90, true);

	internal void ScaleSelection(Vector2 scale, bool selectionCentre)
	{
		// Without selectionCentre the fixed point is (0, 0), not the playfield centre: scale (2,
		// 2) takes (100, 50) to (200, 100).
		Vector2 centre = selectionCentre ? GetSelectionCentre(false) : Vector2.Zero;
		Transform(p => centre + (p - centre) * scale);
	}

	internal void FlipHorizontal()
	{
		Vector2 centre = GetSelectionCentre(false);
		// Mirrors across the vertical line through the centre: centre x 100 takes x 130 to 70.
		Transform(p => new Vector2(2 * centre.X - p.X, p.Y));
	}

	internal void FlipVertical()
	{
		Vector2 centre = GetSelectionCentre(false);
		// Mirrors across the horizontal line through the centre.
		Transform(p => new Vector2(p.X, 2 * centre.Y - p.Y));
	}

	/// <summary>
	/// Reverses the selection in time: the first object takes the last one's time and so on.
	/// </summary>
	internal void ReverseSelection()
	{
		List<HitObject2> sorted = new List<HitObject2>(SelectedObjects);
		sorted.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
		// Fewer than two objects leave nothing to reverse.
		if (sorted.Count < 2)
			return;
		int first = sorted[0].StartTime, last = sorted[sorted.Count - 1].StartTime;
		// first + last - t maps times 1000, 1500, 3000 to 3000, 2500, 1000; the timeline is then
		// resorted and combos recomputed.
		foreach (HitObject2 h in sorted)
			h.ApplyOffset(first + last - h.StartTime);
		Timeline.Sort(true);
		Timeline.UpdateCombos(false);
	}

	internal void SelectObjects(List<object> objects)
	{
		SelectedObjects.Clear();
		// Entries that are not hit objects are skipped.
		foreach (object o in objects)
			if (o is HitObject2 h)
				SelectedObjects.Add(h);
	}

	internal void SelectPoints(SliderObject slider, List<int> points, int offset)
	{
		SelectedPoints.Clear();
		// Each index is shifted by offset: points 0 and 2 with offset 3 become 3 and 5.
		foreach (int i in points)
			SelectedPoints.Add(i + offset);
	}

	internal void SetCurveMode(EditorCurveMode mode)
	{
		CurveMode = mode;
	}

	/// <summary>
	/// Places the polygon of circles around the playfield centre, replacing the previous one.
	/// </summary>
	internal void PlacePolygon(int vertices, int repeats, float angle, double distance)
	{
		// Circles from the previous call are removed first, so repeated calls replace rather than
		// add.
		foreach (HitObject2 h in polygonObjects)
			Editor.RemoveHitObject(h, true);
		polygonObjects.Clear();
		Vector2 centre = GetSelectionCentre(true);
		int time = TimingHelper.CurrentTime;
		// Circles are half a beat apart, at least 1: beat length 500 gives 250.
		int step = System.Math.Max(1, (int)(TimingHelper.BeatLength() / 2));
		// distance counts half circle sizes: 2 with CircleSize 64 gives a radius of 64.
		double radius = distance * HitObjectManager.CircleSize / 2;
		for (int r = 0; r < repeats; r++)
			for (int i = 0; i < vertices; i++)
			{
				// Vertex i sits at angle + 2πi / vertices; each repeat walks the same points
				// later, so with 4 vertices, repeat 1, vertex 2 is circle 6 at time + 6 * step.
				double a = angle + 2 * System.Math.PI * i / vertices;
				Vector2 position = centre + new Vector2((float)(radius * System.Math.Cos(a)), (float)(radius * System.Math.Sin(a)));
				polygonObjects.Add(PlaceCircle(position, time + (r * vertices + i) * step));
			}
	}

	internal void ClearSelection()
	{
		SelectedObjects.Clear();
		// Forgetting the polygon means the next PlacePolygon leaves these circles in place.
		polygonObjects.Clear();
	}

	internal void RemoveHiddenFromSelection()
	{
		SelectedObjects.RemoveAll(h => h.IsHidden);
	}

	internal void MarkDirty()
	{
		Editor.IsDirty = true;
	}

	internal void SetDefaultSampleSet(int volume, int previewVolume)
	{
		TimingHelper.HitsoundEditVolume.Value = previewVolume;
		foreach (HitObject2 h in SelectedObjects)
			h.SampleName = volume > 0 ? h.SampleName : null;
	}

	internal void SetDefaultSampleSet(string sample, int previewVolume)
	{
		TimingHelper.HitsoundEditVolume.Value = previewVolume;
		foreach (HitObject2 h in SelectedObjects)
			h.SampleName = string.IsNullOrEmpty(sample) ? null : sample;
	}

	static SliderEditor()
	{
		VisibilityMap = new Dictionary<HitSounds, bool>();
		// Every HitSounds value starts visible.
		foreach (HitSounds sound in System.Enum.GetValues(typeof(HitSounds)))
			VisibilityMap[sound] = true;
	}
}
