/// <summary>
/// A fade overlay with a looked-up title that holds two text boxes, a check box, a collapsible
/// section and a list of sprites; on disposal it releases the title box before the base overlay.
/// </summary>
internal sealed class ResultsPanel : FadeOverlay
{
    private TextBox2 titleBox;

    private TextBox2 artistBox;

    private CheckBox2 checkBox;

    private CollapsibleSection section;

    private System.Collections.Generic.List<Sprite> sprites = new System.Collections.Generic.List<Sprite>();

    internal ResultsPanel() : base(StringTable.Lookup(1402530510), true)
    {
    }

    protected override void Dispose(bool disposing)
    {
        titleBox.Dispose();
        base.Dispose(disposing);
    }
}
