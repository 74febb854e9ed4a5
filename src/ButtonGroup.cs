/*
 * A truncated label that works as a checkbox: a clickable box image from the game's own skin,
 * drawn light grey and shifted by (70, 12), switches between light grey and white on each click
 * and passes the click on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;

internal sealed class ButtonGroup : TruncatedLabel
{
    internal ButtonGroup(Vector2 position, float depth, bool alwaysDraw, bool enabled)
        : base(null, null, position, depth, alwaysDraw, enabled, new Transformation(Color.LightGray, Color.White, 0, 200), 1f)
    {
        Sprite.SetTexture(TextureLoader.Load(StringTable.Lookup(1402560571), SkinSource.Fenvivik, (TextureAtlas)null));
        Sprite.Tint = Color.LightGray;
        Sprite.DrawOffset = new Vector2(70f, 12f);
        Sprite.IsClickable = true;
        Sprite.AddClickHandler(new System.EventHandler(OnSpriteClicked));
    }

    // A click toggles the box: white while checked; the label's click handlers hear of it.
    private void OnSpriteClicked(object sender, System.EventArgs e)
    {
        isSelected = !isSelected;
        Sprite.Tint = isSelected ? Color.White : Color.LightGray;
        // Passed on after the tint has changed, so handlers see the new state.
        OnClick(sender, e);
    }
}
