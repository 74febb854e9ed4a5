/*
 * A settings row with a label over a text box that holds an integer setting, kept in step both
 * ways. The setting's ValueChanged refreshes the box, and leaving the box writes a parsable number
 * back into the setting. The label turns bold while the box has focus and red while its text is
 * not a number.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Helpers;
using fenvivik_common.Helpers;

internal sealed partial class BindableSliderRow : DisposableNode
{
    internal TextBox2 slider;
    private BindableInt bindable;
    private TextSprite label;

    public BindableSliderRow(string text)
    {
        label = new TextSprite(text, 12f, Vector2.Zero, 1f, true, Color.White);
        Sprite.Add(label);

        // The box sits 5 units below the label's measured height, and UpdateText later sizes the
        // row from the same two heights.
        slider = new TextBox2(string.Empty, 12f, new Vector2(0f, label.MeasureText().Y + 5f), 239f, 1f, false);
        slider.AddChangeHandler(UpdateText);
        slider.AddFocusChangedHandler(OnFocusChanged);
        Sprite.Add(slider.Children);

        SetKeywords(text);
        UpdateText();
    }

    public BindableSliderRow(string text, BindableInt bindable) : this(text)
    {
        this.bindable = bindable;
        this.bindable.ValueChanged += UpdateText;
        slider.SetText(this.bindable.Value.ToString());
        slider.AddFocusChangedHandler(CommitValue);
    }

    public BindableSliderRow(FenvivikString text, BindableInt bindable)
        : this(LocalisationManager.GetString(text), bindable)
    {
        SetKeywords(text.ToString());
    }

    public override void Dispose()
    {
        // Unsubscribing here stops the setting from calling back into a disposed row.
        if (bindable != null)
            bindable.ValueChanged -= UpdateText;
        base.Dispose();
        slider.Dispose();
    }

    /// <summary>
    /// Shows the setting's value while the box is not being edited, and marks text that is no number.
    /// </summary>
    private void UpdateText()
    {
        // This is skipped while the box is active, so a change made elsewhere does not overwrite
        // what is being typed.
        if (bindable != null && !slider.IsActive() && slider.GetText() != bindable.Value.ToString())
            slider.SetText(bindable.Value.ToString());
        // With no setting the label stays white. With one, text such as "12a" fails int.TryParse
        // and tints the label red.
        label.Tint = bindable == null || int.TryParse(slider.GetText(), out int _) ? Color.White : Color.Red;
        SetSize(new Vector2(244f, label.MeasureText().Y + 5f + slider.Frame.MeasureText().Y));
    }

    private void UpdateText(object sender, System.EventArgs e) => UpdateText();

    private void UpdateText(TextBox2 sender, bool focused) => label.Tint = bindable == null || int.TryParse(slider.GetText(), out int _) ? Color.White : Color.Red;

    private void OnFocusChanged(TextBox2 sender, bool focused)
    {
        label.SetBold(focused);
    }

    /// <summary>
    /// Leaving the box stores a valid number in the setting and shows the stored value.
    /// </summary>
    private void CommitValue(TextBox2 sender, bool focused)
    {
        if (focused)
            return;
        // Text that is not a number leaves the setting unchanged, and UpdateText then restores the
        // stored value if the box is no longer active.
        if (int.TryParse(slider.GetText(), out int value))
            bindable.Value = value;
        UpdateText();
    }
}
