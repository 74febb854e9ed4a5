/*
 * Builds a clickable button from three skin pieces plus a text label centred on the box: a left
 * cap, a right cap and a middle strip stretched between them. The box is widened when the text is
 * longer. Each clickable piece passes its clicks to the handlers added through the constructor or
 * RegisterHandler, but only while the button is enabled. Per-frame handlers on the border pieces
 * ease their tint toward a target set by the shared enabled and hovered flags, which the hover
 * handlers flip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class ArrowSelector
{
    /// <summary>
    /// Filled in this order: left cap, right cap, middle strip, label. The constructor reads
    /// indices 0 and 1 to place and size later pieces.
    /// </summary>
    internal List<Sprite> Sprites;

    private Color backgroundColour;
    private Color colour;

    internal TextSprite Label;

    public bool IgnoreBeatmapSkin = true;

    /// <summary>
    /// Multicast; onClick invokes it with the selector as sender.
    /// </summary>
    private EventHandler closeHandler;
    private bool fillsHorizontally;
    private bool isContentMode = true;

    internal ArrowSelector(string text, Vector2 position, Vector2 size, float depth, Color fogColour, EventHandler onCreate, bool ignoreBeatmapSkin = true, bool contentMode = false, float? customHeight = null, bool fillHorizontal = true)
    {
        // Must run before the pieces are made, since each one is built with this.colour as its
        // tint.
        SetColour(fogColour);
        if (onCreate != null) RegisterHandler(onCreate);

        Sprites = new List<Sprite>();

        // Content mode mirrors the layout: every horizontal offset is multiplied by -1, so the
        // button extends left of position.
        int dir = contentMode ? -1 : 1;

        // The font size is customHeight if given, else 14/18 of the box height, halved when a
        // newline appears after the first character. For size.Y 36 that is 28, or 14 for two
        // lines. The extra 0.002 depth puts the label above the caps and the strip.
        TextSprite label = new TextSprite(text, customHeight.HasValue ? customHeight.Value : 14f * size.Y / 18f / (text.IndexOf('\n') > 0 ? 2 : 1), position, depth + 0.002f, true, Color.White);
        label.Align(DrawLayer.Centre);
        Label = label;
        if (contentMode)
            Label.Field = SpriteType.Inverted;

        Label.Origin = Anchor.Centre;

        float titleLength = Label.MeasureText().X;
        if (titleLength > size.X)
        {
            size.X = titleLength;
        }

        // Moves the label to the box centre: half the width (negated in content mode) and half the
        // height away from position.
        Label.Offset += new Vector2(size.X * dir, size.Y) / 2;
        Label.Velocity = Label.Offset;
        Label.UpdateLayout();

        Sprite tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position, depth, true, this.colour, this); //top-left
        // Scales the cap so 0.625 of its texture height equals the box height. A 64-high texture
        // and size.Y 36 give 36 / 40 = 0.9.
        tl.Scale = size.Y / (tl.Height * 0.625f);
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        Sprites.Add(tl);

        // Drawn width of one cap, used to place the right cap and the strip.
        float tlLength = Sprites[0].Width * 0.625f * Sprites[0].Scale;

        tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564380), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564380), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position + dir * new Vector2(size.X - tlLength, 0), depth, true, this.colour, this); //top-right
        tl.Scale = size.Y / (tl.Height * 0.625f);
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        Sprites.Add(tl);

        tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564361), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564361), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position + dir * new Vector2(tlLength, 0), depth + 0.001f, true, this.colour, this); //top
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        // Stretches the strip over the gap between the caps, with width (size.X - 2 * tlLength) /
        // DisplayWidth * 1.6. Skipped when GetTexture returns null.
        if (tl.GetTexture() != null) tl.Size = new Vector2((size.X - tlLength * 2) / tl.GetTexture().DisplayWidth * 1.6f, Sprites[1].Scale);
        Sprites.Add(tl);

        Sprites.Add(Label);

        // Runs last because it only hooks the sprites already in the list.
        ApplyFill(fillHorizontal);
    }

    [Serializable]
    private sealed class StaticHandlers
    {
        public static Action<Sprite> OnSpriteAdded;
        public static Action<Sprite> OnSpriteRemoved;
        public static readonly StaticHandlers Instance = new StaticHandlers();
    }

    private sealed class LabelData
    {
        public string Text;
    }

    private bool isEnabled = true;
    private bool isHovered;

    internal void SetColour(Color c)
    {
        colour = c;
        backgroundColour = c;
    }

    internal void RegisterHandler(EventHandler handler)
    {
        closeHandler += handler;
    }

    /// <summary>
    /// Records the fill mode and makes every clickable piece report a click on the whole button.
    /// </summary>
    private void ApplyFill(bool fillHorizontal)
    {
        fillsHorizontally = fillHorizontal;
        foreach (Sprite s in Sprites)
            if (s.IsClickable)
                s.AddClickHandler(new EventHandler(onClick));
    }

    private void onClick(object sender, EventArgs e)
    {
        if (isEnabled && closeHandler != null)
            closeHandler(this, e);
    }

    // The border eases its tint toward the hover colour (brighter) or the base colour each frame.
    private void Border_OnUpdate(object sender, EventArgs e)
    {
        Sprite s = (Sprite)sender;
        // The target is gray when disabled. When hovered, each channel of colour rises by 40,
        // capped at 255, so (200, 100, 50) becomes (240, 140, 90). Otherwise it is the idle
        // backgroundColour.
        Color target = !isEnabled ? Color.Gray : isHovered ? new Color((byte)Math.Min(255, colour.R + 40), (byte)Math.Min(255, colour.G + 40), (byte)Math.Min(255, colour.B + 40), colour.A) : backgroundColour;
        // Each frame moves halfway to the target using integer division, so a channel going from 0
        // toward 200 steps through 100, 150, 175. Alpha jumps straight to the target.
        s.Tint = new Color((byte)((s.Tint.R + target.R) / 2), (byte)((s.Tint.G + target.G) / 2), (byte)((s.Tint.B + target.B) / 2), target.A);
    }

    private void Border_OnHover(object sender, EventArgs e)
    {
        // One flag serves all three border pieces, so hovering any of them lights the whole
        // border, and a hover lost on any piece clears it.
        isHovered = true;
    }

    private void Border_OnHoverLost(object sender, EventArgs e)
    {
        isHovered = false;
    }

    internal void Show()
    {
        foreach (Sprite s in Sprites)
            s.FadeIn(100, EasingType.None, 0);
    }

    internal void Hide()
    {
        foreach (Sprite s in Sprites)
            s.FadeOut(100, EasingType.None, 0);
    }

    internal void Enable()
    {
        isEnabled = true;
        Label.Tint = Color.White;
    }

    internal void Disable()
    {
        isEnabled = false;
        Label.Tint = Color.LightGray;
    }

    internal void SetTooltip(string text)
    {
        foreach (Sprite s in Sprites)
            if (s.IsClickable)
                s.HoverText = text;
    }
}
