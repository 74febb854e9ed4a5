/*
 * A clickable button sprite with a shortened, bold, centred text label on top, both kept in
 * children. Text longer than the limit is cut and given a suffix. A label with no text is not
 * clickable and is tinted dark red. Clicks are forwarded to the registered handlers with the label
 * as sender, and hovering highlights the text.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Skinning;

internal partial class TruncatedLabel
{
    internal Sprite Sprite;
    internal TextSprite TextLabel;
    internal object Target;
    internal bool isSelected;
    private EventHandler clicked;
    internal List<Sprite> children = new List<Sprite>();

    internal TruncatedLabel(string text, object target, Vector2 position, float depth, bool flip, bool anySkin, Transformation hoverEffect, float scale = 1f)
    {
        Sprite = new Sprite(anySkin ? TextureLoader.Load(StringTable.Lookup(1402560536), SkinSource.All, null) : TextureLoader.Load(StringTable.Lookup(1402560536), SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, true, hoverEffect.StartColour, null);

        if (flip)
            Sprite.SetFlipVertical(true);

        Sprite.HoverEffect = hoverEffect;
        Sprite.AddHoverHandler(OnSpriteHover);
        Sprite.HitboxSize = new Vector2(70f, 12f);
        Sprite.Parent = this;

        // Without a target, the label itself is the target.
        Target = target ?? this;

        // The character limit shrinks as scale grows: scale 1 allows 13 characters, scale 0.8
        // allows 16 and scale 2 allows 6.
        int maxLength = (int)(13f / scale);

        if (!string.IsNullOrEmpty(text))
        {
            text = text.Length > maxLength ? text.Remove(maxLength) + StringTable.Lookup(1402560516) : text;
            Sprite.IsClickable = true;
            Sprite.AddClickHandler(OnClick);
        }
        else
        {
            Sprite.Tint = new Color(160, 8, 42);
        }

        TextLabel = new TextSprite(text, 12f * scale, position, new Vector2(82f, 12f) * scale, depth + 0.0001f, true, Color.White, false);
        TextLabel.SetBold(true);
        TextLabel.SetShadow(true);
        TextLabel.Origin = Anchor.Centre;
        TextLabel.Alignment = DrawLayer.Centre;

        children.Add(Sprite);
        children.Add(TextLabel);
    }

    internal void AddClickHandler(EventHandler handler)
    {
        clicked += handler;
    }

    protected void OnClick(object sender, EventArgs e)
    {
        if (clicked != null)
            clicked(this, e);
    }

    /// <summary>
    /// The text is drawn highlighted while the pointer is over the label.
    /// </summary>
    private void OnSpriteHover(object sender, EventArgs e)
    {
        TextLabel.SetHighlighted(true);
        // The hover-lost handler is added on each hover and removed when the hover ends, so only
        // one is registered at a time.
        Sprite.AddHoverLostHandler(OnSpriteHoverLost);
    }

    private void OnSpriteHoverLost(object sender, EventArgs e)
    {
        TextLabel.SetHighlighted(false);
        Sprite.OnHoverLost -= OnSpriteHoverLost;
    }
}
