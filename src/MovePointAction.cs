/*
 * Lets a move of slider control points be undone and redone. storeObject collects distinct moved
 * points and, at the same index, the slider's curve type before the move. replaceObjects keeps
 * only the latest point, and takes the curve type only on its first call. HasBackupData compares
 * each stored position and curve type with the live slider. ApplyState swaps stored and live
 * positions and curve types, so a second call reverses the first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;

internal sealed class MovePointAction : HitObjectAction
{
    /// <summary>
    /// Cleared after the first replaceObjects call, so later calls keep the curve type from before
    /// the move.
    /// </summary>
    private bool _storePointsCurveData = true;

    private List<HitObjectRecord.ObjectPoint> _changedPositions = new List<HitObjectRecord.ObjectPoint>();
    private List<CurveType> _oldCurveTypes = new List<CurveType>();

    internal MovePointAction(HitObjectRecord op, Modifier modifier = Modifier.None)
        : base(op, modifier)
    {
        Type = ActionType.MovePoint;
    }

    protected override bool usesActiveStorage
    {
        get { return false; }
    }

    protected override void storeObject(object obj)
    {
        HitObjectRecord.ObjectPoint pointPair = obj as HitObjectRecord.ObjectPoint;
        // Only points for which CheckIsPointView(false) holds are recorded; other objects are
        // ignored.
        if (pointPair != null && pointPair.CheckIsPointView(false))
        {
            // A point already held is skipped, so _changedPositions and _oldCurveTypes stay
            // index-aligned.
            if (!_changedPositions.Contains(pointPair))
            {
                _changedPositions.Add(pointPair);
                _oldCurveTypes.Add(pointPair.GetHitObjectSlider().OriginalCurve);
            }
        }
    }

    protected override void replaceObjects(object obj)
    {
        HitObjectRecord.ObjectPoint pointPair = obj as HitObjectRecord.ObjectPoint;
        if (pointPair != null && pointPair.CheckIsPointView(false))
        {
            _changedPositions.Clear();
            _changedPositions.Add(pointPair);

            if (_storePointsCurveData)
            {
                _oldCurveTypes.Clear();
                _oldCurveTypes.Add(pointPair.GetHitObjectSlider().OriginalCurve);

                _storePointsCurveData = false;
            }
        }
    }

    internal override bool IsStorageEmpty()
    {
        // Always true; this action keeps no storage check of its own.
        return true;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(_changedPositions);
        removeList.Add(_oldCurveTypes);

        base.ReleaseStorage();
    }

    internal override bool HasBackupData()
    {
        // index follows _oldCurveTypes and also advances for points that fail the view check.
        int index = 0;
        foreach (HitObjectRecord.ObjectPoint pointPair in _changedPositions)
        {
            if (pointPair.CheckIsPointView(false))
            {
                // True as soon as one point's stored position differs from its live control point,
                // or its slider's curve type differs from the stored one.
                if (pointPair.position != pointPair.GetHitObjectSlider().ControlPoints[pointPair.GetPointIndex()] || pointPair.GetHitObjectSlider().CurveType != _oldCurveTypes[index])
                {
                    return true;
                }
            }

            index++;
        }

        return false;
    }

    internal override void ApplyState(State state)
    {
        int index = 0;
        foreach (HitObjectRecord.ObjectPoint pointPair in _changedPositions)
        {
            SliderObject slider = pointPair.GetHitObjectSlider();
            List<Vector2> points = slider.ControlPoints;
            int pointIndex = pointPair.GetPointIndex();

            // With live point C (100,50) and stored P (80,50), the delta is (20,0) and the
            // restored point is C minus that delta, which is P (80,50).
            Vector2 rapid_curveVector = points[pointIndex];
            float rapid_valueX = rapid_curveVector.X - pointPair.position.X;
            float rapid_valueY = rapid_curveVector.Y - pointPair.position.Y;

            Vector2 rapid_tempVector = new Vector2(rapid_valueX, rapid_valueY);
            Vector2 rapid_oldPointCurvePoint = rapid_curveVector - rapid_tempVector;

            points[pointIndex] = rapid_oldPointCurvePoint;
            // A reverse-linked point has a twin beside it. The previous point is moved when it
            // equals C, and otherwise the next one is.
            if (pointPair.IsReverseLinked())
            {
                if (pointIndex >= 1 && points[pointIndex - 1] == rapid_curveVector)
                    points[pointIndex - 1] = rapid_oldPointCurvePoint;
                else
                    points[pointIndex + 1] = rapid_oldPointCurvePoint;
            }

            // The live position is stored, so the next call moves the point back to it.
            pointPair.position = rapid_curveVector;
            // The first control point also moves the slider, by the same delta: (20,0) shifts
            // BasePosition, Position and the combo info by (-20,0).
            if (pointIndex == 0)
            {
                Vector2 newPosition = slider.BasePosition - rapid_tempVector;
                slider.BasePosition = newPosition;
                slider.Position = newPosition;
                slider.ComboInfo.SetPosition(slider.Position, false);
            }

            // Curve types are traded too: the slider takes the stored type and the current one is
            // kept for the next call.
            CurveType currentCurve = slider.CurveType;
            CurveType oldCurve = _oldCurveTypes[index];
            slider.OriginalCurve = oldCurve;
            slider.CurveType = oldCurve;
            _oldCurveTypes[index] = currentCurve;

            // SpatialLength is zeroed, and then Recalculate(true) rebuilds the slider from the
            // restored points.
            slider.SpatialLength = 0;
            slider.Recalculate(true);
            index++;
        }
    }
}
