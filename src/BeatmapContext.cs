/// <summary>
/// Holds editor-related state built once from an EditorMode2: the editor itself, its Canvas, and
/// its Tracker cast with `as`, which leaves timeline null when the tracker is not a
/// SelectableTimeline. The constructor also creates empty string-keyed maps for text, numeric and
/// flag values and for changed flags, empty lists of time-ordered items and of lines, and a
/// ten-slot hit-object array; the public bools start false.
/// </summary>
internal sealed class BeatmapContext
{
    private EditorMode2 editor;

    private SelectableTimeline timeline;

    private Overlay overlay;

    internal bool IsLoaded;

    internal bool HasStoryboard;

    internal bool HasVideo;

    internal bool IsRanked;

    internal bool IsDirty;

    private System.Collections.Generic.Dictionary<string, string> textValues;

    private System.Collections.Generic.Dictionary<string, double> numericValues;

    private System.Collections.Generic.Dictionary<string, bool> flagValues;

    private System.Collections.Generic.Dictionary<string, bool> changedFlags;

    private System.Collections.Generic.List<TimeOrderedItem> timedItems;

    private HitObjectBase2[] hitObjects;

    private System.Collections.Generic.List<string> lines;

    private string sectionName = string.Empty;

    private string lastLine = string.Empty;

    private int version = 1;
    internal BeatmapContext(EditorMode2 editor)
    {
        this.editor = editor;
        this.timeline = (object)editor.Tracker as SelectableTimeline;
        this.overlay = editor.Canvas;
        this.textValues = new System.Collections.Generic.Dictionary<string, string>();
        this.numericValues = new System.Collections.Generic.Dictionary<string, double>();
        this.flagValues = new System.Collections.Generic.Dictionary<string, bool>();
        this.changedFlags = new System.Collections.Generic.Dictionary<string, bool>();
        this.timedItems = new System.Collections.Generic.List<TimeOrderedItem>();
        this.lines = new System.Collections.Generic.List<string>();
        this.hitObjects = new HitObjectBase2[10];
    }

    private sealed class CounterHolder
    {
        public int Count;
    }
}
