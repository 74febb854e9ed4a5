/*
 * Keeps undo data for timing point beat length edits. IsStorageEmpty copies the beat lengths
 * through Mutate into a list, in changedObjects order. ApplyState then exchanges those values with
 * the live ones, one point at a time, and tells the editor to apply mods to the rate adjustment.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

internal class ChangeBeatLengthAction : TimingAction
{
    /// <summary>
    /// One beat length per changed timing point, kept in changedObjects order.
    /// </summary>
    private List<double> storedBeatLengths;

    internal ChangeBeatLengthAction(TimingRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.ChangeBeatLength;
    }

    internal override bool IsStorageEmpty()
    {
        // Storing with no new data is an error rather than an empty action.
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));
        if (initializeStorage) storedBeatLengths = new List<double>();
        // Always returns true once the values are copied.
        Mutate(t => storedBeatLengths.Add(t.beatLength));
        return true;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(storedBeatLengths);
        base.ReleaseStorage();
    }

    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (TimingPoint t in changedObjects)
        {
            // storedBeatLengths must hold at least one entry per changed point; the first
            // difference reports a real change.
            if (t.beatLength != storedBeatLengths[index]) return true;
            index++;
        }
        return false;
    }

    internal override void ApplyState(State state)
    {
        int index = 0;
        foreach (TimingPoint t in changedObjects)
        {
            // Swapping makes undo and redo the same step.
            ListHelper.Swap(storedBeatLengths, index, ref t.beatLength);
            index++;
        }
        // Called once, after every point has been swapped.
        ActiveManager.Editor.ApplyModsToRateAdjust(false, true);
    }
}
