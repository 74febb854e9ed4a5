/*
 * An undo record for moving hit objects in time. With VariableChanges, it stores every changed
 * object's start and end times, indexed like changedObjects, and ApplyState swaps each object's
 * times with the stored ones. Otherwise it stores only the first object's start time, and
 * ApplyState shifts every object by the first object's displacement. Because each apply swaps the
 * stored and current values, the same call undoes and redoes, and the editor layer and composition
 * store are refreshed afterwards.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements.HitObjects;

internal sealed partial class MoveTimelineAction3 : HitObjectAction
{
    private int oldStartTime;
    private List<int> startTimes = new List<int>();
    private List<int> endTimes = new List<int>();

    internal MoveTimelineAction3(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.MoveTimeline;
    }

    internal override bool IsStorageEmpty()
    {
        // There must be new data before anything is stored.
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        if (HasModifier(Modifier.VariableChanges))
        {
            // Without initializeStorage, new times are appended to the lists already held.
            if (initializeStorage)
            {
                startTimes.Clear();
                endTimes.Clear();
            }

            // Both helpers record start and end times, so the two lists always stay the same
            // length.
            if (HasModifier(Modifier.MoveBoth))
                Mutate(new HitObjectAction.HitObjectHandler(storeStartAndEndTimes));
            else
                Mutate(new HitObjectAction.HitObjectHandler(storeStartTimes));
        }
        else
        {
            HitObject2 hitObject = (HitObject2)changedObjects[0];
            oldStartTime = hitObject.StartTime;
        }

        return true;
    }

    internal override bool HasBackupData()
    {
        // There is backup data only if some object's start time, or its end time under MoveBoth,
        // differs from what was stored.
        if (HasModifier(Modifier.VariableChanges))
        {
            int index = 0;
            bool moveBoth = HasModifier(Modifier.MoveBoth);
            foreach (HitObject2 hitObject in changedObjects)
            {
                if (hitObject.StartTime != startTimes[index] || moveBoth && hitObject.EndTime != endTimes[index])
                    return true;
                index++;
            }
            return false;
        }

        return ((HitObject2)changedObjects[0]).StartTime != oldStartTime;
    }

    internal override void ApplyState(State state)
    {
        int index = 0;
        if (HasModifier(Modifier.VariableChanges))
        {
            bool moveBoth = HasModifier(Modifier.MoveBoth);
            foreach (HitObject2 hitObject in changedObjects)
            {
                int startTime = hitObject.StartTime;
                int endTime = hitObject.EndTime;
                // Swap: for example, stored 1000 with the object at 1500 moves the object to 1000
                // and stores 1500, so the next call moves it back.
                hitObject.ApplyOffset(startTimes[index]);
                startTimes[index] = startTime;
                if (moveBoth)
                {
                    // Only spinners and hold notes have their end times restored.
                    if (hitObject.IsType(HitObjectType.Spinner) || hitObject.IsType(HitObjectType.Hold))
                    {
                        hitObject.SetEndTime(endTimes[index]);
                        endTimes[index] = endTime;
                    }
                }
                index++;
            }
        }
        else
        {
            int startTime = ((HitObject2)changedObjects[0]).StartTime;
            // Example: stored 1000 with the first object now at 1250 gives an offset of 250, and
            // an object at 3250 is passed 3000. The stored value becomes 1250, so the next call's
            // offset is -250.
            int offset = startTime - oldStartTime;
            oldStartTime = startTime;
            foreach (HitObject2 hitObject in changedObjects)
                hitObject.ApplyOffset(hitObject.StartTime - offset);
        }

        // The objects are re-sorted and the derived values recomputed, because moves can change
        // their order.
        ActiveManager.Editor.ModeLayer.Refresh();
        ActiveManager.ComposeStore.Sort(true);
        ActiveManager.ComposeStore.UpdateVariables();
    }

    private void storeStartAndEndTimes(HitObject2 hitObject)
    {
        startTimes.Add(hitObject.StartTime);
        endTimes.Add(hitObject.EndTime);
    }

    private void storeStartTimes(HitObject2 hitObject)
    {
        startTimes.Add(hitObject.StartTime);
        endTimes.Add(hitObject.EndTime);
    }
}
