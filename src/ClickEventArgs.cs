using System;

/// <summary>
/// Click event data: a dialog action and the click position in System.Drawing coordinates.
/// </summary>
internal sealed class ClickEventArgs : EventArgs
{
    internal DialogAction action;
    internal readonly System.Drawing.Point position;
    internal ClickEventArgs(DialogAction action, System.Drawing.Point position)
    {
        this.action = action;
        this.position = position;
    }

    /// <summary>
    /// The hit-test answer; a handler may replace it.
    /// </summary>
    internal DialogAction HitResult
    {
        get => action;
        set => action = value;
    }
}
