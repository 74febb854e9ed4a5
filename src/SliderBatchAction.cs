/*
 * Keeps a cloned copy of the first changed slider so a batch slider edit can be undone and redone.
 * ApplyState exchanges control points, position, spatial length, times, combo, sound and sprites
 * between the live slider and the copy. Applying it again brings the other state back.
 * backupDataPresent reports whether any of those fields differ.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.Helpers;
using System.ExtensionMethods;

sealed class SliderBatchAction : HitObjectAction
{
    SliderObject slider;

    internal SliderBatchAction(HitObjectRecord record, Modifier changes) : base(record, changes)
    {
        Type = ActionType.SliderBatch;
    }

    internal override bool IsStorageEmpty()
    {
        // With no new objects there is nothing to store.
        if (newObjectCount == 0) return false;

        HitObject2 h = changedObjects[0] as HitObject2;
        // If the first object is not a HitObject2, or its clone is not a SliderObject, slider
        // stays null and this returns false.
        slider = (h != null ? h.Clone() : null) as SliderObject;

        return slider != null;
    }

    internal override void ReleaseStorage()
    {
        slider = null;
        base.ReleaseStorage();
    }

    internal override bool HasBackupData() => backupDataPresent;
    private bool backupDataPresent
    {
        get
        {
            // Without a snapshot there is nothing to restore.
            if (slider == null) return false;
            SliderObject s = (SliderObject)changedObjects[0];

            if (s.BasePosition != slider.BasePosition || s.Acceleration() != slider.Acceleration()) return true;
            if (s.StartTime != slider.StartTime || s.EndTime != slider.EndTime) return true;
            if (s.NewCombo != slider.NewCombo || s.SoundType != slider.SoundType || s.HeadSprite != slider.HeadSprite || s.TailSprite != slider.TailSprite) return true;

            if (!s.SoundTypes.CompareTo(slider.SoundTypes) || !s.SegmentSamples.CompareTo(slider.SegmentSamples) || !s.RepeatSamples.CompareTo(slider.RepeatSamples))
                return true;
            if (!s.ControlPoints.CompareTo(slider.ControlPoints)) return true;
            // Segments are compared by count only.
            if (s.SpliceSegments().Count != slider.SpliceSegments().Count) return true;                

            return false;
        }
    }

    internal override void ApplyState(State state)
    {
        SliderObject s = (SliderObject)changedObjects[0];

        ListHelper.Swap(s.ControlPoints, slider.ControlPoints);
        // Both objects regenerate their segments because their control points just changed.
        s.GenerateSegments();
        slider.GenerateSegments();

        Vector2 prevPos;
        Vector2 pos = s.BasePosition;
        // The live slider takes the copy's Position rather than its BasePosition, while the copy
        // receives the old BasePosition.
        s.ComboInfo.SetPosition(slider.Position, false);
        s.BasePosition = prevPos = slider.Position;
        s.Position = prevPos;
        slider.BasePosition = pos;
        slider.Position = pos;

        double prevSpatial = s.SpatialLength;
        s.SpatialLength = slider.SpatialLength;
        slider.SpatialLength = prevSpatial;

        int startT = s.StartTime, endT = s.EndTime;

        // Start time is taken from the snapshot and end time is set from the snapshot's end time
        // without the second flag; the previous start and end are kept in startT and endT so the
        // snapshot gets both back.
        s.StartTime = slider.StartTime;
        s.SetEndTime(slider.EndTime, false);
        slider.StartTime = startT;
        slider.EndTime = endT;

        bool uCombo = s.NewCombo; s.NewCombo = slider.NewCombo; slider.NewCombo = uCombo;
        HitObjectSoundType svType = s.SoundType; s.SoundType = slider.SoundType; slider.SoundType = svType;
        HitObjectItem sHead = s.HeadSprite, sTail = s.TailSprite;

        s.HeadSprite = slider.HeadSprite; s.TailSprite = slider.TailSprite;
        slider.HeadSprite = sHead; slider.TailSprite = sTail;

        ListHelper.Swap(s.SoundTypes, slider.SoundTypes);
        ListHelper.Swap(s.SegmentSamples, slider.SegmentSamples);
        ListHelper.Swap(s.RepeatSamples, slider.RepeatSamples);
        
        // After the exchange the slider is recalculated and the editor layer is refreshed, along
        // with its selection.
        s.Recalculate(true);
        ActiveManager.Editor.ModeLayer.Refresh();
        ActiveManager.Editor.ModeLayer.RefreshSelection(false);
    }
}
