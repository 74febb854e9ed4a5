/*
 * A slider editor subclass whose constructor only passes the editor mode on; its fields hold grid,
 * note and overlay sprite managers, drag, selection and hover state, and the sample points.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

internal sealed class ResultsScreen3 : SliderEditor
{
    private int selectedColumn;
    private int scrollOffset;
    private Vector2 dragStart;
    private Vector2 dragEnd;
    private Sprite background;
    internal TextSprite Header;
    private Sprite selectionBox;
    private Sprite cursorLine;
    private ManiaStage stage;
    private SpriteManager2 gridSprites;
    private SpriteManager2 noteSprites;
    private SpriteManager2 overlaySprites;
    private int lastClickTime;
    private int dragColumn;
    private HoldNote2 holdingNote;
    private HitObject2 hoveredObject;
    private float zoom;
    private int beatSnap;
    private List<PlaybackPoint> samplePoints;
    private List<PlaybackPoint> selectedSamplePoints;
    private HitCircle[] columnCircles;
    private float scrollSpeed;
    protected PlaybackPoint current;
    private bool isDragging;
    internal bool IsLoaded;
    private int dragStartTime;
    private int dragEndTime;
    private bool snapEnabled;
    private float lastScroll;
    /// <summary>
    /// Layout defaults: an 80-high header, a 160-wide panel (also kept as a float), a column offset
    /// of 66, a 458-high field and a maxColumns of 7.
    /// </summary>
    private int headerHeight = 80;
    private int panelWidth = 160;
    private float panelWidthF = 160f;
    private int columnOffset = 66;
    private int fieldHeight = 458;
    private int maxColumns = 7;
    /// <summary>
    /// These indices and times start at -1, below any valid value.
    /// </summary>
    private int hoverColumn = -1;
    private float hoverTime = -1f;
    private int pressedKeyColumn = -1;
    private int selectionStart = -1;
    private int selectionEnd = -1;
    private int lastPlayedIndex = -1;

    public ResultsScreen3(EditorMode2 mode) : base(mode)
    {
    }
}
