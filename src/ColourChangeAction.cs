/*
 * Saves and restores a colour change on a storyboard item. IsStorageEmpty reads the first changed
 * item's tint and every colour-point transformation on its sprite into four parallel lists of
 * start colour, end colour, start time and end time. ApplyState runs the base restore, puts the
 * saved tint back and selects the item again.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class ColourChangeAction : ColorSwapAction
{
    private Microsoft.Xna.Framework.Graphics.Color _comboColour;

    internal ColourChangeAction(EventRecord eventRecord, Modifier modifier)
        : base(eventRecord, modifier)
    {
        Type = ActionType.Colour;
    }

    internal override bool IsStorageEmpty()
    {
        // With no new data, an exception with a looked-up message is thrown instead of storing
        // anything.
        if (!hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }

        // The colour lists are created and Initialize runs before AddedStorage appends to them.
        if (initializeStorage)
        {
            InitializeAddedStorage();
        }

        TimelineItem timelineItem = (TimelineItem)changedObjects[0];
        _comboColour = timelineItem.Sprite.Tint;
        AddedObjects = timelineItem.Sprite.Transformations.FindAll(n => n.IsColourPoint);
        // The four lists grow together, so one index in each describes the same transformation.
        AddedObjects.ForEach(AddedStorage);
        return true;
    }

    internal override bool HasBackupData()
    {
        return true;
    }

    internal override void ApplyState(State state)
    {
        // The base restore runs first, and the saved tint is put back on the item after it.
        base.ApplyState(state);

        TimelineItem firstHit = (TimelineItem)changedObjects[0];
        firstHit.Sprite.Tint = _comboColour;
        SelectStoryboardObject(firstHit);
    }

    private void InitializeAddedStorage()
    {
        StartColors = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color>();
        EndColors = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color>();
        Initialize();
    }

    private void AddedStorage(Transformation t)
    {
        StartColors.Add(t.StartColour);
        EndColors.Add(t.EndColour);
        startOffsets.Add(t.StartTime);
        endOffsets.Add(t.EndTime);
    }
}
