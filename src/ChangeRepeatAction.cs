/*
 * Lets a change to a slider's segment count be undone and redone. IsStorageEmpty copies the count,
 * sound types and both sample lists from the first changed object. HasBackupData reports whether
 * the count has moved since then. Each ApplyState call swaps the stored and live values, so
 * repeated calls alternate between the two states.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;

internal sealed class ChangeRepeatAction : HitObjectAction
{
    int _oldcount;

    List<HitObjectRecord.SoundTypeBatch> _oldhitsoundsSegments = new List<HitObjectRecord.SoundTypeBatch>();
    List<HitObjectItem> _oldsampleSetsSegments = new List<HitObjectItem>();
    List<HitObjectItem> _oldsampleAddsSegments = new List<HitObjectItem>();

    internal ChangeRepeatAction(HitObjectRecord op, Modifier modifier = Modifier.None)
        : base(op, modifier)
    {
        Type = ActionType.ChangeRepeat;
    }

    /// <summary>
    /// Returns true only when the first changed object is a SliderObject and its current values
    /// were copied; any other object stores nothing and gives false.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        SliderObject s = changedObjects[0] as SliderObject;
        if (s != null)
        {
            _oldcount = s.SegmentCount;

            _oldhitsoundsSegments.Add(new HitObjectRecord.SoundTypeBatch(s.SoundTypes));
            _oldsampleSetsSegments.AddRange(s.SegmentSamples);
            _oldsampleAddsSegments.AddRange(s.RepeatSamples);

            return true;
        }

        return false;
    }

    internal override void ReleaseStorage()
    {
        // -1 is set before the lists are queued on removeList, as a count no slider is compared
        // against afterwards.
        _oldcount = -1;

        removeList.Add(_oldhitsoundsSegments);
        removeList.Add(_oldsampleSetsSegments);
        removeList.Add(_oldsampleAddsSegments);

        base.ReleaseStorage();
    }

    internal override bool HasBackupData()
    {
        // The cast assumes the first changed object is a slider. The check is true only when the
        // live count differs from the stored one.
        return changedObjects.Count > 0 && ((SliderObject)changedObjects[0]).SegmentCount != _oldcount;
    }

    internal override void ApplyState(State state)
    {
        SliderObject s = changedObjects[0] as SliderObject;
        if (s != null)
        {
            // The three swaps put the stored lists on the slider and keep the slider's lists here
            // for the next call.
            fenvivik.Helpers.ListHelper.Swap(_oldhitsoundsSegments[0].soundTypes, s.SoundTypes);
            fenvivik.Helpers.ListHelper.Swap(_oldsampleSetsSegments, s.SegmentSamples);
            fenvivik.Helpers.ListHelper.Swap(_oldsampleAddsSegments, s.RepeatSamples);

            // Trade through a temporary: with 2 stored and 4 live, the slider gets 2 and 4 is kept
            // here.
            int n = s.SegmentCount;
            s.SegmentCount = _oldcount;
            _oldcount = n;

            // The slider is rebuilt only after both the count and the lists have been exchanged.
            s.Recalculate(true);
        }
    }
}
