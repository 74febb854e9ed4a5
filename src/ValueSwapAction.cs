/*
 * Base undo record for changes to transformation values. ApplyState exchanges each added
 * transformation's start and end values and times with four stored lists, all indexed by the
 * transformation's position in AddedObjects.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

internal abstract class ValueSwapAction : EventAction
{
    protected List<float> oldStartValues;
    protected List<float> oldEndValues;

    protected ValueSwapAction(EventRecord record, Modifier modifier)
        : base(record, modifier)
    {
    }

    internal override void ApplyState(State state)
    {
        // The first changed object must be a TimelineItem, or the cast throws; the result itself
        // is discarded.
        _ = (TimelineItem)changedObjects[0];
        int index = 0;
        // One index serves all four lists, so their entries must line up with the order of
        // AddedObjects.
        foreach (Transformation transformation in AddedObjects)
        {
            ListHelper.Swap<float>(oldStartValues, index, ref transformation.Value);
            ListHelper.Swap<float>(oldEndValues, index, ref transformation.EndValue);
            ListHelper.Swap<int>(startOffsets, index, ref transformation.StartTime);
            ListHelper.Swap<int>(endOffsets, index, ref transformation.EndTime);
            index++;
        }
    }
}
