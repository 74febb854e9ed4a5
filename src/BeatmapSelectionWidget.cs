/*
 * A clickable label for one selectable name. It builds a single text sprite, swaps the sprite's
 * colour between muted and active on hover, and on click records itself as the menu's current
 * item.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class BeatmapSelectionWidget
{
    private TextBox2 searchBox;
    private TextSprite titleText;
    private TextSprite artistText;
    private TextSprite creatorText;
    private TextSprite versionText;
    private TextSprite infoText;
    private bool changed;
    private string text;
    private string lastText;
    internal List<Sprite> Items;
    internal int SelectedIndex;
    internal bool IsVisible;
    private bool hovered;
    private Vector2 position;
    /// <summary>
    /// The title is offset from position; position is still zero when Initialise runs, so the label
    /// starts at (280, 2).
    /// </summary>
    private Vector2 padding = new Vector2(280f, 2f);

    internal BeatmapSelectionWidget(string text)
    {
        Initialise(text);
    }

    internal static Color MutedColour = new Color(150, 150, 150);
    internal static Color ActiveColour = new Color(255, 255, 255);

    /// <summary>
    /// The widget shows one name (a collection or location); a click makes it the menu's current item.
    /// </summary>
    private void Initialise(string text)
    {
        this.text = text;
        lastText = text;
        Items = new List<Sprite>();
        titleText = new TextSprite(text, 14f, position + padding, Vector2.Zero, 0.95f, true, MutedColour, false);
        titleText.IsClickable = true;
        titleText.AddClickHandler((s, e) => SelectionMenu.currentItem = this);
        titleText.AddHoverHandler((s, e) => { hovered = true; titleText.SetTextColour(ActiveColour); });
        titleText.AddHoverLostHandler((s, e) => { hovered = false; titleText.SetTextColour(MutedColour); });
        // Items holds the sprites to draw; here that is only the title.
        Items.Add(titleText);
        IsVisible = true;
    }

    /// <summary>
    /// Returns the shown name, so the widget prints as its label.
    /// </summary>
    public override string ToString() => text;
}
