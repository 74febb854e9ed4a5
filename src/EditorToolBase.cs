/// <summary>
/// Base class for editor tools. It keeps handles to the editor's tracker and change history, and
/// builds its own sprite manager.
/// </summary>
internal abstract class EditorToolBase
{
    internal EditorToolBase(EditorMode2 managerRef)
    {
        Editor = managerRef;
        Timeline = managerRef.Tracker;
        // Every tool gets its own SpriteManager2 rather than sharing the editor's.
        Clock = new SpriteManager2(true);
        Changes = managerRef.ChangeHistory;
        Selection = null;
    }
    internal abstract void __n87bf33e93fee642e3bbfe620();
    internal abstract void Deactivate();
    protected abstract void OnUpdate();
    internal EditorMode2 Editor;
    internal HitObjectManager Timeline;
    internal SpriteManager2 Clock;
    internal fenvivik.GameModes.Edit.Records.ChangeManager Changes;
    internal ThemedElement Selection;
    internal bool IsRunning;
    private bool enabled = true;
}
