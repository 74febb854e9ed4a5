/*
 * Scales the editor's selected hit objects live from a dialog, then completes the recorded change
 * when the dialog closes. OnShown locks the editor, records the selection under a Scale action and
 * applies a factor of 1. After that, the slider, text box, mode radio buttons and axis check boxes
 * all lead to the parameterless updateValues. It first scales by the reciprocal of the last
 * factor, using the remembered axes and mode, and then applies the new factor. The closing handler
 * finishes the change history on every close path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using fenvivik_common.Helpers;
using fenvivik.Helpers;
using fenvivik.GameModes.Edit.Records;
using Point = System.Drawing.Point;

#pragma warning disable 1591

namespace fenvivik.GameModes.Edit.Forms
{
    public class ScaleBy : Form
    {
#pragma warning restore 1591
        #region Designer generated code

        /// <summary>
        /// Captured in OnShown and null before then, so every handler that uses it depends on
        /// OnShown having run.
        /// </summary>
        private EditorMode2 realityEdit;
        /// <summary>
        /// The factor, mode and axes of the scale last applied to the selection, which updateValues
        /// uses for its reversing step. lastScaleX and lastScaleY start false, so the first
        /// reversing step passes (1, 1).
        /// </summary>
        private float lastValue;
        private bool lastScaleBoth;
        private bool lastScaleX;
        private bool lastScaleY;

        /// <summary>
        /// Bounds of the scale factor. barValue works in thousandths of these, so 0.5 and 2 match
        /// slider positions 500 and 2000.
        /// </summary>
        private float min = 0.5f;
        private float max = 2;

        private IContainer components = null;
        private GroupBox gbMode;
        private GroupBox gbAffects;
        private RadioButton rbScaleObjects;
        private RadioButton rbScaleTimes;
        private Button ok;
        private Button cancel;
        private TrackBar barValue;
        private Label lblMin;
        private TextBox txtValue;
        private Label lblMax;
        private CheckBox cbScaleX;
        private CheckBox cbScaleY;

        #endregion

        /// <summary>
        /// The minimum value the user can enter.
        /// </summary>
        public float MinScale { 
            get {
                return min;
            }
            set {
                // Converts to thousandths and truncates, so 0.2505 becomes 250 and is stored as
                // 0.25. A value at or above the current maximum throws, so raise MaxScale before
                // raising MinScale past the old maximum.
                int val = (int)(value * 1000);

                if (val >= max * 1000)
                    throw new ArgumentOutOfRangeException();

                min = val * .001f;
                barValue.Minimum = val;
            }
        }

        /// <summary>
        /// The maximum value the user can enter.
        /// </summary>
        public float MaxScale { 
            get {
                return max;
            }
            set {
                int val = (int)(value * 1000);

                // Mirrors the MinScale check: lower MinScale first when moving the whole range
                // downward.
                if (val <= min * 1000)
                    throw new ArgumentOutOfRangeException();

                max = val * .001f;
                barValue.Maximum = val;
            }
        }

        /// <summary>
        /// Constructor. Set up form.
        /// </summary>
        public ScaleBy()
        {
            InitializeComponent();
            // The designer sets the slider minimum to 100; this replaces it with the field's 0.5
            // (500) and puts the thumb at that bottom position.
            barValue.Minimum = (int)(min * 1000);
            barValue.Value = barValue.Minimum;
        }

        /// <summary>
        /// Load the edit record grid when the dialog is displayed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown (EventArgs e)
        {
            realityEdit = EditorMode2.Instance;

            // Lock map for edit
            realityEdit.Lock();
            // Recorded before any ScaleSelection call, so the record captures the selection as it
            // was before this dialog scaled it.
            realityEdit.ChangeHistory.RecordListAction<HitObject2>(ChangeType.HitObject, ActionType.Scale, realityEdit.ModeLayer.SelectedHitObject);

            // Intialize slider with value of 100%
            lastValue = 1;
            // Forced sync puts both the slider and the text box at 1.00 whatever has focus.
            updateValues(1, true);

            // Select textbox text
            txtValue.SelectAll();
            base.OnShown(e);
        }

        /// <summary>
        /// Apply the selected scaling transformation.
        /// </summary>
        private void updateValues ()
        {
            // Slider positions are thousandths, e.g. 1250 gives 1.25.
            float newScaleValue = barValue.Value * .001f;
            // Reversing step: each axis scaled last time gets the reciprocal of the last factor.
            // After 1.5 on both axes this is (0.667, 0.667); an axis that was not scaled gets 1.
            Vector2 scale = new Vector2(
                lastScaleX ? 1 / lastValue : 1,
                lastScaleY ? 1 / lastValue : 1);

            // Passes the previous mode rather than the current radio state, so a mode switch
            // reverses with the mode the scale was applied in.
            realityEdit.ModeLayer.ScaleSelection(scale, lastScaleBoth);

            // The state is saved before the new scale is applied, so the next call reverses
            // exactly what the line below applies.
            lastValue = newScaleValue;
            lastScaleBoth = rbScaleObjects.Checked;
            lastScaleX = cbScaleX.Checked;
            lastScaleY = cbScaleY.Checked;

            // The new factor goes only on the axes checked now, e.g. 2.0 with both checked gives
            // (2, 2). With neither checked it is (1, 1).
            scale = new Vector2(
                lastScaleX ? newScaleValue : 1,
                lastScaleY ? newScaleValue : 1);
            
            realityEdit.ModeLayer.ScaleSelection(scale, rbScaleObjects.Checked);
        }

        /// <summary>
        /// Update the textbox value with the new trackbar value.
        /// </summary>
        /// <param name="value">The new value calculated by the trackbar.</param>
        /// <param name="forceSync">Update the textbox value even if it has focus.</param>
        private void updateValues(float value, bool forceSync)
        {
            // Clamps into the current bounds: with the defaults, 3 becomes 2 and 0.1 becomes 0.5.
            float newValue = Math.Max(Math.Min(value, max), min);
            int num = (int)(newValue * 1000);

            // A focused control is left alone unless forced, so the user's typing is not
            // rewritten. Typing 3 moves the slider to 2000, but the text box keeps "3".
            if (!barValue.Focused || forceSync)
                barValue.Value = num;

            if (!txtValue.Focused || forceSync) {
                // Two decimals, e.g. 1.5 shows as "1.50".
                txtValue.Text = newValue.ToString("N2");
            }

            // The applied factor is read back from barValue.Value, not taken from newValue.
            updateValues();
        }

        
        /// <summary>
        /// Convenience handler to set the radio buttons' checked values.
        /// </summary>
        private void AlternateScaleMode (object sender, EventArgs e)
        {
            // Only rbScaleTimes is wired to this handler, so rbScaleObjects is kept as its inverse
            // here before the scale is reapplied in the new mode.
            rbScaleObjects.Checked = !rbScaleTimes.Checked;
            updateValues();
        }

        /// <summary>        
        /// Text edit handler; sets slider value.
        /// </summary>
        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            float value;

            // Empty or half-typed text that does not parse is ignored, and the current scale stays
            // as it is.
            if (!Single.TryParse(txtValue.Text, out value))
                return;

            updateValues(value, false);
        }

        /// <summary>
        /// Set text value.
        /// </summary>
        private void barValue_Scroll(object sender, EventArgs e)
        {
            float value = barValue.Value * .001f;

            updateValues(value, false);
        }

        /// <summary>
        /// Close the dialog.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Close the dialog.
        /// </summary>
        private void cancel_Click(object sender, EventArgs e)
        {
            realityEdit.ChangeHistory.CommitChange(true, true);
            Close();
        }

        /// <summary>
        /// Parse checkbox set and call update.
        /// </summary>
        private void cbScaleX_CheckedChanged(object sender, EventArgs e)
        {
            // Reapplies the scale with the new axis set. OK is disabled while neither axis is
            // checked, since the applied scale is then (1, 1).
            updateValues();
            ok.Enabled = cbScaleX.Checked || cbScaleY.Checked;
        }

        /// <summary>
        /// Parse checkbox set and call update.
        /// </summary>
        private void cbScaleY_CheckedChanged(object sender, EventArgs e)
        {
            updateValues();
            ok.Enabled = cbScaleX.Checked || cbScaleY.Checked;
        }

        /// <summary>
        /// Finish the recorded change when the dialog is closing.
        /// </summary>
        private void ScaleBy_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for every close, including the OK button and the window's close box.
            // Mono closes a modal form on the Cancel button's DialogResult before its Click handler runs.
            if (DialogResult == DialogResult.Cancel)
                realityEdit.ChangeHistory.CommitChange(true, true);
            // Every close ends with this call, after the Cancel-only call above.
            realityEdit.ChangeHistory.CommitChange(false, false);
        }

        /// <summary>
        /// Refresh form size.
        /// </summary>
        private void barValue_MouseCaptureChanged(object sender, EventArgs e)
        {
            // Runs when the slider gains or loses mouse capture, such as at the start and end of a
            // drag.
            realityEdit.RecalculateFormSize(true, false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            gbMode = new GroupBox();
            rbScaleObjects = new RadioButton();
            rbScaleTimes = new RadioButton();
            cancel = new Button();
            barValue = new TrackBar();
            lblMin = new Label();
            txtValue = new TextBox();
            lblMax = new Label();
            ok = new Button();
            gbAffects = new GroupBox();
            cbScaleY = new CheckBox();
            cbScaleX = new CheckBox();
            gbMode.SuspendLayout();
            ((ISupportInitialize)barValue).BeginInit();
            gbAffects.SuspendLayout();
            SuspendLayout();
            // 
            // gbMode
            // 
            gbMode.Controls.Add(rbScaleObjects);
            gbMode.Controls.Add(rbScaleTimes);
            gbMode.Location = new Point(12, 73);
            gbMode.Name = "gbMode";
            gbMode.Size = new Size(144, 73);
            gbMode.TabIndex = 19;
            gbMode.TabStop = false;
            gbMode.Text = "Scale based on";
            // 
            // rbScaleObjects
            // 
            rbScaleObjects.AutoSize = true;
            rbScaleObjects.Checked = true;
            rbScaleObjects.Location = new Point(10, 20);
            rbScaleObjects.Name = "rbScaleObjects";
            rbScaleObjects.Size = new Size(108, 19);
            rbScaleObjects.TabIndex = 8;
            rbScaleObjects.TabStop = true;
            rbScaleObjects.Text = "Object position";
            rbScaleObjects.UseVisualStyleBackColor = true;
            // 
            // rbScaleTimes
            // 
            rbScaleTimes.AutoSize = true;
            rbScaleTimes.Location = new Point(10, 41);
            rbScaleTimes.Name = "rbScaleTimes";
            rbScaleTimes.Size = new Size(111, 19);
            rbScaleTimes.TabIndex = 9;
            rbScaleTimes.Text = "Timestamp only";
            rbScaleTimes.UseVisualStyleBackColor = true;
            rbScaleTimes.CheckedChanged += AlternateScaleMode;
            // 
            // cancel
            // 
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(162, 152);
            cancel.Name = "cancel";
            cancel.Size = new Size(95, 34);
            cancel.TabIndex = 15;
            cancel.Text = "Cancel";
            cancel.UseVisualStyleBackColor = true;
            cancel.Click += cancel_Click;
            // 
            // barValue
            // 
            barValue.LargeChange = 100;
            barValue.Location = new Point(12, 28);
            barValue.Maximum = 2000;
            barValue.Minimum = 100;
            barValue.Name = "barValue";
            barValue.Size = new Size(174, 45);
            barValue.SmallChange = 10;
            barValue.TabIndex = 20;
            barValue.TickFrequency = 100;
            barValue.Value = 100;
            barValue.Scroll += barValue_Scroll;
            barValue.MouseCaptureChanged += barValue_MouseCaptureChanged;
            // 
            // lblMin
            // 
            lblMin.AutoSize = true;
            lblMin.Location = new Point(242, 30);
            lblMin.Name = "lblMin";
            lblMin.Size = new Size(15, 15);
            lblMin.TabIndex = 17;
            lblMin.Text = "1";
            // 
            // txtValue
            // 
            txtValue.Location = new Point(192, 29);
            txtValue.Name = "txtValue";
            txtValue.Size = new Size(48, 23);
            txtValue.TabIndex = 13;
            txtValue.Text = "1.00";
            txtValue.TextChanged += txtValue_TextChanged;
            // 
            // lblMax
            // 
            lblMax.AutoSize = true;
            lblMax.Location = new Point(14, 9);
            lblMax.Name = "lblMax";
            lblMax.Size = new Size(207, 15);
            lblMax.TabIndex = 16;
            lblMax.Text = "Scale each object between Start & End:";
            // 
            // ok
            // 
            ok.Location = new Point(12, 152);
            ok.Name = "ok";
            ok.Size = new Size(144, 34);
            ok.TabIndex = 14;
            ok.Text = "OK";
            ok.UseVisualStyleBackColor = true;
            ok.Click += ok_Click;
            // 
            // gbAffects
            // 
            gbAffects.Controls.Add(cbScaleY);
            gbAffects.Controls.Add(cbScaleX);
            gbAffects.Location = new Point(162, 73);
            gbAffects.Name = "gbAffects";
            gbAffects.Size = new Size(94, 73);
            gbAffects.TabIndex = 21;
            gbAffects.TabStop = false;
            gbAffects.Text = "Set scale on";
            // 
            // cbScaleY
            // 
            cbScaleY.AutoSize = true;
            cbScaleY.Checked = true;
            cbScaleY.CheckState = CheckState.Checked;
            cbScaleY.Location = new Point(9, 42);
            cbScaleY.Name = "cbScaleY";
            cbScaleY.Size = new Size(57, 19);
            cbScaleY.TabIndex = 1;
            cbScaleY.Text = "Y-Axis";
            cbScaleY.UseVisualStyleBackColor = true;
            cbScaleY.CheckedChanged += cbScaleY_CheckedChanged;
            // 
            // cbScaleX
            // 
            cbScaleX.AutoSize = true;
            cbScaleX.Checked = true;
            cbScaleX.CheckState = CheckState.Checked;
            cbScaleX.Location = new Point(9, 20);
            cbScaleX.Name = "cbScaleX";
            cbScaleX.Size = new Size(57, 19);
            cbScaleX.TabIndex = 0;
            cbScaleX.Text = "X-Axis";
            cbScaleX.UseVisualStyleBackColor = true;
            cbScaleX.CheckedChanged += cbScaleX_CheckedChanged;
            // 
            // ScaleBy
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(268, 198);
            Controls.Add(gbAffects);
            Controls.Add(gbMode);
            Controls.Add(cancel);
            Controls.Add(barValue);
            Controls.Add(lblMin);
            Controls.Add(txtValue);
            Controls.Add(lblMax);
            Controls.Add(ok);
            Font = new Font("Lucida Sans Unicode", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ScaleBy";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Scale Selection";
            TopMost = true;
            FormClosing += ScaleBy_FormClosing;
            gbMode.ResumeLayout(false);
            gbMode.PerformLayout();
            ((ISupportInitialize)barValue).EndInit();
            gbAffects.ResumeLayout(false);
            gbAffects.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
