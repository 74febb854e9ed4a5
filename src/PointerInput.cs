/// <summary>
/// Turns raw pen or tablet input into a mouse source. The hook callback onPointer ignores pointer
/// 0, stores the position times scale as whole-number coordinates, maps contact to the left button
/// and sets a flag. Process moves that flag into complete and clears it, so IsComplete and
/// GetProgress report whether any pointer event arrived since the previous Process. Scale starts at
/// one. Only the left button is reported; the others return null. IsRunning follows whether the
/// shared hooks are installed.
/// </summary>
internal sealed class PointerInput : IStateProvider, IMouseSource
{
    private bool isActive;
    private Microsoft.Xna.Framework.Point lastPosition;
    private Microsoft.Xna.Framework.Vector2 scale = Microsoft.Xna.Framework.Vector2.One;

    private bool updated;
    private bool complete;
    private Microsoft.Xna.Framework.Input.ButtonState contact;

    /// <summary>
    /// A pen or tablet: its tip in contact is the left button. Pointer 0 is the mouse, not this.
    /// </summary>
    internal PointerInput()
    {
        SingleInstanceBase.AttachHooks(null, onPointer, null);
    }

    private void onPointer(fenvivik.Input.Handlers.RawPointerInput e)
    {
        if (e.PointerId == 0)
            return;
        SetPosition(e.Position * scale);
        contact = e.InContact ? Microsoft.Xna.Framework.Input.ButtonState.Pressed : Microsoft.Xna.Framework.Input.ButtonState.Released;
        updated = true;
    }

    internal override void Process()
    {
        complete = updated;
        updated = false;
    }

    internal override bool IsRunning() => SingleInstanceBase.HooksInstalled;
    internal override bool IsComplete() => complete;
    internal override void SetActive(bool active) => isActive = active;
    internal override int GetProgress() => complete ? 1 : 0;

    public void SetPosition(Microsoft.Xna.Framework.Vector2 position) => lastPosition = new Microsoft.Xna.Framework.Point((int)position.X, (int)position.Y);
    public Microsoft.Xna.Framework.Vector2 GetPosition() => new Microsoft.Xna.Framework.Vector2(lastPosition.X, lastPosition.Y);
    public Microsoft.Xna.Framework.Input.ButtonState? GetLeftButton() => contact;
    public Microsoft.Xna.Framework.Input.ButtonState? GetRightButton() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetMiddleButton() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetXButton1() => null;
    public Microsoft.Xna.Framework.Input.ButtonState? GetXButton2() => null;
}
