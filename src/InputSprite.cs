using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class InputSprite : SelectableGroup
{
    protected TruncatedLabel Label;
    private TruncatedLabel valueLabel;
    private float dragOffset;
    private int dragStart;
    private int dragValue;

    internal InputSprite(SpriteManager2 spriteManager, int index, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : base(spriteManager, index, position, depth, alwaysDraw, colour, 0, false)
    {
        // Mouse down and up are both registered at medium priority, so drag handling needs both
        // handlers.
        InputState.RegisterHandler(GameState.MouseDown, new fenvivik.Input.InputHandlerDelegate(OnMouseDown), MatrixElement.Medium, InputMode.Mouse);
        InputState.RegisterHandler(GameState.MouseUp, new fenvivik.Input.InputHandlerDelegate(OnMouseUp), MatrixElement.Medium, InputMode.Mouse);
    }
}
