/*
 * Shows a standard message box owned by a 1x1 form that is kept off the taskbar, brought to the
 * front and made topmost, so the dialog is raised with it. Open splash screens are closed before
 * the box appears. The shorter overloads use a fixed title, the OK button and a warning icon.
 */
using System.Drawing;
using System.Windows.Forms;
using fenvivik.Helpers.Forms;

namespace fenvivik.Helpers
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string message) =>
            Show(message, "fenvivik!");

        public static DialogResult Show(string message, string title) =>
            Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons) =>
            Show(message, title, buttons, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            SplashScreen.CloseAll();

            // The owner form exists only to parent the dialog and is never shown to the user as a
            // window of its own.
            var owner = new Form();
            owner.ShowInTaskbar = false;
            owner.Size = new Size(1, 1);
            owner.StartPosition = FormStartPosition.Manual;

            var bounds = SystemInformation.VirtualScreen;
            owner.Location = new Point(bounds.Bottom + 10, bounds.Right + 10);

            // The owner is shown and focused before TopMost is set, so it is an active, visible
            // window when it becomes the dialog's parent.
            owner.Show();
            owner.Focus();
            owner.BringToFront();
            owner.TopMost = true;

            var result = MessageBox.Show(owner, message, title, buttons, icon);
            // MessageBox.Show blocks until the user answers, so the owner can be disposed right
            // after it returns.
            owner.Dispose();
            return result;
        }
    }
}
