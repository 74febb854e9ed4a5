/*
 * Keeps undo data for sound addition edits on hit objects. IsStorageEmpty copies each SoundType
 * through Mutate into a list, in changedObjects order. HasBackupData reports whether any object
 * now differs from its copy. ApplyState swaps the values back and forth, so the same call serves
 * undo and redo.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.Helpers;

internal sealed class ChangeSoundAdditionAction : HitObjectAction
{
    /// <summary>
    /// One sound type per changed hit object, in changedObjects order.
    /// </summary>
    private List<HitObjectSoundType> storedSoundTypes = new List<HitObjectSoundType>();

    internal ChangeSoundAdditionAction(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.ChangeSoundAddition;
    }

    internal override bool IsStorageEmpty()
    {
        // No new data is an error here, just as in the beat length action.
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));
        if (initializeStorage) storedSoundTypes = new List<HitObjectSoundType>();
        Mutate(h => storedSoundTypes.Add(h.SoundType));
        return true;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(storedSoundTypes);
        base.ReleaseStorage();
    }

    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (HitObject2 h in changedObjects)
        {
            // The list is indexed by position, so it must line up with changedObjects.
            if (h.SoundType != storedSoundTypes[index]) return true;
            index++;
        }
        return false;
    }

    internal override void ApplyState(State state)
    {
        int index = 0;
        foreach (HitObject2 h in changedObjects)
        {
            // Swapping a stored NoneType for a live Whistle puts Whistle in storage, and the next
            // call brings it back.
            ListHelper.Swap(storedSoundTypes, index, ref h.SoundType);
            index++;
        }
    }
}
