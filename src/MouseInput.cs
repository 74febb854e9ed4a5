/*
 * Turns touch events into a mouse source. The touch hook updates the touch state and queues the
 * primary finger's positions under a lock on the queue. Process takes the queued positions under
 * the same lock and moves the cursor to the last one. Button states are read straight from the
 * fields, so they may change between Process calls.
 */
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
    private int primaryTouch = -1;
    private List<Vector2> pendingPositions = new List<Vector2>();
    private List<Vector2> processedPositions = new List<Vector2>();
    private bool isEnabled = true;

    /// <summary>
    /// Touch drives the cursor: the first finger down is the cursor and the left button, a second
    /// finger down presses the right button.
    /// </summary>
    internal MouseInput()
    {
        AttachHooks(null, null, onTouch);
    }

    private void onTouch(fenvivik.Input.Handlers.RawTouchInput e)
    {
        lock (pendingPositions)
        {
            bool primary = e.TouchId == primaryTouch;
            // Lifting the primary finger releases left and frees the slot without promoting
            // another finger. Lifting any other finger releases right only when fewer than two
            // touches remain: with three down, lifting one keeps right pressed.
            if (e.Up)
            {
                touchPositions.Remove(e.TouchId);
                activeTouches.Remove(e.TouchId);
                if (primary)
                {
                    primaryTouch = -1;
                    leftButton = ButtonState.Released;
                }
                else if (activeTouches.Count < 2)
                    rightButton = ButtonState.Released;
            }
            else
            {
                touchPositions[e.TouchId] = e.Position;
                // Only a new finger counts as a press; the events of a finger already known just
                // update its position.
                if (e.Down && !activeTouches.Contains(e.TouchId))
                {
                    activeTouches.Add(e.TouchId);
                    if (primaryTouch == -1)
                    {
                        primaryTouch = e.TouchId;
                        primary = true;
                        leftButton = ButtonState.Pressed;
                    }
                    else
                        rightButton = ButtonState.Pressed;
                }
            }
            // Only the primary finger moves the cursor, including its lift position.
            if (primary)
                pendingPositions.Add(e.Position);
        }
    }

    internal override void Process()
    {
        lock (pendingPositions)
        {
            processedPositions.Clear();
            processedPositions.AddRange(pendingPositions);
            pendingPositions.Clear();
        }
        if (processedPositions.Count > 0)
            SetPosition(processedPositions[processedPositions.Count - 1]);
    }

    internal override bool IsRunning() => isEnabled;
    /// <summary>
    /// Complete only in a frame in which Process received positions.
    /// </summary>
    internal override bool IsComplete() => isEnabled && processedPositions.Count > 0;
    internal override void SetActive(bool active) => isCaptured = active;
    internal override int GetProgress() => activeTouches.Count;

    public void SetPosition(Vector2 position) => lastPoint = new System.Drawing.Point((int)position.X, (int)position.Y);
    public Vector2 GetPosition() => new Vector2(lastPoint.X, lastPoint.Y);
    public ButtonState? GetLeftButton() => leftButton;
    public ButtonState? GetRightButton() => rightButton;
    public ButtonState? GetMiddleButton() => null;
    public ButtonState? GetXButton1() => null;
    public ButtonState? GetXButton2() => null;
}
