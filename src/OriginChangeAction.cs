/*
 * An undo record for a storyboard sprite's origin: it stores the first changed item's origin,
 * reports backup data only if that origin has changed, and ApplyState swaps the stored and current
 * origins, updates the sprite's origin position and reselects the item.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class OriginChangeAction : EventAction
{
    private Anchor oldOrigin;

    internal OriginChangeAction(EventRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.Origin;
    }

    internal override bool IsStorageEmpty()
    {
        TimelineItem item = (TimelineItem)changedObjects[0];
        oldOrigin = item.Sprite.Origin;
        return true;
    }

    internal override bool HasBackupData()
    {
        return ((TimelineItem)changedObjects[0]).Sprite.Origin != oldOrigin;
    }

    internal override void ApplyState(State state)
    {
        TimelineItem item = (TimelineItem)changedObjects[0];
        Anchor current = item.Sprite.Origin;
        item.Sprite.Origin = oldOrigin;
        oldOrigin = current;
        item.Sprite.UpdateOriginPosition();
        SelectStoryboardObject(item);
    }
}
