/// <summary>
/// Moves timeline and timingpoints.
/// </summary>
internal sealed partial class MoveTimelineAction : fenvivik.GameModes.Edit.Records.TimingAction
{
    /// <summary>
    /// Time of each changed timing point, in changedObjects order, filled by StoreTime through
    /// Mutate.
    /// </summary>
    private System.Collections.Generic.List<double> storedTimes;

    internal MoveTimelineAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
    {
        Type = fenvivik.GameModes.Edit.Records.ActionType.MoveTimeline;
    }

    /// <summary>
    /// Throws when there is no new data; otherwise recreates the list when initializeStorage is
    /// set, appends each changed point's time and returns true.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }
        if (initializeStorage)
        {
            storedTimes = new System.Collections.Generic.List<double>();
        }
        Mutate(new fenvivik.GameModes.Edit.Records.TimingAction.ChangedObjectHandler(StoreTime));
        return true;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(storedTimes);
        base.ReleaseStorage();
    }

    /// <summary>
    /// True as soon as any point's time differs from the value stored at its position.
    /// </summary>
    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            if (point.time != storedTimes[index])
            {
                return true;
            }
            index++;
        }
        return false;
    }

    /// <summary>
    /// Swaps each point's time with its stored entry, so calling it again reverses the move.
    /// Example: stored 1200 and current 1500 leave the point at 1200 and 1500 stored.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            fenvivik.Helpers.ListHelper.Swap<double>(storedTimes, index, ref point.time);
            index++;
        }
        // Timing is reset and the points refreshed only after every time has been swapped.
        TimingHelper.ResetTiming();
        TimingHelper.RefreshTimingPoints(true);
    }

    private void StoreTime(TimingPoint point)
    {
        storedTimes.Add(point.time);
    }
}
