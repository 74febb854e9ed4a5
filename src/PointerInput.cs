internal sealed class PointerInput : IStateProvider, IMouseSource
{
    private bool isActive;
    private Microsoft.Xna.Framework.Point lastPosition;
    /// <summary>
    /// Starts at one, which means no scaling.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 scale = Microsoft.Xna.Framework.Vector2.One;
}
