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

    /// <summary>
    /// A press on the label starts a drag from the pointer's x.
    /// </summary>
    private bool OnMouseDown(object sender, System.EventArgs e)
    {
        if (Label == null || !Label.Sprite.IsHovered())
            return false;
        dragStart = InputState.mousePosition.X;
        dragValue = 1;
        return true;
    }

    /// <summary>
    /// Ends the drag; a release within 5 px of the press counts as a click and toggles the selection.
    /// </summary>
    private bool OnMouseUp(object sender, System.EventArgs e)
    {
        if (dragValue == 0)
            return false;
        dragValue = 0;
        dragOffset = InputState.mousePosition.X - dragStart;
        if (System.Math.Abs(dragOffset) <= 5)
            Selected = !Selected;
        return true;
    }
}
