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

    /// <summary>
    /// Called once after the editor has made its tools.
    /// </summary>
    internal virtual void __nbe213b7e29608fa653d05393()
    {
        IsRunning = false;
    }

    /// <summary>
    /// Called when the editor closes.
    /// </summary>
    internal virtual void __n3765e58740f1ddc45888c452()
    {
        IsRunning = false;
        Clock.Dispose();
    }

    internal void __n18adeb4386a5d44ecdb89b6a()
    {
        Deactivate();
    }

    /// <summary>
    /// True while the tool holds the mouse, so the editor's own layers take no input.
    /// </summary>
    internal virtual bool __n6836d47ea7252bca03aebd9c()
    {
        return false;
    }

    internal virtual void __nf942738f800a3fef22254bb1()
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
