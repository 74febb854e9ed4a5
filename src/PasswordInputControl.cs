/// <summary>
/// Text box that also hides text and handles keyboard input.
/// </summary>
internal sealed partial class PasswordInputControl : fenvivik.Input.TextInputControl
{
    /// <summary>
    /// The real text, kept in step with the inner box by OnTextChanged and by the Text setter.
    /// </summary>
    private string actualText;

    public PasswordInputControl(TextBox2 textBox) : base(textBox)
    {
        // The initial text is stored before the change handler is attached.
        StoreText(((System.Windows.Forms.Control)InnerTextBox).Text);
        SetTextChangedHandler(new fenvivik_common.Helpers.VoidDelegate(OnTextChanged));
        OnKey += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
    }

    public override string Text
    {
        get
        {
            // Returns one asterisk per character in the inner box and never the text itself; for
            // example, "abc" reads back as "***".
            return MaskText('*', ((System.Windows.Forms.Control)InnerTextBox).Text.Length);
        }
        set
        {
            // The setter passes the real text to the base and keeps its own copy of it.
            base.Text = value;
            StoreText(value);
        }
    }

    private void StoreText(string text)
    {
        actualText = text;
    }

    private static string MaskText(char mask, int length)
    {
        return new string(mask, length);
    }

    private void OnTextChanged()
    {
        StoreText(((System.Windows.Forms.Control)InnerTextBox).Text);
    }

    /// <summary>
    /// A password can't be copied or cut out of the box.
    /// </summary>
    private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // Ctrl+C and Ctrl+X are marked handled and their key presses suppressed.
        if (e.Control && (e.KeyCode == System.Windows.Forms.Keys.C || e.KeyCode == System.Windows.Forms.Keys.X))
            e.Handled = e.SuppressKeyPress = true;
    }
}
