/*
 * Adjusts two volume settings live: music through TimingHelper.Volume and editing sounds through
 * TimingHelper.HitsoundEditVolume. OnShown copies both current values into the sliders and their
 * number readouts. Each slider's Scroll handler then writes its position straight back to the
 * setting, so changes take effect at once and there is no confirm or cancel step.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Edit.Forms
{
    public class VolumeDialog : pForm
    {
        #region Designer generated code

        private IContainer components = null;

        private TrackBar volumeSlider;
        private Label pv1;
        private Label pv2;
        private TrackBar soundSlider;
        private Label prs4;
        private Label label2;

        #endregion

        /// <summary>
        /// Constructor. Set up form.
        /// </summary>
        public VolumeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the dialog is shown set the slider position to the current settings.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            // Both sliders run from 0 to 100 (Maximum 100, default Minimum 0); a setting outside
            // that range makes the TrackBar Value assignment throw ArgumentOutOfRangeException.
            volumeSlider.Value = TimingHelper.Volume.Value;
            soundSlider.Value = TimingHelper.HitsoundEditVolume.Value;

            // pv2 and prs4 are the numeric readouts to the right of the music and editing sliders.
            pv2.Text = TimingHelper.Volume.Value.ToString();
            prs4.Text = TimingHelper.HitsoundEditVolume.Value.ToString();
            
            base.OnShown(e);
        }

        /// <summary>
        /// Scroll fires for user movement, not for the Value assignments in OnShown, so showing the
        /// dialog does not write the settings back.
        /// </summary>
        private void volumeSlider_Scroll(object sender, EventArgs e)
        {
            pv2.Text = volumeSlider.Value.ToString();
            TimingHelper.Volume.Value = volumeSlider.Value;
        }

        private void soundSlider_Scroll(object sender, EventArgs e)
        {
            prs4.Text = soundSlider.Value.ToString();
            TimingHelper.HitsoundEditVolume.Value = soundSlider.Value;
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
            this.volumeSlider = new System.Windows.Forms.TrackBar();
            this.pv1 = new System.Windows.Forms.Label();
            this.pv2 = new System.Windows.Forms.Label();
            this.prs4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.soundSlider = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.volumeSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.soundSlider)).BeginInit();
            this.SuspendLayout();
            // 
            // volumeSlider
            // 
            this.volumeSlider.Location = new System.Drawing.Point(51, 12);
            this.volumeSlider.Maximum = 100;
            this.volumeSlider.Name = "volumeSlider";
            this.volumeSlider.Size = new System.Drawing.Size(240, 45);
            this.volumeSlider.TabIndex = 0;
            this.volumeSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.volumeSlider.Scroll += new System.EventHandler(this.volumeSlider_Scroll);
            // 
            // pv1
            // 
            this.pv1.AutoSize = true;
            this.pv1.Location = new System.Drawing.Point(8, 17);
            this.pv1.Name = "pv1";
            this.pv1.Size = new System.Drawing.Size(35, 12);
            this.pv1.TabIndex = 1;
            this.pv1.Text = "Music";
            // 
            // pv2
            // 
            this.pv2.AutoSize = true;
            this.pv2.Location = new System.Drawing.Point(296, 17);
            this.pv2.Name = "pv2";
            this.pv2.Size = new System.Drawing.Size(11, 12);
            this.pv2.TabIndex = 2;
            this.pv2.Text = "2";
            // 
            // prs4
            // 
            this.prs4.AutoSize = true;
            this.prs4.Location = new System.Drawing.Point(296, 52);
            this.prs4.Name = "prs4";
            this.prs4.Size = new System.Drawing.Size(11, 12);
            this.prs4.TabIndex = 5;
            this.prs4.Text = "2";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "Editing";
            // 
            // soundSlider
            // 
            this.soundSlider.Location = new System.Drawing.Point(51, 47);
            this.soundSlider.Maximum = 100;
            this.soundSlider.Name = "soundSlider";
            this.soundSlider.Size = new System.Drawing.Size(240, 45);
            this.soundSlider.TabIndex = 3;
            this.soundSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.soundSlider.Scroll += new System.EventHandler(this.soundSlider_Scroll);
            // 
            // VolumeDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(324, 89);
            this.Controls.Add(this.prs4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.soundSlider);
            this.Controls.Add(this.pv2);
            this.Controls.Add(this.pv1);
            this.Controls.Add(this.volumeSlider);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VolumeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Volume Control";
            ((System.ComponentModel.ISupportInitialize)(this.volumeSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.soundSlider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
