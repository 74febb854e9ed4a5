internal sealed partial class MoveGamefieldAction : fenvivik.GameModes.Edit.Records.TimingAction
{
    /// <summary>
    /// Effects of each changed timing point, in changedObjects order, filled by StoreEffects
    /// through Mutate.
    /// </summary>
    private System.Collections.Generic.List<ModFlags> storedEffects;

    internal MoveGamefieldAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
    {
        Type = fenvivik.GameModes.Edit.Records.ActionType.MoveGamefield;
    }

    /// <summary>
    /// Throws when there is no new data; otherwise recreates the list when initializeStorage is
    /// set, appends each changed point's effects and returns true.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }
        if (initializeStorage)
        {
            storedEffects = new System.Collections.Generic.List<ModFlags>();
        }
        Mutate(new fenvivik.GameModes.Edit.Records.TimingAction.ChangedObjectHandler(StoreEffects));
        return true;
    }

    internal override void ReleaseStorage()
    {
        removeList.Add(storedEffects);
        base.ReleaseStorage();
    }

    /// <summary>
    /// True as soon as any point's effects differ from the value stored at its position.
    /// </summary>
    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            if (point.Effects != storedEffects[index])
            {
                return true;
            }
            index++;
        }
        return false;
    }

    /// <summary>
    /// Exchanges each point's effects with its stored entry, so one call both undoes and redoes.
    /// Example: stored A and current B leave the point with A and B stored.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            fenvivik.Helpers.ListHelper.Swap<ModFlags>(storedEffects, index, ref point.Effects);
            index++;
        }
    }

    private void StoreEffects(TimingPoint point)
    {
        storedEffects.Add(point.Effects);
    }
}
