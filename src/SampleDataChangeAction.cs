/*
 * Undo record for sample changes on hit objects. IsStorageEmpty snapshots, per changed object, the
 * fields the modifier selects into parallel lists: repeats and custom sets by default; repeats,
 * sample names and hit indices with IncludeSpecial; all four with ChangeAll. HasBackupData
 * compares the objects against the snapshot, and ApplyState exchanges snapshot and object values.
 * All three methods must see the same modifier, because each branch only touches the lists it
 * created, and changedObjects must keep the order used when storing.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

internal sealed partial class SampleDataChangeAction : HitObjectAction2
{
    private List<int> repeatCounts;
    private List<string> sampleNames;
    private List<int> hitIndices;
    private List<CustomSet> customSets;

    internal SampleDataChangeAction(HitObjectRecord record, Modifier modifier = Modifier.None)
        : base(record, modifier)
    {
        Type = ActionType.ChangeSampleData;
    }

    internal override bool IsStorageEmpty()
    {
        // Throws when there is no new data to store.
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        // repeatCounts is used by every branch, so it is created outside them.
        if (initializeStorage)
            repeatCounts = new List<int>();

        // ChangeAll is checked first, so it wins when both modifiers are set.
        if (HasModifier(Modifier.ChangeAll))
        {
            if (initializeStorage)
            {
                sampleNames = new List<string>();
                hitIndices = new List<int>();
                customSets = new List<CustomSet>();
            }
            Mutate(new HitObjectAction.HitObjectHandler(StoreAllData));
        }
        else if (HasModifier(Modifier.IncludeSpecial))
        {
            if (initializeStorage)
            {
                sampleNames = new List<string>();
                hitIndices = new List<int>();
            }
            Mutate(new HitObjectAction.HitObjectHandler(StoreSampleData));
        }
        else
        {
            if (initializeStorage)
                customSets = new List<CustomSet>();
            Mutate(new HitObjectAction.HitObjectHandler(StoreCustomSetData));
        }
        return true;
    }

    internal override bool HasBackupData()
    {
        // index walks the snapshot lists in step with changedObjects.
        int index = 0;
        if (HasModifier(Modifier.ChangeAll))
        {
            foreach (HitObject2 hitObject in changedObjects)
            {
                // Any single differing field makes the record worth keeping; for example, one
                // object whose Repeats went from 1 to 2 returns true.
                if (hitObject.SampleName != sampleNames[index] || hitObject.LastHitIndex != hitIndices[index] || hitObject.Repeats != repeatCounts[index] || hitObject.Judgement != customSets[index])
                    return true;
                index++;
            }
            return false;
        }

        if (HasModifier(Modifier.IncludeSpecial))
        {
            foreach (HitObject2 hitObject in changedObjects)
            {
                if (hitObject.SampleName != sampleNames[index] || hitObject.LastHitIndex != hitIndices[index] || hitObject.Repeats != repeatCounts[index])
                    return true;
                index++;
            }
            return false;
        }

        foreach (HitObject2 hitObject in changedObjects)
        {
            if (hitObject.Judgement != customSets[index] || hitObject.Repeats != repeatCounts[index])
                return true;
            index++;
        }
        return false;
    }

    internal override void ApplyState(State state)
    {
        // state is not read, because exchanging values is its own inverse, so undo and redo run
        // the same code.
        int index = 0;
        if (HasModifier(Modifier.ChangeAll))
        {
            foreach (HitObject2 hitObject in changedObjects)
            {
                ListHelper.Swap<int>(repeatCounts, index, ref hitObject.Repeats);
                ListHelper.Swap<string>(sampleNames, index, ref hitObject.SampleName);
                ListHelper.Swap<int>(hitIndices, index, ref hitObject.LastHitIndex);
                ListHelper.Swap<CustomSet>(customSets, index, ref hitObject.Judgement);
                index++;
            }
            return;
        }

        if (HasModifier(Modifier.IncludeSpecial))
        {
            foreach (HitObject2 hitObject in changedObjects)
            {
                ListHelper.Swap<int>(repeatCounts, index, ref hitObject.Repeats);
                ListHelper.Swap<string>(sampleNames, index, ref hitObject.SampleName);
                ListHelper.Swap<int>(hitIndices, index, ref hitObject.LastHitIndex);
                index++;
            }
            return;
        }

        foreach (HitObject2 hitObject in changedObjects)
        {
            ListHelper.Swap<int>(repeatCounts, index, ref hitObject.Repeats);
            ListHelper.Swap<CustomSet>(customSets, index, ref hitObject.Judgement);
            index++;
        }
    }

    /// <summary>
    /// Appends in the same order as the other branches, so entry i in every list belongs to the
    /// same object.
    /// </summary>
    private void StoreAllData(HitObject2 hitObject)
    {
        StoreSampleData(hitObject);
        customSets.Add(hitObject.Judgement);
    }

    private void StoreSampleData(HitObject2 hitObject)
    {
        repeatCounts.Add(hitObject.Repeats);
        sampleNames.Add(hitObject.SampleName);
        hitIndices.Add(hitObject.LastHitIndex);
    }

    private void StoreCustomSetData(HitObject2 hitObject)
    {
        repeatCounts.Add(hitObject.Repeats);
        customSets.Add(hitObject.Judgement);
    }
}
