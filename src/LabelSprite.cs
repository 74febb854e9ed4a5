/*
 * A node that adds a 20-high row holding a centred, clickable text label 244 wide at y = 10. The
 * label starts hidden, the node gets a tooltip, and a click highlights the label.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class LabelSprite : DisposableNode
{
    private TextSprite label;

    public LabelSprite(string text)
    {
        int height = 20;
        label = new TextSprite(text, 12f, new Vector2(0f, height / 2), new Vector2(244f, 0f), 1f, true, Color.White, true);
        label.Alignment = DrawLayer.Centre;
        label.IsClickable = true;
        label.AddClickHandler(new EventHandler(OnLabelClicked));
        label.IsHidden = true;
        Sprite.Add(label);
        SetSize(GetSize() + new Vector2(0f, height));
        SetTooltip(StringTable.Lookup(1402485540));
    }

    private void OnLabelClicked(object sender, EventArgs e)
    {
        label.SetHighlighted(true);
    }
}
