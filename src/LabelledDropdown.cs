/*
 * A settings row made of a label and a dropdown, two-way bound to an optional HasObjectValue.
 * Choosing an item writes its tag to the binding, and if the binding is a ValueChangedObservable
 * its changes reselect the dropdown until Dispose unhooks it. The label, each item name and, for
 * the FenvivikString overload, the enum value's name are registered with AddKeyword.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Helpers;
using fenvivik_common.Helpers;

internal sealed partial class LabelledDropdown : DisposableNode
{
    private FenvivikString labelString;
    internal CollapsibleSection dropdown;
    private HasObjectValue binding;

    public LabelledDropdown(FenvivikString label, IEnumerable<NamedItem> items = null, HasObjectValue binding = null, EventHandler onChange = null)
        : this(LocalisationManager.GetString(label), items, binding, onChange)
    {
        // The enum value's name is added as a keyword alongside its localised text.
        AddKeyword(label.ToString());
    }

    public LabelledDropdown(string label, IEnumerable<NamedItem> items = null, HasObjectValue binding = null, EventHandler onChange = null)
    {
        this.binding = binding;
        ValueChangedObservable observable = binding as ValueChangedObservable;
        if (observable != null)
            observable.ValueChanged += onBindingChanged;

        TextSprite text = new TextSprite(label, 12f, Vector2.Zero, 1f, true, Color.White);
        Sprite.Add(text);

        // The row is 5 wider than the label text.
        SetSize(text.MeasureText() + new Vector2(5f, 0f));

        // The dropdown begins where the label ends, and its width makes the row end at 244; for
        // example, an 80-wide label gives a 164-wide dropdown at x 80.
        dropdown = new CollapsibleSection(Sprite, string.Empty, new Vector2(GetSize().X, 0f), 244f - GetSize().X, 1f) { Index = 10 };
        dropdown.AddChangedHandler(new EventHandler(onDropdownChanged));
        dropdown.AddOpenedHandler(new EventHandler(onDropdownOpened));
        dropdown.AddClosedHandler(new EventHandler(onDropdownClosed));
        // The dropdown's own title is hidden, because the label already names the setting.
        dropdown.titleText.IsHidden = true;

        if (onChange != null)
            dropdown.AddChangedHandler(onChange);

        if (items != null)
        {
            foreach (NamedItem item in items)
            {
                dropdown.Add(item);
                AddKeyword(item.Name);
            }
        }

        // The initial selection comes from the binding's current value.
        if (binding != null)
            dropdown.SetSelected(binding.ObjectValue, true);

        AddKeyword(label);
    }

    public override void Dispose()
    {
        base.Dispose();
        ValueChangedObservable observable = binding as ValueChangedObservable;
        if (observable != null)
            observable.ValueChanged -= onBindingChanged;
    }

    private void onBindingChanged(object sender, EventArgs e)
    {
        dropdown.SetSelected(binding.ObjectValue, true);
    }

    /// <summary>
    /// The chosen value goes to the setting.
    /// </summary>
    private void onDropdownChanged(object sender, EventArgs e)
    {
        // Without a binding, a choice reaches only the onChange handler.
        if (binding != null)
            binding.ObjectValue = dropdown.Tag;
    }

    /// <summary>
    /// The row stops clipping its content while the list is open, and clips it again once the list closes, chosen
    /// from or not.
    /// </summary>
    private void onDropdownOpened(object sender, EventArgs e)
    {
        Sprite.ClampToBounds = false;
    }

    private void onDropdownClosed(object sender, EventArgs e)
    {
        Sprite.ClampToBounds = true;
    }
}
