/*
 * Records the meter of each changed timing point so a signature change can be undone and redone.
 * Sign appends one meter per call. backupDataPresent and ApplyState read signatures by each
 * point's position in changedObjects, so the list must hold one entry per point, in that order.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

sealed partial class SignatureChangeAction : TimingAction
{
    List<TimeSignature> signatures;

    internal SignatureChangeAction(TimingRecord record, Modifier changes) : base(record, changes)
    {
        Type = ActionType.ChangeSignature;
    }

    internal override bool IsStorageEmpty()
    {
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));

        if (initializeStorage) signatures = new List<TimeSignature>();
        Mutate(Sign);
        return true;
    }

    internal override void ReleaseStorage()
    {
        // The list is handed to removeList before the base release runs.
        removeList.Add(signatures);
        base.ReleaseStorage();
    }

    internal override bool HasBackupData() => backupDataPresent;
    private bool backupDataPresent
    {
        get
        {
            int index = 0;
            foreach (TimingPoint t in changedObjects)
            {
                if (t.Meter != signatures[index]) return true;
                ++index;
            }

            return false;
        }
    }

    internal override void ApplyState(State state)
    {
        int index = 0;

        foreach (TimingPoint t in changedObjects)
        {
            ListHelper.Swap(signatures, index, ref t.Meter);
            ++index;
        }
    }

    private void Sign(TimingPoint t)
    {
        signatures.Add(t.Meter);
    }
}
