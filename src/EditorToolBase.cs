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
    internal abstract void Update();
    internal abstract void Deactivate();
    protected abstract void OnUpdate();
    internal EditorMode2 Editor;
    internal HitObjectManager Timeline;
    internal SpriteManager2 Clock;
    internal fenvivik.GameModes.Edit.Records.ChangeManager Changes;
    internal ThemedElement Selection;
    internal bool IsRunning;
    private bool enabled = true;

    /// <summary>
    /// Called once after the editor has made its tools.
    /// </summary>
    internal virtual void Initialize()
    {
        IsRunning = false;
    }

    /// <summary>
    /// Called when the editor closes.
    /// </summary>
    internal virtual void Close()
    {
        IsRunning = false;
        Clock.Dispose();
    }

    internal void Leave()
    {
        Deactivate();
    }

    /// <summary>
    /// True while the tool holds the mouse, so the editor's own layers take no input.
    /// </summary>
    internal virtual bool HoldsMouse()
    {
        return false;
    }

    internal virtual void Draw()
    {
        if (IsRunning)
            Clock.Draw();
    }

    internal virtual void Activate()
    {
        IsRunning = enabled;
    }

    internal virtual bool MouseDown()
    {
        return false;
    }

    internal virtual bool MouseUp()
    {
        return false;
    }
}
