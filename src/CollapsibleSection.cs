/*
 * A drop-down list drawn with sprites: a clickable header that shows the selected option's text,
 * with option lines below it that appear only while the list is open. Options are added in order,
 * each tied to a value in a parallel list, so an option's index in textLabels matches its value's
 * index in values. Clicking the header toggles the list and raises the opened or closed handlers.
 * Clicking a shown option selects it, closes the list and raises the changed handlers, and
 * SetSelected picks an option by value from code.
 */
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

    internal CollapsibleSection(SpriteManager2 container, string title, Vector2 position, float width, float depth, bool compact, bool collapsed = false)
    {
        Container = container;
        this.width = width;
        this.compact = compact;
        isCollapsed = collapsed;
        this.position = position;
        this.depth = depth;

        // With no options yet, this only sets Number to 0, so the first option added later becomes
        // the selection and its text goes into the header.
        Select(0);

        titleText = new TextSprite(title, 13f, position, new Vector2(width + 2f, 15f), depth + 0.001f, true, Color.White, false);
        titleText.SetBackgroundColour(new Color(0, 0, 0, 128));
        titleText.padding = Vector4.One * 5f;
        titleText.Alignment = isCollapsed ? DrawLayer.Centre : DrawLayer.Fixed;
        titleText.SetShadow(true);
        titleText.AddHoverHandler(OnHover);
        titleText.AddHoverLostHandler(OnHoverLost);
        titleText.IsClickable = true;
        titleText.AddClickHandler(OnClick);
        children.Add(titleText);

        chevron = new GlyphSprite(IconType.chevron_down, 14f, new Vector2(position.X + width - 8f, position.Y + 8f)) { Depth = depth + 0.002f };
        children.Add(chevron);

        if (container != null)
            container.Add(children);
    }

    private EventHandler onChanged;
    private readonly List<object> values = new List<object>();

    /// <summary>
    /// An option is a line under the header, shown while the list is open; its sprite carries the
    /// value as its construction string.
    /// </summary>
    internal void Add(string text, object value)
    {
        int index = values.Count;
        values.Add(value);
        // Each option sits one 15-unit row lower than the last: index 0 is 15 below the header and
        // index 2 is 45 below it.
        TextSprite option = new TextSprite(text, 13f, position + new Vector2(0f, 15f * (index + 1)), new Vector2(width + 2f, 15f), depth + 0.01f, true, Color.White, false);
        // This is set after the sprite is built, so it holds the value rather than the text that
        // SetText stored there first.
        option.ConstructionString = value;
        option.SetBackgroundColour(backgroundColour);
        option.padding = Vector4.One * 5f;
        option.Visible = isOpen;
        option.IsClickable = true;
        // The index is captured separately for each option, so each click handler selects its own
        // row.
        option.AddClickHandler((s, e) => choose(index));
        textLabels.Add(option);
        children.Add(option);
        Container?.Add(option);
        // Number may name an option not added yet; the option whose index matches it is selected
        // when it arrives.
        if (index == Number)
            Select(index);
    }

    internal void Add(NamedItem item) => Add(item.Name, item.Value);

    /// <summary>
    /// An option with its own id (the order of the ids may differ from the order shown), drawn on
    /// the given background; a disabled option is greyed.
    /// </summary>
    internal void AddOption(string text, object value, int id, Color background, bool enabled)
    {
        Add(text, value);
        TextSprite option = textLabels[textLabels.Count - 1];
        option.Tag = id;
        // Only the colour comes from background; the alpha stays at the shared 240, so the
        // option's opacity matches the plain options.
        option.SetBackgroundColour(new Color(background.R, background.G, background.B, backgroundColour.A));
        if (!enabled)
            option.Tint = Color.Gray;
    }

    /// <summary>
    /// A colour option: the value is the colour, drawn on the given background.
    /// </summary>
    internal void Add(string text, Color value, Color background = default(Color))
    {
        Add(text, (object)value);
        // A fully transparent colour would hide the text, so it is drawn white instead. A default
        // background, with alpha 0, keeps the black one.
        textLabels[textLabels.Count - 1].Tint = value.A == 0 ? Color.White : value;
        if (background.A != 0)
            textLabels[textLabels.Count - 1].SetBackgroundColour(background);
    }

    internal void AddChangedHandler(EventHandler handler) => onChanged += handler;

    internal void AddOpenedHandler(EventHandler handler) => onOpened += handler;

    internal void AddClosedHandler(EventHandler handler) => onClosed += handler;

    /// <summary>
    /// Selects the option holding value; handlers hear of it unless silent. An unknown value is
    /// kept as the Tag with nothing shown.
    /// </summary>
    internal void SetSelected(object value, bool silent)
    {
        // Values are compared with object.Equals, so boxed numbers or colours match by value.
        int index = values.FindIndex(v => Equals(v, value));
        if (index >= 0)
            Select(index);
        else
            Tag = value;
        // The handlers are raised even when the value was not found, unless silent is set.
        if (!silent)
            onChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Select(int index)
    {
        // Number is stored before the range check, so an index past the end is remembered for Add
        // to select later.
        Number = index;
        if (index < 0 || index >= values.Count)
            return;
        Tag = values[index];
        Label = textLabels[index].Text;
        if (titleText != null)
            titleText.Text = Label;
    }

    private void choose(int index)
    {
        // Options are hidden while the list is closed, and this guard also drops any click that
        // reaches one then.
        if (!isOpen)
            return;
        Select(index);
        setOpen(false);
        onChanged?.Invoke(this, EventArgs.Empty);
    }

    private void setOpen(bool open)
    {
        isOpen = open;
        // Every option's visibility follows the open state, while the header and chevron stay
        // visible.
        foreach (TextSprite option in textLabels)
            option.Visible = open;
        (open ? onOpened : onClosed)?.Invoke(this, EventArgs.Empty);
    }

    private void OnHover(object sender, EventArgs e)
    {
        isHovered = true;
        // The header takes Tint while hovered, and OnHoverLost puts back the half-transparent
        // black set in the constructor.
        titleText.SetBackgroundColour(Tint);
    }

    private void OnHoverLost(object sender, EventArgs e)
    {
        isHovered = false;
        titleText.SetBackgroundColour(new Color(0, 0, 0, 128));
    }

    private void OnClick(object sender, EventArgs e)
    {
        if (isEnabled)
            setOpen(!isOpen);
    }
}
