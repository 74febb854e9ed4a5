using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameModes.Edit.Forms;
using fenvivik_common;

internal partial class SliderEditor : EditorToolBase
{
	protected bool IsEditing;

	protected bool IsDragging;

	internal ProgressIndicator ActiveSlider;

	private TextSprite statusText;

	private Sprite[] gridSprites;

	internal List<HitObject2> SelectedObjects;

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

	/// <summary>
	/// Alpha 20 of 255 draws ghosted objects almost transparent.
	/// </summary>
	protected readonly Color GhostColor = new Color((byte)255, (byte)255, (byte)255, (byte)20);

	/// <summary>
	/// Alpha 50 highlight is a little stronger than the ghost colour.
	/// </summary>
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

	/// <summary>
	/// Object lists start empty and SelectedIndex is -1, meaning nothing is selected.
	/// </summary>
	public SliderEditor(EditorMode2 mode) : base(mode)
	{
		AllObjects = new List<HitObject2>();
		SelectedObjects = new List<HitObject2>();
		// Taiko mode is fixed at construction; changing the editor's mode later does not update
		// it.
		isTaikoMode = mode.PlayMode == PlayModes.Taiko;
		// The key filter is added here and holds a reference to this editor for as long as it
		// stays registered.
		KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(OnKeyPressed));
		SelectedIndex = -1;
	}
}
