/*
 * Undo record for removed timeline items. Undo puts them back into the design store, redo takes
 * them out again, and the event list is refreshed after either.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class RemoveEventAction : EventAction
{
    internal RemoveEventAction(EventRecord record, Modifier modifier)
        : base(record, modifier)
    {
        Type = ActionType.Remove;
    }

    internal override bool IsStorageEmpty()
    {
        // Reports true without storing anything.
        return true;
    }

    internal override bool HasBackupData()
    {
        // The record is only worth keeping when something was removed.
        return removedObjects.Count > 0;
    }

    internal override void ApplyState(State state)
    {
        switch (state)
        {
            case State.Undo:
                foreach (TimelineItem item in removedObjects)
                    ActiveManager.DesignStore.Add(item);
                break;
            case State.Redo:
                foreach (TimelineItem item in removedObjects)
                    ActiveManager.DesignStore.Remove(item);
                break;
        }
        RefreshEventList();
    }
}
