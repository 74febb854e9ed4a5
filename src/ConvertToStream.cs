/*
 * Turns the first selected slider into a run of circles. The dialog reads a count between 2 and
 * 64, and its OK button calls Convert with that count and then closes. Convert removes the slider
 * and places circles evenly in time from its start to its end, all between BeginChange and
 * CommitChange in the editor's change history.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Replaces the selected slider by circles placed along its path, one per beat division.
/// </summary>
internal sealed class ConvertToStream : Form
{
    private readonly NumericUpDown countUpDown = new NumericUpDown { Dock = DockStyle.Top, Minimum = 2, Maximum = 64, Value = 4 };
    private readonly Button okButton = new Button { Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

    internal ConvertToStream()
    {
        Controls.Add(countUpDown);
        Controls.Add(okButton);
        AcceptButton = okButton;
        okButton.Click += (s, e) => { Convert((int)countUpDown.Value); Close(); };
    }

    private static void Convert(int count)
    {
        EditorMode2 editor = EditorMode2.Instance;
        SliderObject slider = editor?.ModeLayer.SelectedObjects.Find(h => h is SliderObject) as SliderObject;
        // Nothing happens when no editor is open, no slider is selected or the slider has no
        // control points.
        if (slider == null || slider.ControlPoints.Count == 0)
            return;
        editor.ChangeHistory.BeginChange(ChangeType.HitObject, null);
        // Length is at least 1, so the times stay in order even for a zero-length slider.
        int start = slider.StartTime, length = Math.Max(1, slider.EndTime - slider.StartTime);
        editor.RemoveHitObject(slider, true);
        for (int i = 0; i < count; i++)
        {
            // count is at least 2, so there is no division by zero. For 4 circles over 1000 to
            // 1600 ms, the circles fall at 1000, 1200, 1400 and 1600 ms.
            float share = (float)i / (count - 1);
            // The last circle takes EndPosition itself rather than a position looked up by time.
            Microsoft.Xna.Framework.Vector2 position = i == count - 1 ? slider.EndPosition : slider.PositionAtTime(start + (int)(share * length));
            editor.ModeLayer.PlaceCircle(position, start + (int)(share * length));
        }
        editor.ChangeHistory.CommitChange(false, false);
    }
}
