using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class ArrowSelector
{
    internal List<Sprite> Sprites;

    private Color backgroundColour;
    private Color colour;

    internal TextSprite Label;

    public bool IgnoreBeatmapSkin = true;

    private EventHandler closeHandler;
    private bool fillsHorizontally;
    private bool isContentMode = true;

    /// <summary>
    /// Builds a titled border from three sprites plus a centred label; the panel widens to fit the
    /// title.
    /// </summary>
    internal ArrowSelector(string text, Vector2 position, Vector2 size, float depth, Color fogColour, EventHandler onCreate, bool ignoreBeatmapSkin = true, bool contentMode = false, float? customHeight = null, bool fillHorizontal = true)
    {
        SetColour(fogColour);
        if (onCreate != null) RegisterHandler(onCreate);

        Sprites = new List<Sprite>();

        // In content mode sprites are laid out mirrored, so horizontal offsets are negated.
        int dir = contentMode ? -1 : 1;

        // Without a custom height the text is 14/18 of the box height, halved when a line break
        // follows the first character, so two lines fit.
        TextSprite label = new TextSprite(text, customHeight.HasValue ? customHeight.Value : 14f * size.Y / 18f / (text.IndexOf('\n') > 0 ? 2 : 1), position, depth + 0.002f, true, Color.White);
        label.Align(TextAlignment.Centre);
        Label = label;
        if (contentMode)
            Label.Type = SpriteType.Inverted;

        Label.Anchor = Anchor.Centre;

        float titleLength = Label.MeasureText().X;
        // A title wider than the requested size stretches the panel rather than being clipped.
        if (titleLength > size.X)
        {
            size.X = titleLength;
        }

        // Centres the label in the box; with dir = -1 the horizontal half-width points the other
        // way.
        Label.Offset += new Vector2(size.X * dir, size.Y) / 2;
        Label.Velocity = Label.Offset;
        Label.UpdateLayout();

        Sprite tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564462), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position, depth, true, this.colour, this); //top-left
        // The corner texture is scaled so that 0.625 of its height matches the box height.
        tl.Scale = size.Y / (tl.Height * 0.625f);
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        Sprites.Add(tl);

        // Width of one corner as drawn; the top-right corner and the top strip are positioned from
        // it.
        float tlLength = Sprites[0].Width * 0.625f * Sprites[0].Scale;

        tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564380), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564380), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position + dir * new Vector2(size.X - tlLength, 0), depth, true, this.colour, this); //top-right
        tl.Scale = size.Y / (tl.Height * 0.625f);
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        Sprites.Add(tl);

        // The top strip sits slightly deeper than the corners so the corners draw over its ends.
        tl = new Sprite(ignoreBeatmapSkin ? TextureLoader.Load(StringTable.Lookup(1402564361), fenvivik.Graphics.Skinning.SkinSource.ExceptBeatmap, null) : TextureLoader.Load(StringTable.Lookup(1402564361), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), contentMode ? SpriteType.Inverted : SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position + dir * new Vector2(tlLength, 0), depth + 0.001f, true, this.colour, this); //top
        tl.IsClickable = true;
        tl.AddUpdateHandler(new EventHandler(Border_OnUpdate));
        tl.AddHoverHandler(new EventHandler(Border_OnHover));
        tl.AddHoverLostHandler(new EventHandler(Border_OnHoverLost));
        // The strip spans the width left between the two corners; if the texture is missing it
        // keeps its default size.
        if (tl.GetTexture() != null) tl.Size = new Vector2((size.X - tlLength * 2) / tl.GetTexture().DisplayWidth * 1.6f, Sprites[1].Scale);
        Sprites.Add(tl);

        // The label is kept in Sprites so it moves and is drawn with the border pieces.
        Sprites.Add(Label);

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
}
