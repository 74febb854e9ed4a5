/*
 * Records a storyboard sprite's velocity and size and its vector-scale transformations so a vector
 * scale edit can be undone and redone. ApplyState lets the base restore the transformation data,
 * then exchanges the sprite's velocity and size with the stored ones and reselects the item.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;

sealed partial class VectorScaleAction : SwapActionBase
{
    Vector2 startScale;

    internal VectorScaleAction(EventRecord record, Modifier changes) : base(record, changes)
    {
        Type = ActionType.VectorScale;
    }

    internal override bool IsStorageEmpty()
    {
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));

        // Lists are created only on first use; later calls append to them.
        if (initializeStorage) PrepareStorage();
        TimelineItem item = (TimelineItem)changedObjects[0];
        Offset = item.Sprite.Velocity;
        startScale = item.Sprite.Size;
        
        // Only VectorScale transformations are recorded, each with its positions and times in the
        // same order.
        AddedObjects = item.Sprite.Transformations.FindAll(MatchesTransformation);
        AddedObjects.ForEach(t => PrepareStorage(t));

        return true;
    }

    internal override bool HasBackupData() => backupDataPresent;
    private bool backupDataPresent
    {
        get
        {
            // Always reports a change.
            return true;
        }
    }

    internal override void ApplyState(State state)
    {
        base.ApplyState(state);
        TimelineItem item = (TimelineItem)changedObjects[0];
        Vector2 offset = item.Sprite.Velocity, size = item.Sprite.Size;
        item.Sprite.Velocity = Offset;
        item.Sprite.Size = startScale;
        Offset = offset;
        startScale = size;
        SelectStoryboardObject(item);
    }

    private void PrepareStorage()
    {
        StartPoints = new System.Collections.Generic.List<Vector2>();
        EndPoints = new System.Collections.Generic.List<Vector2>();
        Initialize();
    }

    private void PrepareStorage(Transformation t)
    {
        StartPoints.Add(t.StartPosition);
        EndPoints.Add(t.EndPosition);
        startOffsets.Add(t.StartTime);
        endOffsets.Add(t.EndTime);
    }

    private static bool MatchesTransformation(Transformation t)
    {
        return t.Type == TransformType.VectorScale;
    }
}
