/*
 * Runs a dialog for managing the hitsound samples in the current beatmap's folder. It copies
 * chosen .wav or .ogg files into the folder, deletes them, previews them at a chosen volume and
 * sets the editor's default sample or sample set. The names come from a static cache that
 * TimingHelper.getSampleNames fills once, and the cache outlives each dialog until ResetSamples
 * clears it, so imports and deletions update both the list box and the cache. The list's first
 * entry is a localised empty-sample placeholder that handlers treat as no file. Placing a sample
 * as a playback point goes through the editor's change history, and SampleList removes such
 * points.
 */
using fenvivik.Game;
using fenvivik.Graphics;
using fenvivik.Graphics.UserInterface;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameModes.Edit.RecordObjects;
using fenvivik.GameModes.Edit.Objects;
using fenvivik.Audio;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using fenvivik.Helpers;
using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Edit.Forms
{
    /// <summary>
    /// Sample manager for hitsounds.
    /// </summary>
    public class SampleImport : pForm
    {
        private EditorMode2 editor;
        /// <summary>
        /// Shared by every instance and kept between dialogs; it is reloaded only after
        /// ResetSamples sets it to null.
        /// </summary>
        private static List<string> sampleFiles;
        private bool done;
        /// <summary>
        /// The sample now previewing, kept so a new preview or closing the form can stop it first.
        /// </summary>
        private ScaleTracker previewSample;
        private IContainer components;
        private Button button6;
        private Button button5;
        private Button button8;
        private Button button7;
        private Button button2;
        private ListBox lbSamples;
        private NumericUpDown nudPreview;
        private Label label2;
        private Button button9;
        private GroupBox groupBox1;
        private NumericUpDown nudDefaultVolume;
        private CheckBox cbSamplesets;
        private Label label1;
        private ToolTip toolTip1;
        private Button button1;
        private Button btnSamples;

        /// <summary>
        /// Name of the list entry last selected, or empty for the placeholder; the form clears it
        /// on closing.
        /// </summary>
        internal static string selectedSample = String.Empty;

        public SampleImport()
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            // Fetched when shown rather than in the constructor; the default-setting and
            // point-adding handlers all use it.
            editor = EditorMode2.Instance;
            editor.stopPlaying();

            if (sampleFiles == null)
            {
                sampleFiles = TimingHelper.getSampleNames();
            }

            // The placeholder goes at index 0, ahead of the cached names; handlers compare items
            // against this same localised string to detect it.
            lbSamples.Items.Add(LocalisationManager.GetString(FenvivikString.EditorSampleEmpty));
            lbSamples.Items.AddRange(sampleFiles.ToArray());

            base.OnShown(e);
        }

        internal static void ResetSamples()
        {
            if (sampleFiles != null)
                sampleFiles.Clear();
            // Nulling makes the next OnShown call getSampleNames again.
            sampleFiles = null;
        }

        private void button8_Click(object sender, EventArgs e)
        {
            OpenFileDialog SampleOpenDialog = new OpenFileDialog();
            // The text before the pipe is what the dialog shows; the part after it limits choices
            // to .wav and .ogg files.
            SampleOpenDialog.Filter = LocalisationManager.GetString(FenvivikString.EditorSoundSampleFilter) + " (*.wav, *.ogg)|*.wav;*.ogg";
            // show dialog and check whether user selected file
            if (SampleOpenDialog.ShowDialog(GameBase.Form) == DialogResult.OK)
            {
                ImportSample(SampleOpenDialog.FileName);
            }
        }

        /// <summary>
        /// Previews the selected sample at the preview volume, stopping any earlier preview first;
        /// no selection or the placeholder does nothing.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (lbSamples.SelectedItem == null) return;

            string s = lbSamples.SelectedItem.ToString();
            if (s == LocalisationManager.GetString(FenvivikString.EditorSampleEmpty)) return;

            // stop the sample if there is one already playing...
            if (previewSample != null)
            {
                previewSample.Stop(true);
                previewSample = null;
            }

            int id = TimingHelper.GetFileId(s, false, false, false);
            // An id of -1 means no file id was found; then nothing plays and previewSample stays
            // null.
            if (id != -1)
                previewSample = TimingHelper.GetMappedSample(id, (int)nudPreview.Value, 0, false, 1);
        }

        /// <summary>
        /// Copies the file into the beatmap folder under its bare name, loads it and adds the name
        /// to both the list box and the cache. For example, a file clap.wav picked from another
        /// folder becomes clap.wav in the beatmap folder. Any exception shows the failure message,
        /// and if it comes before the adds the list stays unchanged.
        /// </summary>
        private void ImportSample(string fileName)
        {
            try
            {
                // LastIndexOf gives -1 when no separator exists, so adding 1 keeps the whole name.
                string file = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                string destination = Path.Combine(BeatmapManager.GetCurrent().GetFolderPath(), file);

                // Full paths are compared case-insensitively, so a file already in the beatmap
                // folder isn't deleted and then copied onto itself.
                if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
                {
                    if (File.Exists(destination)) //if it already exists, delete it to replace it.
                        File.Delete(destination);

                    // Copy is called without overwrite, so it relies on the delete above to
                    // replace an existing file.
                    File.Copy(fileName, destination);
                }

                //force an instant load.
                int id = TimingHelper.GetFileId(file, false, false, true);

                MessageBox.Show(LocalisationManager.GetString(FenvivikString.EditorSampleImSucceed));
                lbSamples.Items.Add(file);
                sampleFiles.Add(file);

                if (id == 0) //workaround for loading for the first time.
                    NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.EditorSampleImRestart), 2000);
            }
            catch (Exception)
            {
                MessageBox.Show(LocalisationManager.GetString(FenvivikString.EditorSampleImFailed1));
            }
        }

        /// <summary>
        /// With the sample-set box ticked, the two numeric values are passed; otherwise the
        /// selected name is passed at the preview volume, with the placeholder sent as an empty
        /// name.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (cbSamplesets.Checked)
                editor.ModeLayer.SetDefaultSampleSet((int)nudDefaultVolume.Value, (int)nudPreview.Value);
            else
            {
                if (lbSamples.SelectedItem == null)
                {
                    NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.EditorSampleSelect), 2000);
                    return;
                }

                string s = lbSamples.SelectedItem.ToString();
                if (s == LocalisationManager.GetString(FenvivikString.EditorSampleEmpty))
                    editor.ModeLayer.SetDefaultSampleSet(string.Empty, (int)nudPreview.Value);
                else
                    editor.ModeLayer.SetDefaultSampleSet(s, (int)nudPreview.Value);
                
            }
            NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.EditorSampleDefined), 1000);
        }

        private void button6_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Resets the default with zeros, choosing the overload by the same checkbox as
        /// button5_Click.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            if (cbSamplesets.Checked)
                editor.ModeLayer.SetDefaultSampleSet(0, 0);
            else
                editor.ModeLayer.SetDefaultSampleSet(string.Empty, 0);

            NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.EditorSampleReset), 2000);
        }

        /// <summary>
        /// Removes the selected file from the list, the cache and the beatmap folder; no selection
        /// or the placeholder does nothing.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            if (lbSamples.SelectedItem == null) return;
            string operandFile = lbSamples.SelectedItem.ToString();
            if (operandFile == LocalisationManager.GetString(FenvivikString.EditorSampleEmpty)) return;

            TimingHelper.GetFileId(operandFile.Substring(0, operandFile.LastIndexOf('.')));
            // SelectedIndex still points at the entry read above, since nothing has changed the
            // selection yet.
            lbSamples.Items.RemoveAt(lbSamples.SelectedIndex);
            sampleFiles.Remove(operandFile);

            // delete the file itself.
            string destination =  Path.Combine(BeatmapManager.GetCurrent().GetFolderPath(), operandFile);
            if (File.Exists(destination))
                File.Delete(destination);
        }

        private void lbSamples_DoubleClick(object sender, EventArgs e)
        {
            button2_Click(null, null);
        }

        /// <summary>
        /// Adds the selected sample as a locked playback point, which can be undone as one Add.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (lbSamples.SelectedItem == null) return;
            string s = lbSamples.SelectedItem.ToString();
            if (s == LocalisationManager.GetString(FenvivikString.EditorSampleEmpty)) return;

            // The new point is placed at the current time on the background layer at the
            // preview volume; SampleList preselects points at that same time.
            PlaybackPoint testSample = new PlaybackPoint(TimingHelper.GetFileId(s, false, false, false), s, TimingHelper.CurrentTime, LayerType.Background, (int)nudPreview.Value);

            testSample.IsLocked = true;
            // The action is recorded before the point reaches the canvas, and the commit closes
            // that one change.
            editor.ChangeHistory.RecordObjectAction(ChangeType.Event, ActionType.Add, testSample);
            editor.Canvas.Add(testSample);
            editor.ChangeHistory.CommitChange(false, false);

            NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.EditorSampleDefined), 1000);
        }

        /// <summary>
        /// Stops any preview so it doesn't keep playing after the form is gone, and clears the
        /// shared selection.
        /// </summary>
        private void SampleImport_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (previewSample != null) previewSample.Stop(true);
            selectedSample = String.Empty;
        }

        private void btnSamples_Click(object sender, EventArgs e)
        {
            (new SampleList()).ShowDialog(GameBase.Form);
        }

        private void lbSamples_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbSamples.SelectedItem == null)
                return;

            if (lbSamples.SelectedItem.ToString() == LocalisationManager.GetString(FenvivikString.EditorSampleEmpty))
            {
                selectedSample = String.Empty;
                return;
            }

            selectedSample = lbSamples.SelectedItem.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, with names and texts from StringTable. button5 is the accept button
        /// and button6 the cancel button, so Enter sets the default and Escape closes. nudPreview
        /// runs from 8 to the default maximum of 100 in steps of 5, starting at 70.
        /// nudDefaultVolume runs from 0 to 1000.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.button6 = new Button();
            this.button5 = new Button();
            this.button8 = new Button();
            this.button7 = new Button();
            this.button2 = new Button();
            this.lbSamples = new ListBox();
            this.nudPreview = new NumericUpDown();
            this.label2 = new Label();
            this.button9 = new Button();
            this.groupBox1 = new GroupBox();
            this.nudDefaultVolume = new NumericUpDown();
            this.cbSamplesets = new CheckBox();
            this.label1 = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.button1 = new Button();
            this.btnSamples = new Button();
            ((ISupportInitialize)this.nudPreview).BeginInit();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)this.nudDefaultVolume).BeginInit();
            this.SuspendLayout();
            //
            // button6
            //
            this.button6.DialogResult = DialogResult.Cancel;
            this.button6.Location = new Point(333, 305);
            this.button6.Name = StringTable.Lookup(1402482453);
            this.button6.Size = new Size(86, 30);
            this.button6.TabIndex = 4;
            this.button6.Text = StringTable.Lookup(1402474398);
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new EventHandler(this.button6_Click);
            //
            // button5
            //
            this.button5.Location = new Point(283, 219);
            this.button5.Name = StringTable.Lookup(1402479915);
            this.button5.Size = new Size(86, 30);
            this.button5.TabIndex = 3;
            this.button5.Text = StringTable.Lookup(1402480349);
            this.toolTip1.SetToolTip(this.button5, StringTable.Lookup(1402480337));
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new EventHandler(this.button5_Click);
            //
            // button8
            //
            this.button8.Location = new Point(232, 178);
            this.button8.Name = StringTable.Lookup(1402480371);
            this.button8.Size = new Size(86, 30);
            this.button8.TabIndex = 6;
            this.button8.Text = StringTable.Lookup(1402480358);
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new EventHandler(this.button8_Click);
            //
            // button7
            //
            this.button7.Location = new Point(232, 305);
            this.button7.Name = StringTable.Lookup(1402480281);
            this.button7.Size = new Size(86, 30);
            this.button7.TabIndex = 14;
            this.button7.Text = StringTable.Lookup(1402480267);
            this.toolTip1.SetToolTip(this.button7, StringTable.Lookup(1402480319));
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new EventHandler(this.button7_Click);
            //
            // button2
            //
            this.button2.Location = new Point(284, 136);
            this.button2.Name = StringTable.Lookup(1402480220);
            this.button2.Size = new Size(86, 30);
            this.button2.TabIndex = 15;
            this.button2.Text = StringTable.Lookup(1402480207);
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            //
            // lbSamples
            //
            this.lbSamples.FormattingEnabled = true;
            this.lbSamples.ItemHeight = 12;
            this.lbSamples.Location = new Point(8, 11);
            this.lbSamples.Name = StringTable.Lookup(1402480196);
            this.lbSamples.Size = new Size(204, 328);
            this.lbSamples.TabIndex = 16;
            this.lbSamples.SelectedIndexChanged += new EventHandler(this.lbSamples_SelectedIndexChanged);
            this.lbSamples.DoubleClick += new EventHandler(this.lbSamples_DoubleClick);
            //
            // nudPreview
            //
            this.nudPreview.Increment = new decimal(new int[] { 5, 0, 0, 0 });
            this.nudPreview.Location = new Point(95, 58);
            this.nudPreview.Minimum = new decimal(new int[] { 8, 0, 0, 0 });
            this.nudPreview.Name = StringTable.Lookup(1402480244);
            this.nudPreview.Size = new Size(85, 21);
            this.nudPreview.TabIndex = 17;
            this.nudPreview.TextAlign = HorizontalAlignment.Center;
            this.nudPreview.Value = new decimal(new int[] { 70, 0, 0, 0 });
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 60);
            this.label2.Name = StringTable.Lookup(1402502251);
            this.label2.Size = new Size(51, 15);
            this.label2.TabIndex = 18;
            this.label2.Text = StringTable.Lookup(1402478086);
            //
            // button9
            //
            this.button9.Location = new Point(334, 178);
            this.button9.Name = StringTable.Lookup(1402480230);
            this.button9.Size = new Size(85, 29);
            this.button9.TabIndex = 19;
            this.button9.Text = StringTable.Lookup(1402480154);
            this.button9.UseVisualStyleBackColor = true;
            this.button9.Click += new EventHandler(this.button9_Click);
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.nudPreview);
            this.groupBox1.Controls.Add(this.nudDefaultVolume);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cbSamplesets);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(232, 3);
            this.groupBox1.Name = StringTable.Lookup(1402480141);
            this.groupBox1.Size = new Size(187, 119);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = StringTable.Lookup(1402480189);
            //
            // nudDefaultVolume
            //
            this.nudDefaultVolume.Location = new Point(95, 26);
            this.nudDefaultVolume.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudDefaultVolume.Name = StringTable.Lookup(1402480177);
            this.nudDefaultVolume.Size = new Size(85, 21);
            this.nudDefaultVolume.TabIndex = 21;
            this.nudDefaultVolume.TextAlign = HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.nudDefaultVolume, StringTable.Lookup(1402480160));
            //
            // cbSamplesets
            //
            this.cbSamplesets.AutoSize = true;
            this.cbSamplesets.Location = new Point(15, 92);
            this.cbSamplesets.Name = StringTable.Lookup(1402480639);
            this.cbSamplesets.Size = new Size(128, 19);
            this.cbSamplesets.TabIndex = 2;
            this.cbSamplesets.Text = StringTable.Lookup(1402480624);
            this.cbSamplesets.UseVisualStyleBackColor = true;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 28);
            this.label1.Name = StringTable.Lookup(1402502377);
            this.label1.Size = new Size(69, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = StringTable.Lookup(1402480537);
            //
            // button1
            //
            this.button1.Location = new Point(232, 262);
            this.button1.Name = StringTable.Lookup(1402480521);
            this.button1.Size = new Size(86, 30);
            this.button1.TabIndex = 21;
            this.button1.Text = StringTable.Lookup(1402480570);
            this.toolTip1.SetToolTip(this.button1, StringTable.Lookup(1402480557));
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            //
            // btnSamples
            //
            this.btnSamples.Location = new Point(334, 262);
            this.btnSamples.Name = StringTable.Lookup(1402480465);
            this.btnSamples.Size = new Size(86, 30);
            this.btnSamples.TabIndex = 22;
            this.btnSamples.Text = StringTable.Lookup(1402480452);
            this.btnSamples.UseVisualStyleBackColor = true;
            this.btnSamples.Click += new EventHandler(this.btnSamples_Click);
            //
            // SampleImport
            //
            this.AcceptButton = this.button5;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.button6;
            this.ClientSize = new Size(431, 351);
            this.Controls.Add(this.btnSamples);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button9);
            this.Controls.Add(this.lbSamples);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.button8);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.button5);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.Lookup(1402480498);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.Lookup(1402475959);
            this.FormClosing += new FormClosingEventHandler(this.SampleImport_FormClosing);
            ((ISupportInitialize)this.nudPreview).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)this.nudDefaultVolume).EndInit();
            this.ResumeLayout(false);
        }
    }
}
