/*
 * Undo/redo action for added hit objects. Undo takes out every object recorded as added and puts
 * back any recorded as removed, and redo does the reverse. Around either swap, interactive
 * sounding is suspended and then readjusted, and combo numbering is rebuilt last.
 */
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Action used for addition of hit objects.
/// </summary>
internal sealed class AddHitObjectAction : HitObjectAction
{
    internal AddHitObjectAction(HitObjectRecord record, Modifier modifier = Modifier.None)
        : base(record, modifier)
    {
        Type = ActionType.Add;
    }

    protected override bool allowListSwapping => true;

    internal override bool IsStorageEmpty()
    {
        // Passes both lists to the duplicate-removal helper, then reports true no matter what is
        // left in them.
        fenvivik.Helpers.ListHelper.RemoveDuplicateValues(addedObjects, removedObjects);

        return true;
    }

    /// <summary>
    /// Backup counts only when something was added, so an action holding only removals reports
    /// none.
    /// </summary>
    internal override bool HasBackupData() => addedObjects.Count > 0;

    internal override void ApplyState(State newState)
    {
        // This pairs with the ReadjustHitObjectSounding call at the end, and both run for any
        // state, including ones the switch ignores.
        ActiveManager.ComposeStore.InteractiveSoundHandler.SuspendSounding();

        switch (newState)
        {
            case State.Undo:
                // Undo removes the added objects before restoring the removed ones; redo mirrors
                // this by removing first and adding second.
                foreach (HitObject2 c in addedObjects)
                    ActiveManager.Editor.RemoveHitObject(c, false);

                if (removedObjects.Count > 0)
                    foreach (HitObject2 c in removedObjects)
                        ActiveManager.Editor.AddHitObject(c, false, true);
                break;
            case State.Redo:
                if (removedObjects.Count > 0)
                    foreach (HitObject2 c in removedObjects)
                        ActiveManager.Editor.RemoveHitObject(c, false);

                foreach (HitObject2 c in addedObjects)
                    ActiveManager.Editor.AddHitObject(c, false, true);
                break;
        }

        ActiveManager.ComposeStore.InteractiveSoundHandler.ReadjustHitObjectSounding();

        // Runs after both lists are applied, so the numbering is built from the final set of
        // objects.
        ActiveManager.Editor.ReadjustComboNumbering(true);
        ActiveManager.Editor.updateCombo();
    }
}
