using System.Drawing;
using System.Windows.Forms;

namespace fenvivik.Input
{
    /// <summary>
    /// A window text box kept out of sight that does the typing (caret, selection, clipboard, IME)
    /// for a game text box.
    /// </summary>
    internal class ImeTextBox : TextBox
    {
        internal ImeTextBox()
        {
            TabStop = false;
            BorderStyle = BorderStyle.None;
            Size = new Size(1, 1);
            Location = new Point(-100, -100);
        }

        /// <summary>
        /// Enter and Escape end the input instead of sounding the window's beep.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r' || e.KeyChar == (char)27)
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
