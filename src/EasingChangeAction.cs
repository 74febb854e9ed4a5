/*
 * An undo record for the easing of a storyboard transformation. IsStorageEmpty keeps the easing of
 * the first added transformation, and each ApplyState call swaps the stored and current easings,
 * so the same call serves undo and redo, then reselects the item.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed partial class EasingChangeAction : EventAction
{
    private EasingType oldEasing;

    internal EasingChangeAction(EventRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.Easing;
    }

    internal override bool IsStorageEmpty()
    {
        _ = (TimelineItem)changedObjects[0];
        AddedObjects.ForEach(storeEasing);
        return true;
    }

    internal override bool HasBackupData()
    {
        // There is backup data only when a transformation was added; without one, ApplyState would
        // have nothing to swap.
        return AddedObjects.Count > 0;
    }

    internal override void ApplyState(State state)
    {
        TimelineItem item = (TimelineItem)changedObjects[0];
        Transformation transformation = AddedObjects[0];
        EasingType current = transformation.Easing;
        transformation.Easing = oldEasing;
        oldEasing = current;
        SelectStoryboardObject(item);
    }

    private void storeEasing(Transformation t)
    {
        // Only the first transformation's easing is swapped in ApplyState, so it is the one kept.
        if (t == AddedObjects[0])
            oldEasing = t.Easing;
    }
}
