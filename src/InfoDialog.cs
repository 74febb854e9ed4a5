/*
 * Builds a vertical text block: a bold uppercase title, then wrapped lines stacked one below
 * another, each growing the node's size by its measured height.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed class InfoDialog : DisposableNode
{
    private Sprite icon;
    public TextSprite titleText;

    public InfoDialog(FenvivikString title, IEnumerable<string> lines = null)
        : this(LocalisationManager.GetString(title), lines)
    {
        // Runs after the chained constructor, so the title's own text is added last, below all the
        // lines.
        AddLine(title.ToString());
    }

    public InfoDialog(string title, IEnumerable<string> lines = null)
    {
        titleText = new TextSprite(title.ToUpper(), 12f, new Vector2(10f, 0f), 1f, true, Color.White);
        titleText.SetBold(true);
        Sprite.Add((Drawable2)titleText);
        AddSpacing(new Vector2(0f, 14f));
        // The title is repeated as the first body line, in its original case.
        AddLine(title);
        if (lines != null)
        {
            foreach (string line in lines)
                AddLine(line);
        }
    }

    // Each line is wrapped to the row width below the content so far, growing the row.
    internal void AddLine(string text)
    {
        // Placed at the current height and wrapped to 234 units wide; a line measuring 12 high
        // moves the next line down by 12.
        TextSprite line = new TextSprite(text, 10f, new Vector2(10f, GetSize().Y), new Vector2(234f, 0f), 1f, true, Color.White, false);
        Sprite.Add((Drawable2)line);
        AddSpacing(new Vector2(0f, line.MeasureText().Y));
    }

    internal void AddSpacing(Vector2 spacing)
    {
        SetSize(GetSize() + spacing);
    }
}
