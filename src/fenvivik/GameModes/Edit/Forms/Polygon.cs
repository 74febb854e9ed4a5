/*
 * Lays out a regular polygon of hit objects in the editor and keeps it inside the 512 by 384
 * playfield. When the form is shown it pauses the editor, opens a change on the history, seeds the
 * distance and places the first polygon. After that, each control change calls PlacePolygon again
 * through UpdatePolygon with the current vertex count, repeat count, angle and spacing. Distance
 * edits are capped by GetMaxDistance, and vertex-count edits are rolled back when
 * VerticesFitInPlayfield rejects them. CommitChange runs on close unless the editor is snapping.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;
using Point = System.Drawing.Point;

namespace fenvivik.GameModes.Edit.Forms
{
    public class Polygon : fenvivik_common.Helpers.pForm
    {
        private EditorMode2 editor;
        /// <summary>
        /// Distance in spacing units waiting to be put back on the trackbar; -1 means none is held.
        /// ApplyDistance fills it on the first angle scroll, and the angle trackbar's MouseUp
        /// clears it.
        /// </summary>
        private double pendingDistance = -1;
        /// <summary>
        /// Vertex count last passed to PlacePolygon, used to roll back verticesUpDown when a new
        /// count would leave the playfield.
        /// </summary>
        private decimal lastVertexCount;
        /// <summary>
        /// Set only while verticesUpDown is being reverted, so the ValueChanged raised by that
        /// assignment returns at once instead of validating again.
        /// </summary>
        private bool suppressEvents;
        private IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private TrackBar distanceTrackBar;
        private Button okButton;
        private Label distanceLabel;
        private Label angleLabel;
        private TrackBar angleTrackBar;
        private Label distanceValueLabel;
        private Label angleValueLabel;
        private Label repeatCountLabel;
        private Label verticesLabel;
        private NumericUpDown repeatCountUpDown;
        private NumericUpDown verticesUpDown;
        private Label descriptionLabel;
        public Polygon()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns the largest spacing at which every vertex stays on the playfield for the current
        /// count, angle and selection centre. It turns the trackbar spacing into a distance and
        /// then into a radius with CircumradiusFromSide. For each vertex off the playfield, the
        /// radius is cut to the distance from the centre to the clamped point, and the side is
        /// recomputed with SideFromCircumradius. The last side is converted back to spacing with
        /// the same velocity and tick values.
        /// </summary>
        private double GetMaxDistance()
        {
            // The trackbar stores tenths, so a value of 15 means a spacing of 1.5.
            var scaleValue = distanceTrackBar.Value / 10.0;
            var vertices = (int)verticesUpDown.Value;

            double distance;
            int i;
            double requiredVelocity;

            var angle = FactorialTable.ToRadians((float)angleTrackBar.Value);
            var mpTick =
                TimingHelper.BeatLengthAt(editor.CurrentBeatLength(), false) /
                editor.SavedVolume;
            var sliderVelocity =
                editor.ModeLayer.Timeline.SliderVelocityAt(TimingHelper.CurrentTime);

            requiredVelocity =
                EditorMode2.SpacingToDistance(scaleValue, sliderVelocity, mpTick);

            distance =
                FactorialTable.CircumradiusFromSide(requiredVelocity, vertices);

            var point = editor.ModeLayer.GetSelectionCentre(true);

            // Vertices after a shrink are placed with the reduced radius, so the radius can only
            // decrease as the loop runs.
            for (i = 0; i < vertices; i++)
            {
                var current =
                    FactorialTable.PolygonVertex(distance, vertices, point, angle, i);

                if (GameBase.Window.IsOnPlayfield(current)) continue;

                var required =
                    Vector2.Distance(ClampToPlayfield(current, point), point);

                if (required >= distance) continue;

                distance     = required;
                requiredVelocity =
                    FactorialTable.SideFromCircumradius(distance, vertices);
            }

            return EditorMode2.DistanceToSpacing(
                requiredVelocity,
                sliderVelocity,
                mpTick
            );
        }
        /// <summary>
        /// Places the vertices the same way as GetMaxDistance but never shrinks them, and returns
        /// false as soon as one vertex at the current spacing lies off the playfield.
        /// </summary>
        private bool VerticesFitInPlayfield()
        {
            var scaleValue = distanceTrackBar.Value / 10.0;
            var vertices = (int)verticesUpDown.Value;

            var angle = FactorialTable.ToRadians((float)angleTrackBar.Value);

            var mpTick =
                TimingHelper.BeatLengthAt(editor.CurrentBeatLength(), false) /
                editor.SavedVolume;

            var sliderVelocity =
                editor.ModeLayer.Timeline.SliderVelocityAt(TimingHelper.CurrentTime);

            var required =
                FactorialTable.CircumradiusFromSide(
                    EditorMode2.SpacingToDistance(scaleValue, sliderVelocity, mpTick), 
                    vertices);

            var point = editor.ModeLayer.GetSelectionCentre(true);

            for (int i = 0; i < vertices; i++)
            {
                var current = 
                    FactorialTable.PolygonVertex(required, vertices, point, angle, i);

                if (!GameBase.Window.IsOnPlayfield(current))
                    return false;
            }

            return true;
        }
        protected override void OnShown(EventArgs e)
        {
            // The editor is fetched here, so every handler that uses it depends on OnShown having
            // run first.
            editor = EditorMode2.Instance;
            editor.PauseForDialog();

            // The change is opened before anything is placed so all polygon edits fall inside it,
            // and commitAllowed stays false until the setup below is done.
            editor.ChangeHistory.BeginChange(ChangeType.HitObject, null);
            editor.ChangeHistory.commitAllowed = false;
            
            verticesUpDown.Select();

            // Seeding pendingDistance makes ApplyDistance write the configured value into the
            // trackbar (times 10) and then cap it. Resetting it to -1 afterwards keeps the first
            // angle scroll from restoring this value.
            pendingDistance = ConfigBindings.BackgroundDim.Value;
            ApplyDistance();
            pendingDistance = -1;

            editor.ModeLayer.ClearSelection();
            editor.ModeLayer.SetCurveMode(SliderEditor.EditorCurveMode.None);

            editor.SetDialogLock(false);

            editor.ChangeHistory.commitAllowed = true;

            base.OnShown(e);

            UpdatePolygon();

            if (editor.IsSnapping)
            {
                editor.IsPlaying = true;
            }
        }
        private double ClampToTrackBar(TrackBar trackBar, double value)
        {
            return FactorialTable.ClampToRange(value, trackBar.Minimum, trackBar.Maximum);
        }
        /// <summary>
        /// Pulls an off-playfield vertex back along its line to the centre. Only one edge is
        /// tested, chosen by X before Y, so a point beyond both the left and top sides is cut
        /// against the left edge. Example: a vertex at (600, 200) crosses x = 512, and the result
        /// is where its line to the centre meets that edge.
        /// </summary>
        private Vector2 ClampToPlayfield(Vector2 position, Vector2 centre)
        {
            var path = new PathSegment(position, centre);

            PathSegment edge;

            if (position.X < 0f)
            {
                edge = new PathSegment(
                    Vector2.Zero,
                    new Vector2(0f, 384f));
            }
            else if (position.X > 512f)
            {
                edge = new PathSegment(
                    new Vector2(512f, 0f),
                    new Vector2(512f, 384f));
            }
            else if (position.Y < 0f)
            {
                edge = new PathSegment(
                    Vector2.Zero,
                    new Vector2(512f, 0f));
            }
            else if (position.Y > 384f)
            {
                edge = new PathSegment(
                    new Vector2(0f, 384f),
                    new Vector2(512f, 384f));
            }
            else
            {
                // Points inside 0..512 by 0..384 are returned unchanged.
                return position;
            }

            return FactorialTable.LineIntersection(path, edge);
        }
        /// <summary>
        /// Stores the vertex count as the new rollback target before placing, and passes the angle
        /// in radians and the spacing as trackbar / 10.
        /// </summary>
        private void UpdatePolygon()
        {
            lastVertexCount = verticesUpDown.Value;

            editor.ModeLayer.PlacePolygon(
                (int)verticesUpDown.Value,
                (int)repeatCountUpDown.Value,
                FactorialTable.ToRadians((float)angleTrackBar.Value),
                distanceTrackBar.Value / 10.0
            );
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            base.Close();
        }
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // When the form is shown modally, the button's DialogResult also closes it, so
            // Polygon_FormClosing runs after this call.
            editor.ChangeHistory.CommitChange(true, true);
        }

        private void distanceTrackBar_Scroll(object sender, EventArgs e)
        {
            if (suppressEvents) return;

            // Caps the dragged value at GetMaxDistance × 10 and keeps it within the trackbar's
            // range, since assigning a Value outside Minimum..Maximum throws. Example: dragging to
            // 25 when the maximum spacing is 1.8 leaves 18.
            distanceTrackBar.Value =
                (int)ClampToTrackBar(distanceTrackBar,
                    Math.Min(GetMaxDistance() * 10, distanceTrackBar.Value));

            UpdatePolygon();
        }
        private void distanceTrackBar_ValueChanged(object sender, EventArgs e)
        {
            distanceValueLabel.Text = 
                string.Format(StringTable.Lookup(1402479327),
                    distanceTrackBar.Value / 10.0);
        }
        private void angleTrackBar_Scroll(object sender, EventArgs e)
        {
            if (suppressEvents) return;

            // Re-caps the distance for the new angle before the label and polygon update. While
            // the thumb is held, this first restores the distance saved at the start of the drag,
            // so an angle that shrank the distance does not shrink it for good.
            ApplyDistance();

            angleValueLabel.Text =
                string.Format(StringTable.Lookup(1402479311),
                    angleTrackBar.Value);

            UpdatePolygon();
        }
        private void angleTrackBar_MouseUp(object sender, EventArgs e)
        {
            pendingDistance = -1;
        }
        private void repeatCountUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdatePolygon();

            editor.IsPlaying = true;
        }
        private void verticesUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (suppressEvents) return;

            // A count that cannot fit is undone by writing lastVertexCount back with
            // suppressEvents set, so the nested ValueChanged does nothing and the placed polygon
            // stays as it was.
            if (!VerticesFitInPlayfield())
            {
                suppressEvents = true;
                verticesUpDown.Value = lastVertexCount;
                suppressEvents = false;

                return;
            }

            UpdatePolygon();

            editor.IsPlaying = true;
        }

        private void Polygon_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the editor is snapping, the form closes without CommitChange, resuming
            // playback and setting the dialog lock instead.
            if (editor.IsSnapping)
            {
                editor.IsPlaying = true;
                editor.SetDialogLock(true);

                return;
            }

            editor.ChangeHistory.CommitChange(false, false);
        }

        /// <summary>
        /// With no pending distance, remembers the current trackbar spacing; otherwise writes the
        /// remembered spacing back (×10) before capping. Example: a drag starting at 2.0 stores
        /// 2.0, an angle limited to 1.2 sets 12, and a later angle with more room restores 20 and
        /// caps it again.
        /// </summary>
        private void ApplyDistance()
        {
            if (pendingDistance == -1)
            {
                pendingDistance = distanceTrackBar.Value / 10.0;
            }
            else
            {
                distanceTrackBar.Value = (int)(pendingDistance * 10);
            }

            distanceTrackBar.Value =
                (int)ClampToTrackBar(distanceTrackBar,
                    Math.Min(GetMaxDistance() * 10, distanceTrackBar.Value));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// The distance trackbar's range is MaxLimit × 10 so it holds tenths, the angle trackbar
        /// runs 0 to 180 degrees, verticesUpDown starts at its minimum of 3, and repeatCountUpDown
        /// runs from 1 to 10.
        /// </summary>
        private void InitializeComponent()
        {
            cancelButton = new Button();
            distanceTrackBar = new TrackBar();
            okButton = new Button();
            distanceLabel = new Label();
            angleLabel = new Label();
            angleTrackBar = new TrackBar();
            distanceValueLabel = new Label();
            angleValueLabel = new Label();
            repeatCountLabel = new Label();
            verticesLabel = new Label();
            repeatCountUpDown = new NumericUpDown();
            verticesUpDown = new NumericUpDown();
            descriptionLabel = new Label();

            distanceTrackBar.BeginInit();
            angleTrackBar.BeginInit();
            repeatCountUpDown.BeginInit();
            verticesUpDown.BeginInit();

            SuspendLayout();
            
            cancelButton.DialogResult = DialogResult.Cancel;

            cancelButton.Location = new Point(242, 163);
            cancelButton.Name = StringTable.Lookup(1402474478);
            cancelButton.Size = new Size(95, 34);
            cancelButton.TabIndex = 15;
            cancelButton.Text = StringTable.Lookup(1402474398);
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;

            distanceTrackBar.Location = new Point(138, 40);
            distanceTrackBar.Maximum = (int)ConfigBindings.BackgroundDim.MaxLimit * 10;
            distanceTrackBar.Minimum = 1;
            distanceTrackBar.Name = StringTable.Lookup(1402479300);
            distanceTrackBar.Size = new Size(205, 45);
            distanceTrackBar.TabIndex = 1;
            distanceTrackBar.Value = 1;

            distanceTrackBar.ValueChanged += distanceTrackBar_ValueChanged;
            distanceTrackBar.Scroll += distanceTrackBar_Scroll;

            okButton.Location = new Point(10, 163);
            okButton.Name = StringTable.Lookup(1402474435);
            okButton.Size = new Size(226, 34);
            okButton.TabIndex = 14;
            okButton.Text = StringTable.Lookup(1402474487);
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;

            distanceLabel.AutoSize = true;
            distanceLabel.Location = new Point(12, 45);
            distanceLabel.Name = StringTable.Lookup(1402479353);
            distanceLabel.Size = new Size(89, 17);
            distanceLabel.TabIndex = 22;
            distanceLabel.Text = StringTable.Lookup(1402479341);

            angleLabel.AutoSize = true;
            angleLabel.Location = new Point(12, 81);
            angleLabel.Name = StringTable.Lookup(1402479257);
            angleLabel.Size = new Size(79, 17);
            angleLabel.TabIndex = 23;
            angleLabel.Text = StringTable.Lookup(1402479241);

            angleTrackBar.Location = new Point(138, 77);
            angleTrackBar.Maximum = 180;
            angleTrackBar.Name = StringTable.Lookup(1402479286);
            angleTrackBar.Size = new Size(205, 45);
            angleTrackBar.TabIndex = 24;
            angleTrackBar.TickFrequency = 45;

            angleTrackBar.Scroll += angleTrackBar_Scroll;
            angleTrackBar.MouseUp += angleTrackBar_MouseUp;

            distanceValueLabel.AutoSize = true;
            distanceValueLabel.Location = new Point(110, 46);
            distanceValueLabel.Name = StringTable.Lookup(1402479272);
            distanceValueLabel.Size = new Size(15, 17);
            distanceValueLabel.TabIndex = 25;
            distanceValueLabel.Text =
                string.Format(StringTable.Lookup(1402479327),
                    distanceTrackBar.Value / 10.0);

            angleValueLabel.AutoSize = true;
            angleValueLabel.Location = new Point(110, 81);
            angleValueLabel.Name = StringTable.Lookup(1402479193);
            angleValueLabel.Size = new Size(20, 17);
            angleValueLabel.TabIndex = 26;
            angleValueLabel.Text = StringTable.Lookup(1402479175);

            repeatCountLabel.AutoSize = true;
            repeatCountLabel.Location = new Point(27, 127);
            repeatCountLabel.Name = StringTable.Lookup(1402479230);
            repeatCountLabel.Size = new Size(49, 17);
            repeatCountLabel.TabIndex = 27;
            repeatCountLabel.Text = StringTable.Lookup(1402479214);

            verticesLabel.AutoSize = true;
            verticesLabel.Location = new Point(186, 127);
            verticesLabel.Name = StringTable.Lookup(1402479201);
            verticesLabel.Size = new Size(43, 17);
            verticesLabel.TabIndex = 28;
            verticesLabel.Text = StringTable.Lookup(1402479123);

            repeatCountUpDown.Location = new Point(76, 124);
            repeatCountUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            repeatCountUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            repeatCountUpDown.Name = StringTable.Lookup(1402479110);
            repeatCountUpDown.Size = new Size(62, 21);
            repeatCountUpDown.TabIndex = 29;
            repeatCountUpDown.TextAlign = HorizontalAlignment.Center;
            repeatCountUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });

            repeatCountUpDown.ValueChanged += repeatCountUpDown_ValueChanged;

            verticesUpDown.Location = new Point(253, 125);
            verticesUpDown.Minimum = new decimal(3);
            verticesUpDown.Name = StringTable.Lookup(1402479158);
            verticesUpDown.Size = new Size(77, 21);
            verticesUpDown.TabIndex = 30;
            verticesUpDown.TextAlign = HorizontalAlignment.Center;
            verticesUpDown.Value = new decimal(new int[] { 3, 0, 0, 0 });

            verticesUpDown.ValueChanged += verticesUpDown_ValueChanged;

            descriptionLabel.AutoSize = true;
            descriptionLabel.Location = new Point(15, 13);
            descriptionLabel.Name = StringTable.Lookup(1402502251);
            descriptionLabel.Size = new Size(300, 17);
            descriptionLabel.TabIndex = 31;
            descriptionLabel.Text = StringTable.Lookup(1402479143);

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;

            ClientSize = new Size(349, 213);

            Controls.Add(descriptionLabel);
            Controls.Add(verticesUpDown);
            Controls.Add(repeatCountUpDown);
            Controls.Add(verticesLabel);
            Controls.Add(repeatCountLabel);
            Controls.Add(angleValueLabel);
            Controls.Add(distanceValueLabel);
            Controls.Add(angleLabel);
            Controls.Add(distanceLabel);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(angleTrackBar);
            Controls.Add(distanceTrackBar);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;

            Name = StringTable.Lookup(1402479599);

            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;

            Text = StringTable.Lookup(1402479585);
            TopMost = true;

            FormClosing += Polygon_FormClosing;

            distanceTrackBar.EndInit();
            angleTrackBar.EndInit();
            repeatCountUpDown.EndInit();
            verticesUpDown.EndInit();

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
