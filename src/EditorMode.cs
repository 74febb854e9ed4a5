/// <summary>
/// How the editor's options form opens: on its first tab, or on the assistant tab.
/// </summary>
internal enum EditorMode
{
    General,
    AssistantJoin
}
