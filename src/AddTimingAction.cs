/*
 * Undo/redo action for added timing points. Undo removes each recorded point from the timing list
 * and redo adds them back, and both then sort and refresh the list. Backup exists only when at
 * least one point was recorded.
 */
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Action used for addition of timing points.
/// </summary>
internal sealed class AddTimingAction : TimingAction
{
    internal AddTimingAction(TimingRecord record, Modifier modifier)
        : base(record, modifier)
    {
        Type = ActionType.Add;
    }

    internal override bool IsStorageEmpty()
    {
        return true;
    }

    internal override bool HasBackupData() => addedObjects.Count > 0;

    internal override void ApplyState(State newState)
    {
        switch (newState)
        {
            case State.Undo:
                foreach (TimingPoint point in addedObjects)
                    TimingHelper.GetTimingPoints().Remove(point);

                // Sorting comes before the refresh in both branches so the refresh sees ordered
                // points; undo passes false to the refresh and redo passes true.
                TimingHelper.SortTimingPoints();
                TimingHelper.RefreshTimingPoints(false);
                break;
            case State.Redo:
                foreach (TimingPoint point in addedObjects)
                    TimingHelper.GetTimingPoints().Add(point);

                TimingHelper.SortTimingPoints();
                TimingHelper.RefreshTimingPoints(true);
                break;
        }
    }
}
