/*
 * A settings dialog that loads values from ConfigBindings into its lists and check boxes, writes
 * each user change straight back to those bindings, and then relaunches or terminates the process.
 * initializeSettings rebuilds every list and selection from the current bindings, and it runs
 * again after a reset and after the checkFullscreen toggle. The release stream read at
 * construction gates the start and reset buttons. Closing has three exits: FormClosing kills the
 * process on Cancel or Windows shutdown, the start button relaunches, and Abort routes to
 * Options_FormClosed.
 */
using fenvivik_common.Updater;
using System;
using System.Drawing;
using System.Windows.Forms;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace fenvivik.Helpers.Forms
{
    public class Configuration : fenvivik_common.Helpers.pFormStyled
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboFrameSync;
        private System.Windows.Forms.CheckBox checkFullscreen;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupWindow;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonResetSettings;
        private System.Windows.Forms.GroupBox groupGraphics;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBuild;
        private System.Windows.Forms.Button buttonUninstall;
        private System.Windows.Forms.ComboBox comboResolution;
        private System.Windows.Forms.CheckBox checkUpdates;
        private System.Windows.Forms.Label labelUpdates;

        /// <summary>
        /// Read once when the form is created, so later combo changes never update it;
        /// comboBuild_SelectedIndexChanged compares against it.
        /// </summary>
        ReleaseStream currentReleaseStream = ConfigBindings.ReleaseChannel.Value;

        /// <summary>
        /// Filled by SidebarOverlay.GetSkinData in initializeSettings; its textLabels become
        /// comboResolution entries, and its Tag picks the selected entry.
        /// </summary>
        CollapsibleSection skin = new CollapsibleSection(null, string.Empty, Vector2.Zero);

        public Configuration()
        {
            InitializeComponent();
            initializeSettings();
        }

        protected void initializeSettings()
        {
            // Setting the same value fires no CheckedChanged, so this line does not loop back into
            // CheckFullscreen_CheckedChanged.
            checkFullscreen.Checked = ConfigBindings.EnableLegacyMods.Value;

            // Each list is cleared before refilling, so repeated calls add no duplicates. Setting
            // SelectedItem fires SelectedIndexChanged, which writes the matched value back to its
            // binding.
            comboBuild.Items.Clear();

            foreach (NamedItem stream in SidebarOverlay.ValidReleaseStreams())
            {
                comboBuild.Items.Add(stream);
                if ((ReleaseStream)stream.Value == ConfigBindings.ReleaseChannel.Value)
                    comboBuild.SelectedItem = stream;
            }

            comboFrameSync.Items.Clear();

            foreach (NamedItem fs in SidebarOverlay.ValidFrameSync())
            {
                comboFrameSync.Items.Add(fs);
                if ((FrameSync)fs.Value == ConfigBindings.FrameSyncMode.Value)
                    comboFrameSync.SelectedItem = fs;
            }

            comboResolution.Items.Clear();

            SidebarOverlay.GetSkinData(skin);

            foreach (TextSprite sprite in skin.textLabels)
            {
                // GlyphSprite labels are left out of the list.
                if (sprite is GlyphSprite)
                    continue;
                NamedItem skinEntry = new NamedItem(sprite.GetDisplayName(), sprite.ConstructionString);
                comboResolution.Items.Add(skinEntry);
                if ((string)sprite.ConstructionString == (string)skin.Tag)
                    comboResolution.SelectedItem = skinEntry;
            }
            checkUpdates.Checked = ConfigBindings.EnableHitCircleNumbers.Value;
        }

        protected void buttonStartFenvivik_Click(object sender, System.EventArgs e)
        {
            // OK is set first. If the relaunch throws, the result becomes Abort, and the
            // FormClosed handler reacts to that by calling Options_FormClosed.
            DialogResult = DialogResult.OK;

            try
            {
                ConfigBindings.CreateConfigRegistryKey();
                FenvivikMain.RelaunchAndExit();
            }
            catch
            {
                DialogResult = DialogResult.Abort;
            }

            this.Close();
        }

        protected void buttonResetSettings_Click(object sender, System.EventArgs e)
        {
            // Only these five bindings are reset. ReleaseChannel, EnableLegacyMods and
            // EnableHitCircleNumbers keep their values, and initializeSettings then reloads the
            // controls.
            ConfigBindings.FrameSyncMode.ResetToDefault();
            ConfigBindings.LastPlayedPage.ResetToDefault();
            ConfigBindings.CacheSizeMb.ResetToDefault();
            ConfigBindings.ScrollSpeed.ResetToDefault();
            ConfigBindings.ThreadCount.ResetToDefault();
            initializeSettings();
        }

        /// <summary>
        /// Also wired to buttonUninstall's Click. Any error from creating the registry key is
        /// ignored, so LogFailureAndTerminate always runs.
        /// </summary>
        private void Options_FormClosed(object sender, System.EventArgs e)
        {
            try
            {
                ConfigBindings.CreateConfigRegistryKey();
            }
            catch
            {
            }
            FenvivikMain.LogFailureAndTerminate(false, null);
        }

        private void Options_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown || DialogResult == DialogResult.Cancel)
            {
                FenvivikMain.KillCurrentProcess();
            }
        }

        private void comboBuild_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ConfigBindings.ReleaseChannel.Value = (ReleaseStream)((NamedItem)comboBuild.SelectedItem).Value;

            // Both buttons stay enabled only while the chosen stream equals the one read at
            // construction.
            this.buttonStart.Enabled = currentReleaseStream == ConfigBindings.ReleaseChannel.Value;
            this.buttonResetSettings.Enabled = currentReleaseStream == ConfigBindings.ReleaseChannel.Value;
        }

        private void comboFrameSync_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ConfigBindings.FrameSyncMode.Value = (FrameSync)((NamedItem)comboFrameSync.SelectedItem).Value;
        }

        private void CheckFullscreen_CheckedChanged(object sender, System.EventArgs e)
        {
            ConfigBindings.EnableLegacyMods.Value = checkFullscreen.Checked;
            // The rebuild reselects a resolution entry. That fires
            // comboResolution_SelectedIndexChanged, which now writes to the bindings chosen by the
            // new flag value.
            initializeSettings();
        }

        private void comboResolution_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            NamedItem resolution = (NamedItem)comboResolution.SelectedItem;
            // An entry with no value stands in for the next one. For example, if index 2 is null
            // and there are 5 items, item 3 is used. If it is the last item, nothing is written.
            if (resolution.Value == null)
            {
                if (comboResolution.Items.Count > comboResolution.SelectedIndex + 1)
                    resolution = (NamedItem)comboResolution.Items[comboResolution.SelectedIndex + 1];
                else
                    return;
            }

            // A value of "1280x720" gives width 1280 and height 720.
            string[] numbers = ((string)resolution.Value).Split('x');

            int width = int.Parse(numbers[0]);
            int height = int.Parse(numbers[1]);

            // With the legacy flag set, the pair goes to ScrollSpeed and ThreadCount. Otherwise it
            // goes to LastPlayedPage and CacheSizeMb.
            if (ConfigBindings.EnableLegacyMods.Value)
            {
                ConfigBindings.ScrollSpeed.Value = width;
                ConfigBindings.ThreadCount.Value = height;
                return;
            }

            ConfigBindings.LastPlayedPage.Value = width;
            ConfigBindings.CacheSizeMb.Value = height;
        }

        private void checkUpdates_CheckedChanged(object sender, System.EventArgs e)
        {
            ConfigBindings.EnableHitCircleNumbers.Value = checkUpdates.Checked;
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
            this.groupGraphics = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBuild = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonUninstall = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonResetSettings = new System.Windows.Forms.Button();
            this.groupWindow = new System.Windows.Forms.GroupBox();
            this.comboResolution = new System.Windows.Forms.ComboBox();
            this.checkFullscreen = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboFrameSync = new System.Windows.Forms.ComboBox();
            this.labelUpdates = new System.Windows.Forms.Label();
            this.checkUpdates = new System.Windows.Forms.CheckBox();
            this.groupGraphics.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupWindow.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupGraphics
            // 
            this.groupGraphics.Controls.Add(this.label4);
            this.groupGraphics.Controls.Add(this.comboBuild);
            this.groupGraphics.Location = new System.Drawing.Point(13, 142);
            this.groupGraphics.Name = "groupGraphics";
            this.groupGraphics.Size = new System.Drawing.Size(336, 69);
            this.groupGraphics.TabIndex = 4;
            this.groupGraphics.TabStop = false;
            this.groupGraphics.Text = "Graphics";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(5, 33);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(89, 15);
            this.label4.TabIndex = 1;
            this.label4.Text = "Default skin :";
            // 
            // comboBuild
            // 
            this.comboBuild.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBuild.FormattingEnabled = true;
            this.comboBuild.Location = new System.Drawing.Point(99, 30);
            this.comboBuild.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.comboBuild.Name = "comboResolution";
            this.comboBuild.Size = new System.Drawing.Size(227, 21);
            this.comboBuild.TabIndex = 0;
            this.comboBuild.SelectedIndexChanged += new System.EventHandler(this.comboBuild_SelectedIndexChanged);
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.FromArgb(85, 85, 85);
            this.panel2.Controls.Add(this.buttonUninstall);
            this.panel2.Controls.Add(this.buttonStart);
            this.panel2.Controls.Add(this.buttonResetSettings);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 228);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(361, 141);
            this.panel2.TabIndex = 8;
            // 
            // buttonUninstall
            // 
            this.buttonUninstall.FlatAppearance.BorderColor = Color.DimGray;
            this.buttonUninstall.FlatAppearance.BorderSize = 0;
            this.buttonUninstall.FlatAppearance.MouseDownBackColor = Color.FromArgb(205, 18, 18);
            this.buttonUninstall.FlatAppearance.MouseOverBackColor = Color.FromArgb(180, 44, 44);
            this.buttonUninstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonUninstall.Font = new System.Drawing.Font("Yu Mincho", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUninstall.ForeColor = System.Drawing.Color.White;
            this.buttonUninstall.Location = new System.Drawing.Point(7, 98);
            this.buttonUninstall.Name = "buttonUninstall";
            this.buttonUninstall.Size = new System.Drawing.Size(350, 35);
            this.buttonUninstall.TabIndex = 7;
            this.buttonUninstall.Text = "Uninstall this build";
            this.buttonUninstall.UseVisualStyleBackColor = true;
            this.buttonUninstall.Click += new System.EventHandler(this.Options_FormClosed);
            // 
            // buttonStart
            // 
            this.buttonStart.FlatAppearance.BorderColor = Color.DimGray;
            this.buttonStart.FlatAppearance.BorderSize = 0;
            this.buttonStart.FlatAppearance.MouseDownBackColor = Color.FromArgb(61, 172, 220);
            this.buttonStart.FlatAppearance.MouseOverBackColor = Color.FromArgb(50, 127, 161);
            this.buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStart.Font = new System.Drawing.Font("Yu Mincho", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStart.ForeColor = System.Drawing.Color.White;
            this.buttonStart.Location = new System.Drawing.Point(7, 14);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(350, 35);
            this.buttonStart.TabIndex = 2;
            this.buttonStart.Text = "Start fenvivik!";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStartFenvivik_Click);
            // 
            // buttonResetSettings
            // 
            this.buttonResetSettings.FlatAppearance.BorderColor = Color.DimGray;
            this.buttonResetSettings.FlatAppearance.BorderSize = 0;
            this.buttonResetSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonResetSettings.Font = new System.Drawing.Font("Yu Mincho", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonResetSettings.ForeColor = System.Drawing.Color.White;
            this.buttonResetSettings.Location = new System.Drawing.Point(7, 57);
            this.buttonResetSettings.Name = "buttonResetSettings";
            this.buttonResetSettings.Size = new System.Drawing.Size(350, 35);
            this.buttonResetSettings.TabIndex = 6;
            this.buttonResetSettings.Text = "Reset Settings";
            this.buttonResetSettings.UseVisualStyleBackColor = true;
            this.buttonResetSettings.Click += new System.EventHandler(this.buttonResetSettings_Click);
            // 
            // groupWindow
            // 
            this.groupWindow.Controls.Add(this.checkUpdates);
            this.groupWindow.Controls.Add(this.labelUpdates);
            this.groupWindow.Controls.Add(this.comboResolution);
            this.groupWindow.Controls.Add(this.checkFullscreen);
            this.groupWindow.Controls.Add(this.label2);
            this.groupWindow.Controls.Add(this.label1);
            this.groupWindow.Controls.Add(this.comboFrameSync);
            this.groupWindow.Location = new System.Drawing.Point(12, 12);
            this.groupWindow.Name = "groupWindow";
            this.groupWindow.Size = new System.Drawing.Size(336, 122);
            this.groupWindow.TabIndex = 1;
            this.groupWindow.TabStop = false;
            this.groupWindow.Text = "General";
            // 
            // comboResolution
            // 
            this.comboResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboResolution.FormattingEnabled = true;
            this.comboResolution.Location = new System.Drawing.Point(100, 25);
            this.comboResolution.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.comboResolution.Name = "comboBuild";
            this.comboResolution.Size = new System.Drawing.Size(141, 21);
            this.comboResolution.TabIndex = 3;
            this.comboResolution.SelectedIndexChanged += new System.EventHandler(this.comboResolution_SelectedIndexChanged);
            // 
            // checkFullscreen
            // 
            this.checkFullscreen.AutoSize = true;
            this.checkFullscreen.ForeColor = System.Drawing.Color.Black;
            this.checkFullscreen.Location = new System.Drawing.Point(248, 27);
            this.checkFullscreen.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.checkFullscreen.Name = "checkFullscreen";
            this.checkFullscreen.Size = new System.Drawing.Size(83, 19);
            this.checkFullscreen.TabIndex = 2;
            this.checkFullscreen.Text = "Fullscreen";
            this.checkFullscreen.UseVisualStyleBackColor = true;
            this.checkFullscreen.CheckedChanged += new System.EventHandler(this.CheckFullscreen_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(5, 29);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 15);
            this.label2.TabIndex = 1;
            this.label2.Text = "fenvivik! Build :";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(5, 58);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Frame Rate :";
            // 
            // comboFrameSync
            // 
            this.comboFrameSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFrameSync.FormattingEnabled = true;
            this.comboFrameSync.Location = new System.Drawing.Point(100, 55);
            this.comboFrameSync.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.comboFrameSync.Name = "comboFrameSync";
            this.comboFrameSync.Size = new System.Drawing.Size(227, 21);
            this.comboFrameSync.TabIndex = 0;
            this.comboFrameSync.SelectedIndexChanged += new System.EventHandler(this.comboFrameSync_SelectedIndexChanged);
            // 
            // labelUpdates
            // 
            this.labelUpdates.AutoSize = true;
            this.labelUpdates.Location = new System.Drawing.Point(5, 87);
            this.labelUpdates.Name = "ppdp";
            this.labelUpdates.Size = new System.Drawing.Size(54, 15);
            this.labelUpdates.TabIndex = 4;
            this.labelUpdates.Text = "Updates :";
            // 
            // checkUpdates
            // 
            this.checkUpdates.AutoSize = true;
            this.checkUpdates.Location = new System.Drawing.Point(100, 87);
            this.checkUpdates.Name = "ppvp";
            this.checkUpdates.Size = new System.Drawing.Size(132, 19);
            this.checkUpdates.TabIndex = 5;
            this.checkUpdates.Text = "Check on startup";
            this.checkUpdates.UseVisualStyleBackColor = true;
            this.checkUpdates.CheckedChanged += new System.EventHandler(this.checkUpdates_CheckedChanged);
            // 
            // Configuration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;

            this.ClientSize = new System.Drawing.Size(361, 369);

            this.Controls.Add(this.groupGraphics);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupWindow);
            this.Font = new System.Drawing.Font("Yu Mincho", 9F);
            this.ForeColor = System.Drawing.Color.Black;
            
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Configuration";
            this.Opacity = 1D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "fenvivik! Launcher Configuration";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Options_FormClosing);
            this.FormClosed += (s, e) => { if (DialogResult == DialogResult.Abort) Options_FormClosed(s, e); };


            this.groupGraphics.ResumeLayout(false);
            this.groupGraphics.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.groupWindow.ResumeLayout(false);
            this.groupWindow.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
