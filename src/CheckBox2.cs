using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A box, a tick that shows while checked, and a label; a click on any of them toggles it.
/// </summary>
internal sealed class CheckBox2
{
    internal List<Sprite> Sprites = new List<Sprite>();
    internal event ObjectFlagCallback OnCheckChanged;
    internal bool Checked;
    private bool enabled = true;
    private readonly Sprite box;
    private readonly Sprite tick;
    private readonly TextSprite label;

    internal CheckBox2(string text, Vector2 position, float depth, bool isChecked)
        : this(text, 1f, position, depth, isChecked, 0f)
    {
    }

    internal CheckBox2(string text, float size, Vector2 position, float depth, bool isChecked, float width)
    {
        float side = 12f * size;
        box = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, true, new Color(80, 80, 80), null) { Size = new Vector2(side, side) };
        tick = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position + new Vector2(2f, 2f) * size, depth + 0.001f, true, Color.White, null) { Size = new Vector2(side - 4f * size, side - 4f * size) };
        label = new TextSprite(text, 14f * size, position + new Vector2(side + 4f * size, 0f), depth, true, Color.White);
        Sprites.Add(box);
        Sprites.Add(tick);
        Sprites.Add(label);
        foreach (Sprite s in Sprites)
        {
            s.IsClickable = true;
            s.AddClickHandler(new EventHandler(onClick));
        }
        // A width stretches the clickable box behind the label to it.
        if (width > 0f)
            box.Size = new Vector2(Math.Max(side, width), side);
        SetChecked(isChecked, true);
    }

    internal string Text
    {
        get { return label.Text; }
        set { label.Text = value; }
    }

    internal void AddCheckedHandler(ObjectFlagCallback handler)
    {
        OnCheckChanged += handler;
    }

    /// <summary>
    /// Sets the state; handlers hear of it unless silent.
    /// </summary>
    internal void SetChecked(bool isChecked, bool silent = false)
    {
        Checked = isChecked;
        // The tick is hidden, not faded: the fades of a box's sprites leave an unchecked one unseen.
        tick.Visible = isChecked;
        if (!silent && OnCheckChanged != null)
            OnCheckChanged(this, isChecked);
    }

    internal void SetEnabled(bool enabled)
    {
        this.enabled = enabled;
        label.Tint = enabled ? Color.White : Color.Gray;
    }

    internal void SetTooltip(string text)
    {
        foreach (Sprite s in Sprites)
            s.HoverText = text;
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

    private void onClick(object sender, EventArgs e)
    {
        if (enabled)
            SetChecked(!Checked);
    }
}
