using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class CollapsibleSection
{
    private EventHandler onOpened;
    private EventHandler onClosed;
    internal bool isCollapsed;
    internal int Index;
    internal SpriteManager2 Container;
    private GlyphSprite chevron;
    internal TextSprite titleText;
    private Vector2 position;
    private Vector2 dropdownOffset;
    private bool compact;
    private float width;
    private float depth;
    internal object Tag;
    internal string Label;
    internal int Number;
    private bool isHovered;
    private bool isOpen;
    private TextSprite valueText;

    internal List<Sprite> children = new List<Sprite>();
    internal List<TextSprite> textLabels = new List<TextSprite>();
    internal Color Tint = SkinResources.SecondaryAccentColor;
    private bool isEnabled = true;

    private static Color backgroundColour = new Color(0, 0, 0, 240);

    internal CollapsibleSection(SpriteManager2 container, string title, Vector2 position)
        : this(container, title, position, 118f, 0.98f, false, false)
    {
    }

    internal CollapsibleSection(SpriteManager2 container, string title, Vector2 position, bool compact)
        : this(container, title, position, 118f, 0.98f, compact, false)
    {
    }

    internal CollapsibleSection(SpriteManager2 container, string title, Vector2 position, float width, float depth)
        : this(container, title, position, width, depth, false, false)
    {
    }

    /// <summary>
    /// The other constructors all land here, defaulting to width 118, depth 0.98, not compact and
    /// not collapsed.
    /// </summary>
    internal CollapsibleSection(SpriteManager2 container, string title, Vector2 position, float width, float depth, bool compact, bool collapsed = false)
    {
        Container = container;
        this.width = width;
        this.compact = compact;
        isCollapsed = collapsed;
        this.position = position;
        this.depth = depth;

        // Select runs before any sprite exists, so it must not rely on titleText or the chevron.
        Select(0);

        titleText = new TextSprite(title, 13f, position, new Vector2(width + 2f, 15f), depth + 0.001f, true, Color.White, false);
        titleText.SetBackgroundColour(new Color(0, 0, 0, 128));
        titleText.padding = Vector4.One * 5f;
        // A collapsed header centres its title; an expanded one uses fixed alignment.
        titleText.Alignment = isCollapsed ? DrawLayer.Centre : DrawLayer.Fixed;
        titleText.SetShadow(true);
        titleText.AddHoverHandler(OnHover);
        titleText.AddHoverLostHandler(OnHoverLost);
        titleText.IsClickable = true;
        titleText.AddClickHandler(OnClick);
        children.Add(titleText);

        // The chevron sits 8 units inside the right edge and 8 below the top, and it draws just
        // above the title.
        chevron = new GlyphSprite(IconType.chevron_down, 14f, new Vector2(position.X + width - 8f, position.Y + 8f)) { Alpha = depth + 0.002f };
        children.Add(chevron);

        // A null container is allowed; the sprites stay in children until they are added
        // elsewhere.
        if (container != null)
            container.Add(children);
    }
}
