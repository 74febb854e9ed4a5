/*
 * A 244 by 30 row holding one accent-coloured icon at half scale, with its Velocity set to the
 * row's centre, 122 by 15.
 */
using Microsoft.Xna.Framework;
using fenvivik_common.Helpers;
internal sealed class IconRow : DisposableNode
{
    public override void Dispose()
    {
        // Disposal also releases the icon after the base node.
        base.Dispose();
        icon.Dispose();
    }
    private Sprite icon;
    public IconRow()
    {
        SetSize(new Vector2(244f, 30f));
        icon = ProgressLabel.AddLabel(SkinResources.GetAccentColour());
        icon.Field = SpriteType.Back;
        icon.Size = new Vector2(0.5f, 0.5f);
        icon.Velocity = new Vector2(GetSize().X / 2f, GetSize().Y / 2f);
        Sprite.Add(icon);
    }
}
