/*
 * Lists the playback points on the editor canvas and removes the selected ones as one undoable
 * change. Points at the current time start out selected, and because SampleImport places its
 * points at the current time, they arrive selected.
 */
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameModes.Edit.RecordObjects;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Edit.Forms
{
    public class SampleList : pForm
    {
        private EditorMode2 editor;
        private IContainer components;
        private ListBox listBox1;
        private Button button1;
        private Button button3;

        public SampleList()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            // Fetched when shown, since the canvas's points are read here and removed later.
            editor = EditorMode2.Instance;

            foreach (PlaybackPoint sample in editor.Canvas.Samples)
            {
                listBox1.Items.Add(sample);

                // Points at the current time are preselected, the time given to points
                // placed from the import dialog.
                if (sample.Time == TimingHelper.CurrentTime)
                {
                    // MultiExtended selection lets several points be preselected.
                    listBox1.SetSelected(listBox1.Items.Count - 1, true);
                }
            }

            base.OnShown(e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Records one Remove action, flags and removes each selected point, then commits once;
        /// with nothing selected no change is recorded. Because this button's DialogResult is
        /// Cancel, the modal dialog closes after the click.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItems == null || listBox1.SelectedItems.Count == 0)
                return;

            editor.ChangeHistory.RecordObjectAction(ChangeType.Event, ActionType.Remove, null);
            foreach (PlaybackPoint sample in listBox1.SelectedItems)
            {

                editor.ChangeHistory.RecordObjectFlag(sample, false);
                editor.Canvas.Remove(sample);
            }
            editor.ChangeHistory.CommitChange(false, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBox1 = new ListBox();
            this.button1 = new Button();
            this.button3 = new Button();
            this.SuspendLayout();
            //
            // listBox1
            //
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 12;
            this.listBox1.Location = new Point(12, 12);
            this.listBox1.Name = StringTable.Lookup(1402480196);
            this.listBox1.SelectionMode = SelectionMode.MultiExtended;
            this.listBox1.Size = new Size(262, 328);
            this.listBox1.TabIndex = 17;
            //
            // button1
            //
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(187, 350);
            this.button1.Name = StringTable.Lookup(1402480415);
            this.button1.Size = new Size(87, 30);
            this.button1.TabIndex = 18;
            this.button1.Text = StringTable.Lookup(1402480401);
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            //
            // button3
            //
            this.button3.DialogResult = DialogResult.Cancel;
            this.button3.Location = new Point(12, 350);
            this.button3.Name = StringTable.Lookup(1402480230);
            this.button3.Size = new Size(159, 30);
            this.button3.TabIndex = 19;
            this.button3.Text = StringTable.Lookup(1402480154);
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            //
            // SampleList
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.button1;
            this.ClientSize = new Size(286, 392);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.listBox1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.Lookup(1402480389);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.Lookup(1402480436);
            this.ResumeLayout(false);
        }
    }
}
