/*
 * A settings checkbox that can be tied to a BindableBool. Clicks write the setting and raise
 * OnChange, and outside changes to the setting update the checkbox. Dispose unhooks the setting so
 * it stops calling into this option.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.Helpers;
using fenvivik_common.Helpers;

internal sealed partial class ToggleOption : DisposableNode
{
    private BindableBool binding;
    internal CheckBox2 label;

    internal event EventHandler OnChange;

    /// <summary>
    /// The tooltip is the localised string whose enum value directly follows text, and the enum
    /// name also becomes a search keyword.
    /// </summary>
    internal ToggleOption(FenvivikString text, BindableBool binding, EventHandler onChange = null)
        : this(LocalisationManager.GetString(text), LocalisationManager.GetString((FenvivikString)((int)text + 1)), binding, onChange)
    {
        AddKeyword(text.ToString());
    }

    internal ToggleOption(string title, string tooltip, BindableBool binding = null, EventHandler onChange = null)
        : this(title, tooltip, binding != null ? binding.Value : false, onChange)
    {
        // A null binding starts the box unchecked and is never hooked.
        this.binding = binding;

        if (binding != null)
            binding.ValueChanged += onBindingChanged;
    }

    internal ToggleOption(string title, string tooltip, bool value = false, EventHandler onChange = null)
    {
        CheckBox2 checkBox = new CheckBox2(title, 0.8f, Vector2.Zero, 1f, value, 244f);
        checkBox.SetTooltip(tooltip);
        label = checkBox;
        label.OnCheckChanged += onCheckChanged;

        if (onChange != null)
            OnChange += onChange;

        Sprite.Add(label.Sprites);

        AddKeyword(title);
        AddKeyword(tooltip);
        setTitle(title);
    }

    public override void Dispose()
    {
        base.Dispose();

        if (binding != null)
            binding.ValueChanged -= onBindingChanged;
    }

    private void onBindingChanged(object sender, EventArgs e)
    {
        // Passes true as the second argument to SetChecked.
        label.SetChecked(binding.Value, true);
    }

    /// <summary>
    /// A click stores the new state in the setting, then tells the owner.
    /// </summary>
    private void onCheckChanged(object sender, bool isChecked)
    {
        if (binding != null)
            binding.Value = isChecked;
        OnChange?.Invoke(this, EventArgs.Empty);
    }

    private void setTitle(string title)
    {
        label.Text = title;
        // The width is fixed at 244, and the height comes from the measured text of the checkbox's
        // third sprite.
        SetSize(new Vector2(244f, ((TextSprite)label.Sprites[2]).MeasureText().Y));
    }
}
