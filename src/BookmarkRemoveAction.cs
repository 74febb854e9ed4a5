/*
 * Undo/redo action for bookmarks stored as integers. Undo adds each removed value back to the
 * editor's bookmark list and redo removes them again, with the list sorted afterwards either way.
 */
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Action used for removal of bookmarks.
/// </summary>
internal sealed class BookmarkRemoveAction : BookmarkAction
{
    internal BookmarkRemoveAction(BookmarkRecord record, Modifier modifier)
        : base(record, modifier)
    {
        Type = ActionType.Remove;
    }

    internal override void ApplyState(State newState)
    {
        switch (newState)
        {
            case State.Undo:
                foreach (int c in removedObjects)
                    ActiveManager.Editor.BookmarkList.Add(c);

                // Re-added values are appended at the end, so the sort is what puts them back in
                // order.
                ActiveManager.Editor.BookmarkList.Sort();
                break;
            case State.Redo:
                foreach (int c in removedObjects)
                    ActiveManager.Editor.BookmarkList.Remove(c);

                ActiveManager.Editor.BookmarkList.Sort();
                break;
        }
    }

    internal override bool IsStorageEmpty()
    {
        return true;
    }

    /// <summary>
    /// Backup exists only when at least one bookmark was recorded as removed.
    /// </summary>
    internal override bool HasBackupData() => removedObjects.Count > 0;
}
