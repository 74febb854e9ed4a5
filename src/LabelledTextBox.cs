internal sealed partial class LabelledTextBox : DisposableNode
{
	internal TextBox2 TextBox;
	private fenvivik.Helpers.Bindable<string> bindable;
	private TextSprite label;
	public LabelledTextBox(string nylabel, bool tall = false)
	{
		label = new TextSprite(nylabel, 12, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
		Sprite.Add(label);
		// The box sits 5 units below the label's measured height. A label 14 tall puts it at y =
		// 19.
		TextBox = new TextBox2(string.Empty, 12, new Microsoft.Xna.Framework.Vector2(0f, label.MeasureText().Y + 5f), 239, 1f, tall);
		TextBox.AddChangeHandler(UpdateSize);
		TextBox.AddTextHandler(OnTextTyped);
		Sprite.Add(TextBox.Children);
		SetKeywords(nylabel);
		// When a bindable overload calls this constructor, the bindable is still null at this
		// point, so this call only sizes the row.
		ShowBoundValue();
	}

	public LabelledTextBox(string label, fenvivik.Helpers.Bindable<string> nyvalue, bool tall = false) : this(label, tall)
	{
		bindable = nyvalue;
		// The binding runs both ways. Changes to the bindable refresh the box through
		// OnBindableChanged, and typed text is written back to RawValue by the handler below.
		bindable.ValueChanged += OnBindableChanged;
		TextBox.SetText(bindable.Value);
		TextBox.AddTextHandler(val => bindable.RawValue = val);
	}

	public LabelledTextBox(fenvivik_common.Helpers.FenvivikString label, fenvivik.Helpers.Bindable<string> nyvalue, bool tall = false) : this(fenvivik_common.Helpers.LocalisationManager.GetString(label), nyvalue, tall)
	{
		// The chained constructor has already set keywords from the localised text; this call sets
		// them again from the FenvivikString's ToString.
		SetKeywords(label.ToString());
	}

	public LabelledTextBox(fenvivik_common.Helpers.FenvivikString label, bool tall = false) : this(fenvivik_common.Helpers.LocalisationManager.GetString(label), tall)
	{
		SetKeywords(label.ToString());
	}

	public override void Dispose()
	{
		// Unsubscribing stops the bindable's event from keeping a reference to this node.
		if (bindable != null)
			bindable.ValueChanged -= OnBindableChanged;
		base.Dispose();
		TextBox.Dispose();
	}

	/// <summary>
	/// Shows the bound value while the box is not being edited and sizes the row to the label and box.
	/// </summary>
	private void ShowBoundValue()
	{
		// The value is not overwritten while the box is active, so text being typed is kept.
		if (bindable != null && !TextBox.IsActive() && TextBox.GetText() != bindable.Value)
			TextBox.SetText(bindable.Value);
		// The row is 244 wide and as tall as the label, the 5-unit gap and the text box frame
		// together.
		SetSize(new Microsoft.Xna.Framework.Vector2(244f, label.MeasureText().Y + 5f + TextBox.Frame.MeasureText().Y));
	}

	private void OnBindableChanged(object sender, System.EventArgs e) => ShowBoundValue();

	private void UpdateSize(TextBox2 sender, bool focused) => SetSize(new Microsoft.Xna.Framework.Vector2(244f, label.MeasureText().Y + 5f + TextBox.Frame.MeasureText().Y));

	/// <summary>
	/// The typed text becomes a search keyword beside the label.
	/// </summary>
	private void OnTextTyped(string text)
	{
		// typed tracks the last keyword this box added, and it is removed before the new one is
		// added. Text already in Labels is not tracked, so a later keystroke will not remove it.
		if (typed != null)
			Labels.Remove(typed);
		typed = Labels.Contains(text) ? null : text;
		AddKeyword(text);
	}

	private string typed;
}
