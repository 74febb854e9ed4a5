/*
 * Builds the sprites for one toolbar row from a localised label: a clickable background strip that
 * runs the given click handler, a thin accent bar at its right edge, an icon chosen from the
 * label's kind, and the label text, all collected in Items. Hover fades the strip and accent in
 * and turns the icon white. Losing hover fades them back unless the row is selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class PlayerToolbar
{
    internal LocalisedLabel Owner;
    private Sprite background;
    private Sprite accent;
    private GlyphSprite icon;
    private TextSprite label;
    private bool selected;
    internal List<Sprite> Items = new List<Sprite>();

    public PlayerToolbar(LocalisedLabel m, EventHandler e)
    {
        Owner = m;

        //general
        background = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, Vector2.Zero, 0.1f, true, new Color(8, 8, 8, 191), null);
        // The strip rests at 0.01, not 0, and losing hover fades it back to that same value.
        background.Opacity = 0.01f;
        background.Scale = 1.6f;
        background.Size = new Vector2(140f, 40f);
        background.IsClickable = true;
        background.OnClick += e;
        background.IsHidden = true;
        background.OnHover += OnBackgroundHover;
        background.OnHoverLost += OnBackgroundHoverLost;
        background.Parent = Owner;
        Items.Add(background);

        accent = new Sprite(GameBase.WhitePixel, SpriteType.TopRight, Anchor.TopRight, Origin2.Game, Vector2.Zero, 0.11f, true, SkinResources.PrimaryAccentColor, null);
        accent.Opacity = 0;
        accent.Scale = 1.6f;
        accent.Size = new Vector2(4, 40);
        Items.Add(accent);

        // The icon is the label's Kind cast to IconType, so its numeric value picks the glyph.
        icon = new GlyphSprite((IconType)m.Kind, 18f, new Vector2(20f, 20f)) { Tint = new Color(153, 153, 153) };
        Items.Add(icon);

        label = new TextSprite(m.Text, 14f, new Vector2(45f, 20f), 0.5f, true, Color.White) { Origin = Anchor.CentreLeft };
        Items.Add(label);
    }

    private void OnBackgroundHover(object sender, EventArgs e)
    {
        background.FadeTo(1f, 100);
        accent.FadeTo(1f, 100);
        icon.FadeColour(Color.White, 100);
    }

    /// <summary>
    /// A selected row keeps its highlight.
    /// </summary>
    private void OnBackgroundHoverLost(object sender, EventArgs e)
    {
        if (selected)
            return;
        background.FadeTo(0.01f, 100);
        accent.FadeTo(0f, 100);
        // The same grey as the icon's starting tint.
        icon.FadeColour(new Color(153, 153, 153), 100);
    }
}
