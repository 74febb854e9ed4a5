using System.Collections.Generic;

internal sealed class TimingEditor : EditorToolBase
{
    private bool initialised;
    /// <summary>
    /// -1 means no timing point is selected.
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
    /// <summary>
    /// Sprites drawn for each timing point, so a point's visuals can be found and removed together.
    /// </summary>
    private Dictionary<TimingPoint, List<Drawable2>> pointSprites = new Dictionary<TimingPoint, List<Drawable2>>();
    private bool needsRefresh;
    private SpriteManager2 spriteManager;

    internal TimingEditor(EditorMode2 mode) : base(mode)
    {
        spriteManager = new SpriteManager2();
        TimingPoints = new List<TimingPoint>();
    }
}
