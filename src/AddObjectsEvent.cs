/*
 * Undo/redo record for objects added in the editor. Undo removes each recorded item from the
 * design store, redo adds it back, and in both cases the event list is refreshed afterwards.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class AddObjectsEvent : EventAction
{
    internal AddObjectsEvent(EventRecord eventRecord, Modifier modifier)
        : base(eventRecord, modifier)
    {
        Type = ActionType.Add;
    }

    internal override bool IsStorageEmpty()
    {
        return true;
    }

    internal override bool HasBackupData()
    {
        // Backup data exists only once at least one added object has been recorded.
        return addedObjects.Count > 0;
    }

    internal override void ApplyState(State state)
    {
        switch (state)
        {
            case State.Undo:
                foreach (TimelineItem h in addedObjects)
                    ActiveManager.DesignStore.Remove(h);
                break;
            case State.Redo:
                foreach (TimelineItem h in addedObjects)
                    ActiveManager.DesignStore.Add(h);
                break;
        }

        RefreshEventList();
    }
}
