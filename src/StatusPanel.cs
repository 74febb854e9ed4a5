/// <summary>
/// A SliderEditor that adds nothing of its own and is built from the given editor mode.
/// </summary>
internal sealed class StatusPanel : SliderEditor
{
    public StatusPanel(EditorMode2 mode)
        : base(mode)
    {
    }
}
