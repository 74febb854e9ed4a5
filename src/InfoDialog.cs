using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed class InfoDialog : DisposableNode
{
    private Sprite icon;
    public TextSprite titleText;

    /// <summary>
    /// The localised text becomes the title and its first line. The raw key's text is added again
    /// after the other lines.
    /// </summary>
    public InfoDialog(FenvivikString title, IEnumerable<string> lines = null)
        : this(LocalisationManager.GetString(title), lines)
    {
        AddLine(title.ToString());
    }

    public InfoDialog(string title, IEnumerable<string> lines = null)
    {
        // The heading is shown in upper case, while the first line repeats the title as given.
        titleText = new TextSprite(title.ToUpper(), 12f, new Vector2(10f, 0f), 1f, true, Color.White);
        titleText.SetBold(true);
        Sprite.Add((Drawable2)titleText);
        // Leaves 14 pixels below the heading before the first line.
        AddSpacing(new Vector2(0f, 14f));
        AddLine(title);
        if (lines != null)
        {
            foreach (string line in lines)
                AddLine(line);
        }
    }
}
