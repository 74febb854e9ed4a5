using Microsoft.Xna.Framework;

/// <summary>
/// The search box of a list: a text box sized in characters whose text filters the list it belongs to.
/// </summary>
internal sealed class BeatmapListView : TextBox2
{
    internal BeatmapListView(int textSize, Vector2 position, int columns, DrawLayer alignment)
        : base(string.Empty, textSize, position, columns * textSize * 0.6f, 1f, false)
    {
        Frame.Alignment = alignment;
    }

    internal bool HasFocus() => IsFocused;

    /// <summary>
    /// False keeps the box focused after Enter, so typing goes on filtering.
    /// </summary>
    internal void SetHideOnComplete(bool hide) => IsOpen = !hide;
}
