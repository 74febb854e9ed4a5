/*
 * An editor tool whose per-frame work is rebuilding its list of visible timeline items from the
 * canvas markers. The rebuild happens only when a refresh has been flagged, and
 * ChangeWorkingObject and Activate raise that flag. Update forwards to OnUpdate only while the
 * tool is running. Deactivate stops the tool, hides the side panel and commits the editor's
 * pending history change.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class EditorComposer : EditorToolBase
{
    private TextSprite titleText;
    private TextSprite infoText;
    private TextSprite statusText;
    private SpriteManager2 spriteManager;
    private CheckBox2 checkBox1;
    private CheckBox2 checkBox2;
    private CheckBox2 checkBox3;
    private CheckBox2 checkBox4;
    private CheckBox2 checkBox5;
    private CheckBox2 checkBox6;
    private CheckBox2 checkBox7;
    private CheckBox2 checkBox8;
    private CheckBox2 checkBox9;
    private CheckBox2 checkBox10;
    private CheckBox2 checkBox11;
    private CheckBox2 checkBox12;
    private CheckBox2 checkBox13;
    private CheckBox2 checkBox14;
    private CheckBox2 checkBox15;
    private CheckBox2 checkBox16;
    private CheckBox2 checkBox17;
    private CheckBox2 checkBox18;
    private CheckBox2 checkBox19;
    private bool dragging;
    private bool changed;
    private EasingType easing;
    private Anchor anchor;
    internal TransformType CurrentFrame;
    private TransformType previousFrame;
    private Vector2 dragStart;
    private Vector2 dragOffset;
    private float startValue;
    private float endValue;
    private Overlay overlay;
    private TimelineItem hoverItem;
    private bool selecting;
    private Vector2 selectionStart;
    internal TimelineItem ActiveObject;
    private TimelineItem lastObject;
    private List<Transformation> transformations;
    internal int ObjectIndex;
    private int lastIndex;
    public bool IsEditable;
    private List<TimelineItem> selectedItems;
    private int scrollOffset;
    private TextSprite timeText;
    private TextSprite layerText;
    private TimelineItem dragItem;
    private ProgressIndicator progress;
    private float zoom;
    private Sprite previewSprite;
    private Vector2 previewPosition;
    private bool previewVisible;
    private List<TimelineItem> visibleItems = new List<TimelineItem>();
    /// <summary>
    /// The side panel is 66 wide, sits flush with the right edge of the window as wide as it is
    /// when the tool is constructed, starts 80 down, is 290 tall and starts hidden.
    /// </summary>
    private SlidingPanel sidePanel = new SlidingPanel(new Rectangle(GameBase.Window.GetWidth() - 66, 80, 66, 290), Vector2.Zero, true, 0f, MatrixElement.Vertical) { Visible = false };
    private readonly Dictionary<TimelineItem, TextSprite> itemLabels = new Dictionary<TimelineItem, TextSprite>();
    internal bool IsInitialised = true;

    public EditorComposer(EditorMode2 editor) : base(editor)
    {
    }

    internal TimelineItem WorkingStoryboardObject;

    internal bool objectListNeedsRefresh;

    /// <summary>
    /// With scroll set, the item also becomes hoverItem; otherwise hoverItem keeps its value. The
    /// list is rebuilt on the next update.
    /// </summary>
    internal void ChangeWorkingObject(TimelineItem item, bool scroll)
    {
        ActiveObject = item;
        hoverItem = scroll ? item : hoverItem;
        objectListNeedsRefresh = true;
    }

    internal override void Update()
    {
        if (IsRunning)
            OnUpdate();
    }

    internal override void Deactivate()
    {
        IsRunning = false;
        sidePanel.Visible = false;
        Editor.ChangeHistory.CommitChange(false, false);
    }

    protected override void OnUpdate()
    {
        if (objectListNeedsRefresh)
        {
            // The list is cleared first, so with no canvas it ends empty rather than stale.
            visibleItems.Clear();
            if (Editor.Canvas != null)
                visibleItems.AddRange(Editor.Canvas.Markers);
            objectListNeedsRefresh = false;
        }
    }

    internal override void Activate()
    {
        base.Activate();
        sidePanel.Visible = true;
        // Forces a rebuild on the first update after activation.
        objectListNeedsRefresh = true;
    }
}
