/*
 * Rotates the selected hit objects by a typed or dragged angle, clockwise or anticlockwise, about
 * the selection centre or the other origin choice. OnShown records a rotate action and flags the
 * selection on the change history. Each later edit undoes the previous rotation and applies the
 * new one, and closing the form calls CommitChange.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Records;

namespace fenvivik.GameModes.Edit.Forms
{
    public class RotateBy : fenvivik_common.Helpers.pForm 
    {
        private EditorMode2 editor;
        /// <summary>
        /// Signed angle last applied, negative for anticlockwise. It is kept with
        /// useSelectionCentre so ApplyRotation can reverse exactly what it did.
        /// </summary>
        private int appliedAngle;
        private bool useSelectionCentre;
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Label promptLabel;
        private TextBox angleTextBox;
        private Label degreesLabel;
        private RadioButton clockwiseRadio;
        private RadioButton anticlockwiseRadio;
        private RadioButton selectionCentreRadio;
        private RadioButton playfieldCentreRadio;
        private TrackBar angleTrackBar;
        private GroupBox directionGroup;
        private GroupBox originGroup;

        public RotateBy() 
        {
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            editor = EditorMode2.Instance;
            editor.PauseForDialog();

            editor.ChangeHistory.RecordActionWithState(ChangeType.HitObject, ActionType.Rotate, Modifier.Arbitrary, null);

            editor.ChangeHistory.RecordListFlag<HitObject2>(editor.ModeLayer.SelectedHitObject, false);

            angleTextBox.SelectAll();

            base.OnShown(e);
        }

        /// <summary>
        /// Text that is not an integer leaves the last rotation in place. Otherwise the old
        /// rotation is reversed about its old origin before the new one is applied, so edits never
        /// pile up. Example: 30 clockwise followed by 45 anticlockwise rotates by -30 and then by
        /// -45, leaving -45.
        /// </summary>
        private void ApplyRotation()
        {
            int d;

            if (!int.TryParse(angleTextBox.Text, out d))
                return;

            editor.ModeLayer.RotateSelection(-appliedAngle, useSelectionCentre);

            appliedAngle = (anticlockwiseRadio.Checked ? -1 : 1) * d;
            useSelectionCentre = selectionCentreRadio.Checked;

            editor.ModeLayer.RotateSelection(appliedAngle, useSelectionCentre);
        }

        private void clockwiseRadio_CheckedChanged(object sender, EventArgs e)
        {
            // Only this radio and selectionCentreRadio have handlers. Checking the other radio of
            // a group unchecks this one and raises this event as well.
            anticlockwiseRadio.Checked = !clockwiseRadio.Checked;
            ApplyRotation();
        }
        private void angleTextBox_TextChanged(object sender, EventArgs e)
        {
            int i = 0;

            var valid = int.TryParse(angleTextBox.Text, out i);

            okButton.Enabled = valid;

            // okButton is enabled for any integer, but the trackbar only follows values in its
            // -180..180 range, since assigning outside it throws.
            if (valid && (i >= -180) && (i <= 180))
                angleTrackBar.Value = i;

            ApplyRotation();
        }
        private void selectionCentreRadio_CheckedChanged(object sender, EventArgs e)
        {
            playfieldCentreRadio.Checked = !selectionCentreRadio.Checked;
            ApplyRotation();
        }
        private void angleTrackBar_Scroll(object sender, EventArgs e)
        {
            angleTextBox.Text = angleTrackBar.Value.ToString();
        }
        private void okButton_Click(object sender, EventArgs e)
        {
            // With unchanged inputs this reverses and reapplies the same angle, leaving the
            // objects where they were.
            ApplyRotation();
            Close();
        }
        private void cancelButton_Click(object sender, EventArgs e)
        {
            editor.ChangeHistory.CommitChange(true, true);
        }
        private void RotateBy_FormClosing(object sender, FormClosingEventArgs e)
        {
            editor.ChangeHistory.CommitChange(false, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            cancelButton = new Button();
            okButton = new Button();
            promptLabel = new Label();
            angleTextBox = new TextBox();
            degreesLabel = new Label();
            clockwiseRadio = new RadioButton();
            anticlockwiseRadio = new RadioButton();
            directionGroup = new GroupBox();
            originGroup = new GroupBox();
            selectionCentreRadio = new RadioButton();
            playfieldCentreRadio = new RadioButton();
            angleTrackBar = new TrackBar();

            directionGroup.SuspendLayout();
            originGroup.SuspendLayout();
            angleTrackBar.BeginInit();

            SuspendLayout();

            cancelButton.DialogResult = DialogResult.Cancel;

            cancelButton.Location = new System.Drawing.Point(202, 155);
            cancelButton.Name = StringTable.Lookup(1402474478);
            cancelButton.Size = new System.Drawing.Size(86, 34);
            cancelButton.TabIndex = 2;
            cancelButton.Text = StringTable.Lookup(1402474398);
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;

            okButton.Location = new System.Drawing.Point(12, 155);
            okButton.Name = StringTable.Lookup(1402474435);
            okButton.Size = new System.Drawing.Size(182, 34);
            okButton.TabIndex = 1;
            okButton.Text = StringTable.Lookup(1402474487);
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;

            promptLabel.AutoSize = true;
            promptLabel.Location = new System.Drawing.Point(22, 11);
            promptLabel.Name = StringTable.Lookup(1402479489);
            promptLabel.Size = new System.Drawing.Size(162, 14);
            promptLabel.TabIndex = 5;
            promptLabel.Text = StringTable.Lookup(1402479537);

            angleTextBox.Location = new System.Drawing.Point(200, 31);
            angleTextBox.Name = StringTable.Lookup(1402479438);
            angleTextBox.Size = new System.Drawing.Size(48, 20);
            angleTextBox.TabIndex = 0;
            angleTextBox.Text = StringTable.Lookup(1402489514);

            angleTextBox.TextChanged += angleTextBox_TextChanged;

            degreesLabel.AutoSize = true;
            degreesLabel.Location = new System.Drawing.Point(250, 32);
            degreesLabel.Name = StringTable.Lookup(1402479426);
            degreesLabel.Size = new System.Drawing.Size(13, 14);
            degreesLabel.TabIndex = 7;
            degreesLabel.Text = StringTable.Lookup(1402479474);

            clockwiseRadio.AutoSize = true;
            clockwiseRadio.Checked = true;
            clockwiseRadio.Location = new System.Drawing.Point(15, 20);
            clockwiseRadio.Name = StringTable.Lookup(1402479466);
            clockwiseRadio.Size = new System.Drawing.Size(77, 18);
            clockwiseRadio.TabIndex = 8;
            clockwiseRadio.TabStop = true;
            clockwiseRadio.Text = StringTable.Lookup(1402479383);
            clockwiseRadio.UseVisualStyleBackColor = true;

            clockwiseRadio.CheckedChanged += clockwiseRadio_CheckedChanged;

            anticlockwiseRadio.AutoSize = true;
            anticlockwiseRadio.Location = new System.Drawing.Point(15, 41);
            anticlockwiseRadio.Name = StringTable.Lookup(1402479367);
            anticlockwiseRadio.Size = new System.Drawing.Size(103, 18);
            anticlockwiseRadio.TabIndex = 9;
            anticlockwiseRadio.Text = StringTable.Lookup(1402479408);
            anticlockwiseRadio.UseVisualStyleBackColor = true;

            directionGroup.Controls.Add(clockwiseRadio);
            directionGroup.Controls.Add(anticlockwiseRadio);
            directionGroup.Location = new System.Drawing.Point(12, 76);
            directionGroup.Name = StringTable.Lookup(1402479835);
            directionGroup.Size = new System.Drawing.Size(132, 73);
            directionGroup.TabIndex = 10;
            directionGroup.TabStop = false;
            directionGroup.Text = StringTable.Lookup(1402479817);

            originGroup.Controls.Add(selectionCentreRadio);
            originGroup.Controls.Add(playfieldCentreRadio);
            originGroup.Location = new System.Drawing.Point(154, 76);
            originGroup.Name = StringTable.Lookup(1402479865);
            originGroup.Size = new System.Drawing.Size(134, 73);
            originGroup.TabIndex = 11;
            originGroup.TabStop = false;
            originGroup.Text = StringTable.Lookup(1402479850);

            selectionCentreRadio.AutoSize = true;
            selectionCentreRadio.Checked = true;
            selectionCentreRadio.Location = new System.Drawing.Point(15, 20);
            selectionCentreRadio.Name = StringTable.Lookup(1402479773);
            selectionCentreRadio.Size = new System.Drawing.Size(109, 18);
            selectionCentreRadio.TabIndex = 8;
            selectionCentreRadio.TabStop = true;
            selectionCentreRadio.Text = StringTable.Lookup(1402479754);
            selectionCentreRadio.UseVisualStyleBackColor = true;

            selectionCentreRadio.CheckedChanged += selectionCentreRadio_CheckedChanged;

            playfieldCentreRadio.AutoSize = true;
            playfieldCentreRadio.Location = new System.Drawing.Point(15, 41);
            playfieldCentreRadio.Name = StringTable.Lookup(1402479795);
            playfieldCentreRadio.Size = new System.Drawing.Size(116, 18);
            playfieldCentreRadio.TabIndex = 9;
            playfieldCentreRadio.Text = StringTable.Lookup(1402479776);
            playfieldCentreRadio.UseVisualStyleBackColor = true;

            angleTrackBar.LargeChange = 45;
            angleTrackBar.Location = new System.Drawing.Point(20, 30);
            angleTrackBar.Maximum = 180;
            angleTrackBar.Minimum = -180;
            angleTrackBar.Name = StringTable.Lookup(1402479689);
            angleTrackBar.Size = new System.Drawing.Size(174, 42);
            angleTrackBar.TabIndex = 12;
            angleTrackBar.TickFrequency = 45;

            angleTrackBar.Scroll += angleTrackBar_Scroll;
            
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = cancelButton;

            ClientSize = new System.Drawing.Size(297, 201);

            Controls.Add(angleTrackBar);
            Controls.Add(originGroup);
            Controls.Add(directionGroup);
            Controls.Add(degreesLabel);
            Controls.Add(angleTextBox);
            Controls.Add(promptLabel);
            Controls.Add(cancelButton);
            Controls.Add(okButton);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;

            Name = StringTable.Lookup(1402479738);
            
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;

            Text = StringTable.Lookup(1402479723);

            FormClosing += RotateBy_FormClosing;

            directionGroup.ResumeLayout(false);
            directionGroup.PerformLayout();
            originGroup.ResumeLayout(false);
            originGroup.PerformLayout();
            angleTrackBar.EndInit();

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
