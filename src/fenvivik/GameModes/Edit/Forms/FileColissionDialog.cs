/*
 * Shows a fixed-size dialog with the local and package file details and one button per
 * DialogOption, and records the clicked option in Result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Edit.Forms
{
    /// <summary>
    /// Asks whether a local file is replaced by the package's copy; the two copies' sizes and times are shown side by side.
    /// </summary>
    public class FileColissionDialog : pForm
    {
        public enum DialogOption
        {
            Yes,
            No,
            YesToAll,
            NoToAll
        }

        /// <summary>
        /// Stays No when the dialog closes without a button click; a click also sets DialogResult
        /// to OK.
        /// </summary>
        internal DialogOption Result = DialogOption.No;

        public FileColissionDialog(string localPath, int localLength, DateTime localTime, string packagePath, long packageLength, DateTime packageTime)
        {
            Text = System.IO.Path.GetFileName(localPath);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 110);
            Controls.Add(new Label { Text = localPath + "\n" + localLength + " | " + localTime, Location = new Point(10, 8), Size = new Size(420, 30) });
            Controls.Add(new Label { Text = packagePath + "\n" + packageLength + " | " + packageTime, Location = new Point(10, 40), Size = new Size(420, 30) });
            foreach (DialogOption option in Enum.GetValues(typeof(DialogOption)))
            {
                // Copied into a local so each click handler keeps its own option.
                DialogOption chosen = option;
                // Buttons step 105 pixels by enum value: NoToAll (3) sits at x 325 and ends at
                // 425, inside the 440-wide client area; a fifth member would start at 430.
                Button button = new Button { Text = GeneralHelper.FormatEnum(option.ToString()), Location = new Point(10 + (int)option * 105, 76), Size = new Size(100, 25) };
                button.Click += (s, e) => { Result = chosen; DialogResult = DialogResult.OK; };
                Controls.Add(button);
            }
        }
    }
}
