/*
 * Builds a back button at the bottom corner of a screen and runs the given action when it is
 * clicked. If a skin animation is available, it uses two stacked animated sprites; the upper one
 * is nearly transparent, takes the clicks and brightens on hover. Otherwise it assembles a text
 * label, a chevron icon, a coloured background and a hit area of the same size. Hover and
 * hover-lost on the hit area flip isHovered and call Expand, which slides the label and icon and
 * recolours the background. A click first flashes the background and then invokes the action.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.Graphics.Skinning;
using fenvivik_common.Helpers;

internal sealed partial class BackOverlay
{
    /// <summary>
    /// Extra width for labels wider than 38 px, added to both the label position and the button
    /// width so that long text fits.
    /// </summary>
    private float textOffset;

    internal List<Sprite> Elements = new List<Sprite>();

    private Microsoft.Xna.Framework.Graphics.Color buttonColour = new Microsoft.Xna.Framework.Graphics.Color(238, 51, 153);

    private Microsoft.Xna.Framework.Graphics.Color hoverColour = new Microsoft.Xna.Framework.Graphics.Color(187, 17, 119);

    private TextSprite label;

    private GlyphSprite icon;

    private Sprite background;

    private Sprite hitArea;

    private AnimatedSprite2 hoverAnimation;

    private AnimatedSprite2 animation;

    private EventHandler onClick;

    private bool isHovered = false;

    public BackOverlay(EventHandler action, bool useSkin = true, bool hidden = false)
    {
        this.onClick = action;
        fenvivik.Graphics.pTexture[] textures = null;
        if (useSkin)
        {
            textures = TextureLoader.LoadAnimation(StringTable.Lookup(1402564049), SkinSource.ExceptBeatmap, true);
        }
        if (textures != null && textures.Length > 0)
        {
            this.animation = new AnimatedSprite2(textures, SpriteType.Native, Anchor.BottomLeft, Origin2.Game, new Vector2(0f, 480f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            this.animation.ResetAnimation();
            this.animation.hah = true;
            this.Elements.Add(this.animation);
            this.hoverAnimation = new AnimatedSprite2(textures, SpriteType.Native, Anchor.BottomLeft, Origin2.Game, new Vector2(0f, 480f), 0.91f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            if (hidden)
            {
                this.hoverAnimation.FadeTo(0f, 0, EasingType.None);
            }
            // Starts just above zero; the hover effect below fades it up to 0.4 over 250 ms, drawn
            // additively over the base animation.
            this.hoverAnimation.Opacity = 0.01f;
            this.hoverAnimation.ResetAnimation();
            // Expand returns early on this path because no label is made, so only the click
            // handler and the hover effect act here.
            this.hoverAnimation.AddHoverHandler(new EventHandler(this.Expand));
            this.hoverAnimation.AddClickHandler(new EventHandler(this.HandleClick));
            this.hoverAnimation.IsClickable = true;
            this.hoverAnimation.hah = true;
            this.hoverAnimation.Additive = true;
            this.hoverAnimation.HoverEffect = new Transformation(TransformType.Fade, 0.003921569f, 0.4f, 0, 250, EasingType.None);
            this.Elements.Add(this.hoverAnimation);
            return;
        }
        this.Elements.Add(this.label = new TextSprite(LocalisationManager.GetString((FenvivikString)3).ToLower(), 15f, new Vector2(0f, 21f), 0.91f, true, Microsoft.Xna.Framework.Graphics.Color.White)
        {
            Field = SpriteType.NativeRight,
            Origin = Anchor.Centre,
            hah = true
        });
        // Example: a label 50 wide sets textOffset to 12, giving a button 102 wide with the label
        // at x 57, or 112 wide with the label at x 67 when hovered.
        float width = this.label.MeasureText().X;
        if (width > 38f)
        {
            this.textOffset = width - 38f;
        }
        this.Elements.Add(this.background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529302), SkinSource.Fenvivik, null), SpriteType.NativeRight, Anchor.BottomRight, Origin2.Game, new Vector2(0f, 0f), 0.91f, true, this.buttonColour, null)
        {
            hah = true
        });
        this.Elements.Add(this.icon = new GlyphSprite(IconType.chevron_circle_left, 18f, new Vector2(0f, 21f))
        {
            Depth = 0.92f,
            Field = SpriteType.NativeRight
        });
        // Hovering the icon lays the button out again in its current hover state without changing
        // isHovered.
        this.icon.AddHoverHandler(new VoidDelegate(this.Expand));
        this.Elements.Add(this.hitArea = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529302), SkinSource.Fenvivik, null), SpriteType.NativeRight, Anchor.BottomRight, Origin2.Game, new Vector2(0f, 0f), 0.9f, true, this.buttonColour, null)
        {
            IsClickable = true,
            hah = true
        });
        this.hitArea.AddHoverHandler(new EventHandler(this.HandleHover));
        this.hitArea.AddClickHandler(new EventHandler(this.HandlePress));
        this.hitArea.AddClickHandler(new EventHandler(this.HandleClick));
        // Leaving the hit area clears the hover state and slides everything back.
        this.hitArea.AddHoverLostHandler(new EventHandler(this.HandleRelease));
        // A zero duration snaps the unhovered layout into place at once instead of animating from
        // the sprites' starting positions.
        this.Expand(EasingType.OutBack, 0);
    }

    private void Expand(object sender, EventArgs e) => Expand();

    private void Expand() => Expand(EasingType.OutBack, 300);

    /// <summary>
    /// Lays the button out for its hover state: hovered, the text and icon move out and the colour darkens.
    /// </summary>
    private void Expand(EasingType easing, int duration)
    {
        if (label == null)
            return;
        float grow = isHovered ? 10f : 0f;
        label.MoveTo(new Vector2(45f + textOffset + grow, 21f), duration, easing);
        icon.MoveTo(new Vector2(16f + grow, 21f), duration, easing);
        // The background and the hit area always share scale and size, so the clickable region
        // matches the drawn button.
        background.Scale = hitArea.Scale = 1f;
        background.Size = hitArea.Size = new Vector2(90f + textOffset + grow, 42f);
        background.FadeColour(isHovered ? hoverColour : buttonColour, duration, false, EasingType.None);
    }

    private void HandleHover(object sender, EventArgs e)
    {
        isHovered = true;
        Expand();
    }

    private void HandleRelease(object sender, EventArgs e)
    {
        isHovered = false;
        Expand();
    }

    private void HandlePress(object sender, EventArgs e)
    {
        if (background == null)
            return;
        // The tint is set to white first, so the fade to the hover colour shows as a flash.
        background.Tint = Microsoft.Xna.Framework.Graphics.Color.White;
        background.FadeColour(hoverColour, 300, false, EasingType.None);
    }

    private void HandleClick(object sender, EventArgs e)
    {
        // The action receives this overlay as its sender rather than the clicked sprite.
        if (onClick != null)
            onClick(this, EventArgs.Empty);
    }
}
