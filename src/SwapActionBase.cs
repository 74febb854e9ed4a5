/*
 * Base for event actions whose ApplyState exchanges each added transformation's start and end
 * positions and times with the values stored at the same index in four lists. StartPoints,
 * EndPoints, startOffsets and endOffsets must follow the order of AddedObjects.
 */
using fenvivik.GameModes.Edit.Records;
using Microsoft.Xna.Framework;
using fenvivik.Helpers;
using System.Collections.Generic;
internal abstract class SwapActionBase : EventAction
{
    protected SwapActionBase(EventRecord record, Modifier modifier) : base(record, modifier)
    {
    }
    internal override void ApplyState(State state)
    {
        int index = 0;
        foreach (Transformation rezTemp in AddedObjects)
        {
            ListHelper.Swap(StartPoints, index, ref rezTemp.StartPosition);
            ListHelper.Swap(EndPoints, index, ref rezTemp.EndPosition);
            ListHelper.Swap(startOffsets, index, ref rezTemp.StartTime);
            ListHelper.Swap(endOffsets, index, ref rezTemp.EndTime);
            index++;
        }
    }
    protected Vector2 Offset;
    protected List<Vector2> StartPoints;
    protected List<Vector2> EndPoints;
}
