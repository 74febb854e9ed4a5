using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed class MouseInput : SingleInstanceBase, IMouseSource
{
    private bool isCaptured;
    private System.Drawing.Point lastPoint;
    private ButtonState leftButton;
    private ButtonState rightButton;
    internal Dictionary<int, Vector2> touchPositions = new Dictionary<int, Vector2>();
    private List<int> activeTouches = new List<int>();
    /// <summary>
    /// -1 means no primary touch is being tracked.
    /// </summary>
    private int primaryTouch = -1;
    private List<Vector2> pendingPositions = new List<Vector2>();
    private List<Vector2> processedPositions = new List<Vector2>();
    private bool isEnabled = true;
}
