/*
 * Records slider control points that the editor adds, and replays them. storeObject and
 * replaceObjects collect each distinct point, and ApplyState takes the points out of their sliders
 * on undo and inserts them again for any other state. Every insertion or removal is followed by a
 * refresh of that slider. ReleaseStorage hands the list to removeList before the base release.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Slider control points added by the editor: undo takes them out again, redo puts them back at
/// their index.
/// </summary>
internal class AddPointAction : HitObjectAction
{
    /// <summary>
    /// Each point knows its slider and its index, so the list alone is enough to rebuild or undo
    /// the change.
    /// </summary>
    protected List<HitObjectRecord.ObjectPoint> points = new List<HitObjectRecord.ObjectPoint>();

    internal AddPointAction(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.AddPoint;
    }

    protected override bool usesActiveStorage => false;

    protected override void storeObject(object obj)
    {
        HitObjectRecord.ObjectPoint point = obj as HitObjectRecord.ObjectPoint;
        // Objects that are not ObjectPoints are ignored, and a point already held is not added
        // twice.
        if (point != null && !points.Contains(point))
            points.Add(point);
    }

    protected override void replaceObjects(object obj)
    {
        storeObject(obj);
    }

    internal override bool IsStorageEmpty()
    {
        // Always returns true; the points live in the list rather than in the base storage.
        return true;
    }

    internal override bool HasBackupData()
    {
        return points.Count > 0;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(points);
        base.ReleaseStorage();
    }

    protected void InsertPoints()
    {
        foreach (HitObjectRecord.ObjectPoint point in points)
        {
            SliderObject slider = point.GetHitObjectSlider();
            // The index is clamped to the current count, so Insert never goes out of range: a
            // point recorded at index 5 on a slider that now has 3 points is appended at index 3.
            int index = System.Math.Min(point.GetPointIndex(), slider.ControlPoints.Count);
            slider.ControlPoints.Insert(index, point.position);
            Refresh(slider);
        }
    }

    protected void RemovePoints()
    {
        // Walked backwards so the later points are taken out before the earlier indices shift.
        for (int i = points.Count - 1; i >= 0; i--)
        {
            SliderObject slider = points[i].GetHitObjectSlider();
            int index = points[i].GetPointIndex();
            // An index past the end is skipped, but the slider is still refreshed.
            if (index < slider.ControlPoints.Count)
                slider.ControlPoints.RemoveAt(index);
            Refresh(slider);
        }
    }

    private static void Refresh(SliderObject slider)
    {
        // SpatialLength is zeroed before Recalculate, so the slider's length comes from the
        // changed control points.
        slider.SpatialLength = 0;
        slider.Recalculate(true);
    }

    internal override void ApplyState(State state)
    {
        // Undo removes the points; redo and every other state insert them again.
        if (state == State.Undo)
            RemovePoints();
        else
            InsertPoints();
    }
}
