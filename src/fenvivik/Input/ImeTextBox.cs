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
            // Mono's text box scrolls its caret in steps of a third of its width, so it needs a width that
            // divides into steps (1 pixel loops for ever); placed left of the window, it stays out of sight.
            Size = new Size(100, 20);
            Location = new Point(-200, -100);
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
