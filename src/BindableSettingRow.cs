internal sealed partial class BindableSettingRow : DisposableNode
{
    internal ProgressIndicator Slider;
    private TextSprite label;
    private fenvivik.Helpers.BindableDouble bindable;
    private double initialValue;
    private string extraText;
    private string tooltip;
    private bool allowReset;
    private bool notifyChanges = true;

    public BindableSettingRow(fenvivik_common.Helpers.FenvivikString text, fenvivik.Helpers.BindableDouble bindable, string extraText = null, bool allowReset = true, string tooltip = null)
        : this(fenvivik_common.Helpers.LocalisationManager.GetString(text), bindable, extraText, allowReset, tooltip)
    {
        // The enum name becomes an extra search keyword, beside the localised text added by the
        // other constructor.
        this.AddKeyword(text.ToString());
    }

    public BindableSettingRow(string localised, fenvivik.Helpers.BindableDouble bindable, string extraText = null, bool allowReset = true, string tooltip = null)
    {
        this.bindable = bindable;
        this.initialValue = bindable.Value;
        this.extraText = extraText;
        this.allowReset = allowReset;
        this.tooltip = tooltip;
        // Keeps the slider in step when the setting changes elsewhere; Dispose removes this
        // handler.
        bindable.ValueChanged += new System.EventHandler(this.OnValueChanged);
        this.label = new TextSprite(localised, 12f, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        this.label.HoverText = tooltip ?? localised;
        this.Sprite.Add(this.label);
        // The row first takes the label's measured size. The slider then starts 5 px after the
        // label and fills the rest of 244 px, so a 100 px label gives x 105 and width 139.
        this.SetSize(this.label.MeasureText());
        this.Slider = new ProgressIndicator(this.Sprite, bindable.MinLimit, bindable.MaxLimit, bindable.Value, new Microsoft.Xna.Framework.Vector2(this.GetSize().X + 5f, this.GetSize().Y / 2f),
            (int)(244f - this.GetSize().X - 5f));
        this.Slider.ChangedHandler += new ProgressIndicator.VisibilityHandler(this.OnValueChanged);
        this.Slider.IsActive = true;
        // The slider scale is 1 for integer settings and 0.01 for other doubles.
        this.Slider.Scale = (bindable is fenvivik.Helpers.BindableInt) ? 1.0 : 0.01;
        this.AddKeyword(localised);
        this.FinishLayout();
    }

    public override void Dispose()
    {
        base.Dispose();
        this.Slider.Dispose();
        this.bindable.ValueChanged -= new System.EventHandler(this.OnValueChanged);
    }

    private void OnValueChanged(object sender, System.EventArgs e)
    {
        if (notifyChanges)
            this.Slider.Value = this.bindable.Value;
        // The hover text gains extraText only from the first change on; the constructor sets it
        // without extraText.
        this.label.HoverText = (this.tooltip ?? this.label.Text) + this.extraText;
    }

    /// <summary>
    /// The slider moved: its value goes to the setting without echoing back into the slider.
    /// </summary>
    private void OnValueChanged(bool finished)
    {
        notifyChanges = false;
        this.bindable.Value = this.Slider.Value;
        notifyChanges = true;
    }
}
