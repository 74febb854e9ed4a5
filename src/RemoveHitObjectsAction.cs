/*
 * Undo record for removed hit objects. Undo re-adds them to the compose store and redo removes
 * them. After either, the mode layer is refreshed, the store sorted and stacking recomputed.
 */
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

internal sealed class RemoveHitObjectsAction : HitObjectAction
{
    internal RemoveHitObjectsAction(HitObjectRecord record, Modifier modifier = Modifier.None)
        : base(record, modifier)
    {
        Type = ActionType.Remove;
    }

    internal override bool IsStorageEmpty()
    {
        // Passes the removed and added lists to RemoveDuplicateValues, then reports true.
        ListHelper.RemoveDuplicateValues<object>(removedObjects, addedObjects);
        return true;
    }

    internal override bool HasBackupData()
    {
        return removedObjects.Count > 0;
    }

    internal override void ApplyState(State state)
    {
        switch (state)
        {
            case State.Undo:
                foreach (HitObject2 hitObject in removedObjects)
                    ActiveManager.ComposeStore.Add(hitObject, false, true);
                break;
            case State.Redo:
                foreach (HitObject2 hitObject in removedObjects)
                    ActiveManager.ComposeStore.Remove(hitObject, false);
                break;
        }
        ActiveManager.Editor.ModeLayer.Refresh();
        // Sorting runs before UpdateStacking on every undo and redo.
        ActiveManager.ComposeStore.Sort(true);
        ActiveManager.ComposeStore.UpdateStacking();
    }
}
