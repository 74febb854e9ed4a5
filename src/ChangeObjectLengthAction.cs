/// <summary>
/// Changes hitobji length.
/// </summary>
internal sealed partial class ChangeObjectLengthAction : HitObjectAction
{
    /// <summary>
    /// Length shared by spinners and holds when changes are uniform; -1 after ReleaseStorage.
    /// </summary>
    private int storedLength;

    /// <summary>
    /// Path length and time offset of the first changed slider, which stand for every slider when
    /// changes are uniform.
    /// </summary>
    private double storedSpatialLength;

    private double storedTimeOffset;

    /// <summary>
    /// Used with the VariableChanges modifier and filled in changedObjects order by
    /// StoreObjectLength through Mutate. Each slider adds to the spatial-length and time-offset
    /// lists, and every other object adds to this one.
    /// </summary>
    private System.Collections.Generic.List<int> lengths = new System.Collections.Generic.List<int>();

    private System.Collections.Generic.List<double> spatialLengths = new System.Collections.Generic.List<double>();

    private System.Collections.Generic.List<double> timeOffsets = new System.Collections.Generic.List<double>();

    internal ChangeObjectLengthAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier)
    {
        Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeLength;
    }

    /// <summary>
    /// Takes a snapshot before the edit and returns true unless it throws. It throws when there is
    /// no new data. With VariableChanges it recreates the three lists when initializeStorage is set
    /// and records every changed object. Otherwise it keeps the first slider's values and the first
    /// spinner or hold's length, and it throws when neither kind is among the changed objects.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges))
        {
            if (initializeStorage)
            {
                lengths = new System.Collections.Generic.List<int>();
                spatialLengths = new System.Collections.Generic.List<double>();
                timeOffsets = new System.Collections.Generic.List<double>();
            }
            Mutate(new HitObjectAction.HitObjectHandler(StoreObjectLength));
            return true;
        }
        bool sliderFound = false;
        bool lengthFound = false;
        foreach (HitObject2 hitObject in changedObjects)
        {
            SliderObject slider = hitObject as SliderObject;
            if (slider != null)
            {
                if (!sliderFound)
                {
                    storedSpatialLength = slider.SpatialLength;
                    storedTimeOffset = slider.TimeOffset;
                    sliderFound = true;
                }
            }
            else if (hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Spinner) || hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Hold))
            {
                if (!lengthFound)
                {
                    storedLength = hitObject.Length;
                    lengthFound = true;
                }
            }
            // The scan stops as soon as both a slider and a spinner or hold have been recorded.
            if (lengthFound & sliderFound)
            {
                break;
            }
        }
        if (!lengthFound && !sliderFound)
        {
            throw new System.InvalidOperationException(StringTable.Lookup(1402524041));
        }
        return true;
    }

    /// <summary>
    /// Marks the single length values as unset and hands the three lists to removeList before the
    /// base release runs.
    /// </summary>
    internal override void ReleaseStorage()
    {
        storedLength = -1;
        storedSpatialLength = -1d;
        removeList.Add(timeOffsets);
        removeList.Add(spatialLengths);
        removeList.Add(lengths);
        base.ReleaseStorage();
    }

    /// <summary>
    /// Reports whether any object now differs from its snapshot. Example: a slider stored with
    /// spatial length 200 that now measures 250 returns true at once, while unchanged objects give
    /// false.
    /// </summary>
    internal override bool HasBackupData()
    {
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges))
        {
            int lengthIndex = 0;
            int sliderIndex = 0;
            foreach (HitObject2 hitObject in changedObjects)
            {
                SliderObject slider = hitObject as SliderObject;
                if (slider != null)
                {
                    // sliderIndex counts sliders only and lengthIndex counts spinners and holds
                    // only, so each list is read in the same order it was filled.
                    if (slider.SpatialLength != spatialLengths[sliderIndex] || slider.TimeOffset != timeOffsets[sliderIndex])
                    {
                        return true;
                    }
                    sliderIndex++;
                }
                else if (hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Spinner) || hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Hold))
                {
                    if (hitObject.Length != lengths[lengthIndex])
                    {
                        return true;
                    }
                    lengthIndex++;
                }
            }
        }
        else
        {
            foreach (HitObject2 hitObject in changedObjects)
            {
                SliderObject slider = hitObject as SliderObject;
                if (slider != null)
                {
                    if (slider.SpatialLength != storedSpatialLength || slider.TimeOffset != storedTimeOffset)
                    {
                        return true;
                    }
                }
                else if (hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Spinner) || hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Hold))
                {
                    if (hitObject.Length != storedLength)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Swaps the live values with the stored ones, so one call both undoes and redoes the change.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int lengthDelta = 0;
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges))
        {
            int lengthIndex = 0;
            int sliderIndex = 0;
            foreach (HitObject2 hitObject in changedObjects)
            {
                SliderObject slider = hitObject as SliderObject;
                if (slider != null)
                {
                    fenvivik.Helpers.ListHelper.Swap<double>(spatialLengths, sliderIndex, ref slider.SpatialLength);
                    fenvivik.Helpers.ListHelper.Swap<double>(timeOffsets, sliderIndex, ref slider.TimeOffset);
                    // IsReversed2 is set only for the duration of Recalculate and is cleared right
                    // after it.
                    slider.IsReversed2 = true;
                    slider.Recalculate(true);
                    slider.IsReversed2 = false;
                    sliderIndex++;
                }
                else if (hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Spinner) || hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Hold))
                {
                    // Example: stored 1000 and current length 1500 give a delta of 500. The end
                    // time moves 500 earlier and 1500 is stored, so the next call reverses the
                    // shift.
                    lengthDelta = hitObject.Length - lengths[lengthIndex];
                    lengths[lengthIndex] = hitObject.Length;
                    hitObject.SetEndTime(hitObject.EndTime - lengthDelta);
                    lengthIndex++;
                }
            }
            // The editor's mode layer is refreshed once all objects have been changed.
            ActiveManager.Editor.ModeLayer.Refresh();
            return;
        }
        // In the uniform case the first slider's current values become the stored ones and every
        // slider takes the previous snapshot. The first spinner or hold sets one delta, which then
        // shifts every spinner and hold by the same amount.
        double spatialLength = -1d;
        double timeOffset = -1d;
        // These copies are taken first because the stored fields are overwritten inside the loop.
        double restoreSpatialLength = storedSpatialLength;
        double restoreTimeOffset = storedTimeOffset;
        bool sliderFound = false;
        bool lengthFound = false;
        foreach (HitObject2 hitObject in changedObjects)
        {
            SliderObject slider = hitObject as SliderObject;
            if (slider != null)
            {
                if (!sliderFound)
                {
                    spatialLength = slider.SpatialLength;
                    timeOffset = slider.TimeOffset;
                    sliderFound = true;
                }
                slider.SpatialLength = restoreSpatialLength;
                slider.TimeOffset = restoreTimeOffset;
                storedSpatialLength = spatialLength;
                storedTimeOffset = timeOffset;
            }
            else if (hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Spinner) || hitObject.IsType(fenvivik.GameplayElements.HitObjects.HitObjectType.Hold))
            {
                if (!lengthFound)
                {
                    lengthDelta = hitObject.Length - storedLength;
                    storedLength = hitObject.Length;
                    lengthFound = true;
                }
                hitObject.SetEndTime(hitObject.EndTime - lengthDelta);
            }
        }
        ActiveManager.Editor.ModeLayer.Refresh();
    }

    /// <summary>
    /// Appends values in call order, so list positions follow the order in which Mutate visits the
    /// changed objects.
    /// </summary>
    private void StoreObjectLength(HitObject2 hitObject)
    {
        // Sliders keep their path length and time offset, the others their duration.
        SliderObject slider = hitObject as SliderObject;
        if (slider != null)
        {
            spatialLengths.Add(slider.SpatialLength);
            timeOffsets.Add(slider.TimeOffset);
        }
        else
        {
            lengths.Add(hitObject.Length);
        }
    }
}
