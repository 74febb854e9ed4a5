/*
 * An undoable scale of hit objects that stores, in the order of changedObjects, each object's
 * position and, for sliders, their control points and length. The stored values live in three flat
 * lists: positions with one entry per object, controlPoints with every slider's points joined end
 * to end, and lengths with one entry per slider. Every loop walks them with separate counters.
 * ApplyState swaps stored and current values, so running it again puts the objects back.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;
using System.Collections.Generic;
using fenvivik_common.Helpers;
using System.ExtensionMethods;
using System.Runtime.CompilerServices;
internal partial class ScaleHitObjectAction : HitObjectAction
{
    [SpecialName]
    internal override bool HasBackupData()
    {
        int index = 0;
        int index2 = 0;
        int index3 = 0;
        // Returns true at the first difference; for sliders only the points and length are
        // compared, though the position counter still moves on.
        foreach (HitObject2 objectTemp in changedObjects)
        {
            SliderObject sliderTemp = objectTemp as SliderObject;
            if (sliderTemp != null)
            {
                // Compares against the slice of the stored control-point list that belongs to
                // this slider.
                for (int i = 0; i < sliderTemp.ControlPoints.Count; i++, index3++)
                {
                    if (sliderTemp.ControlPoints[i] != controlPoints[index3])
                    {
                        return true;
                    }
                }
                if (sliderTemp.SpatialLength != lengths[index2])
                {
                    return true;
                }
                index2++;
            }
            else if (objectTemp.BasePosition != positions[index])
            {
                return true;
            }
            index++;
        }
        return false;
    }
    private List<Vector2> positions = new List<Vector2>();
    private List<Vector2> controlPoints = new List<Vector2>();
    private List<double> lengths = new List<double>();
    public ScaleHitObjectAction(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.Scale;
    }
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
        {
            // Without new data the action refuses to start by throwing.
            throw new NotEnoughObjectsException("Scale requires at least one layer, none found");
        }
        if (initializeStorage)
        {
            positions = new List<Vector2>();
            controlPoints = new List<Vector2>();
            lengths = new List<double>();
        }
        // BackupPositions is handed to Mutate as the callback that fills the three lists.
        Mutate(new HitObjectHandler(BackupPositions));
        return true;
    }
    internal override void ApplyState(State state)
    {
        int objectIndex = 0;
        int pointIndex = 0;
        int sliderIndex = 0;
        foreach (HitObject2 objectTemp in changedObjects)
        {
            Vector2 previous;
            SliderObject sliderTemp = objectTemp as SliderObject;
            if (sliderTemp != null)
            {
                // Each control point is exchanged with its stored counterpart, so the stored list
                // ends up holding the points just replaced.
                for (int i = 0; i < sliderTemp.ControlPoints.Count; i++, pointIndex++)
                {
                    Vector2 point = sliderTemp.ControlPoints[i];
                    sliderTemp.ControlPoints[i] = controlPoints[pointIndex];
                    controlPoints[pointIndex] = point;
                }
                previous = sliderTemp.BasePosition;
                // The head circle is moved too, before the slider's own position is set.
                sliderTemp.ComboInfo.SetPosition(positions[objectIndex], false);
                sliderTemp.Position = sliderTemp.BasePosition = positions[objectIndex];
                ListHelper.Swap(lengths, sliderIndex, ref sliderTemp.SpatialLength);
                // Recalculate(true) rebuilds the path from the restored points and length and
                // resets the end time.
                sliderTemp.Recalculate(true);
                sliderIndex++;
            }
            else
            {
                previous = objectTemp.BasePosition;
                objectTemp.SetPosition(positions[objectIndex], false);
            }
            // The position just replaced is written back into the slot, keeping the swap
            // symmetric.
            positions[objectIndex] = previous;
            objectIndex++;
        }
        ActiveManager.ComposeStore.UpdatePositions();
    }
    internal override void ReleaseStorage()
    {
        // The three lists go to removeList before the base release runs.
        removeList.Add(positions);
        removeList.Add(controlPoints);
        removeList.Add(lengths);
        base.ReleaseStorage();
    }

    private void BackupPositions(HitObject2 objectTemp)
    {
        // Every object keeps its position; sliders also keep their points and length.
        positions.Add(objectTemp.BasePosition);
        SliderObject sliderTemp = objectTemp as SliderObject;
        if (sliderTemp != null)
        {
            controlPoints.AddRange(sliderTemp.ControlPoints);
            lengths.Add(sliderTemp.SpatialLength);
        }
    }
}
