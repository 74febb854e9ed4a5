/// <summary>
/// Changes hitobji end time.
/// </summary>
internal sealed class ChangeSpinnerLengthAction : fenvivik.GameModes.Edit.Records.EventAction
{
    /// <summary>
    /// Index of the first changed timeline item, recorded at snapshot time and updated on each
    /// ApplyState.
    /// </summary>
    private int previousIndex;

    internal ChangeSpinnerLengthAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
    {
        Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeLength;
    }

    internal override bool IsStorageEmpty()
    {
        // Only the first changed item is read, so changedObjects must hold at least one item.
        TimelineItem item = (TimelineItem)changedObjects[0];
        previousIndex = item.Index;
        return true;
    }

    internal override bool HasBackupData()
    {
        return true;
    }

    /// <summary>
    /// Example: previous index 10 and current index 14 give a delta of 4; each item's end time is
    /// set to its Index minus 4, and 14 is remembered for the next call.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int currentIndex = ((TimelineItem)changedObjects[0]).Index;
        int delta = currentIndex - previousIndex;
        previousIndex = currentIndex;
        foreach (TimelineItem item in changedObjects)
        {
            item.SetEndTime(item.Index - delta);
        }
    }
}
