/*
 * Shows a text box over an OK button; OK, or Enter through AcceptButton, parses the text as an
 * integer and seeks the open editor there.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Asks for a time in milliseconds and moves the editor there.
/// </summary>
internal sealed class GotoTime : Form
{
    private readonly TextBox timeBox = new TextBox { Dock = DockStyle.Top };
    private readonly Button okButton = new Button { Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

    internal GotoTime()
    {
        Controls.Add(timeBox);
        Controls.Add(okButton);
        AcceptButton = okButton;
        okButton.Click += (s, e) =>
        {
            int time;
            // Non-numeric text or no editor instance skips the seek, yet the form still closes.
            if (int.TryParse(timeBox.Text, out time) && EditorMode2.Instance != null)
                EditorMode2.Instance.SeekTo(time);
            Close();
        };
    }
}
