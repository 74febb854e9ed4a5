/// <summary>
/// Skin state that the editor keeps while it is open.
/// </summary>
internal sealed class EditorSkinState
{
}
