/// <summary>
/// SliderEditor subclass that passes its editor mode to the base unchanged.
/// </summary>
internal sealed class ModePlayfield : SliderEditor
{
    public ModePlayfield(EditorMode2 mode) : base(mode)
    {
    }
}
