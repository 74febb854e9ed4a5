/*
 * A small dialog holding X and Y boxes bounded to the 512 by 384 playfield. On OK it passes the
 * typed point to MoveSelection on the open editor, then closes. When no editor is open it just
 * closes.
 */
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Moves the selected objects to the X and Y typed in.
/// </summary>
internal sealed class CoordinateForm : Form
{
    /// <summary>
    /// NumericUpDown's Minimum defaults to 0, so X covers 0 to 512.
    /// </summary>
    private readonly NumericUpDown xUpDown = new NumericUpDown { Dock = DockStyle.Top, Maximum = 512 };
    private readonly NumericUpDown yUpDown = new NumericUpDown { Dock = DockStyle.Top, Maximum = 384 };
    private readonly Button okButton = new Button { Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

    internal CoordinateForm()
    {
        Controls.Add(xUpDown);
        Controls.Add(yUpDown);
        Controls.Add(okButton);
        AcceptButton = okButton;
        okButton.Click += (s, e) =>
        {
            EditorMode2 editor = EditorMode2.Instance;
            if (editor != null)
                editor.ModeLayer.MoveSelection(new Microsoft.Xna.Framework.Vector2((float)xUpDown.Value, (float)yUpDown.Value), true);
            Close();
        };
    }
}
