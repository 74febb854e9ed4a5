internal sealed partial class ChangeCustomAction : fenvivik.GameModes.Edit.Records.TimingAction
{
	/// <summary>
	/// Holds the saved CustomSampleSet for each changed timing point, matched by position; it stays
	/// null until IsStorageEmpty runs with initializeStorage set.
	/// </summary>
	private System.Collections.Generic.List<CustomSet> storedSampleSets;

	internal ChangeCustomAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
	{
		base.Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeCustom;
	}

	internal override bool IsStorageEmpty()
	{
		if (!base.hasNewData) throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
		// When initializeStorage is clear, the existing list is kept and the new values are
		// appended to it.
		if (base.initializeStorage)
		{
			this.storedSampleSets = new System.Collections.Generic.List<CustomSet>();
		}
		this.Mutate(new fenvivik.GameModes.Edit.Records.TimingAction.ChangedObjectHandler(this.BackupSampleSet));
		return true;
	}

	internal override void ReleaseStorage()
	{
		base.removeList.Add(this.storedSampleSets);
		base.ReleaseStorage();
	}

	internal override bool HasBackupData()
	{
		int num = 0;
		// Returns true at the first point whose set differs from its saved one, and false when all
		// of them match or there are no points.
		foreach (TimingPoint current in this.changedObjects)
		{
			if (current.CustomSampleSet != this.storedSampleSets[num])
			{
				return true;
			}
			num++;
		}
		return false;
	}

	internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
	{
		int num = 0;
		foreach (TimingPoint current in this.changedObjects)
		{
			// state is ignored, so undo and redo both run this same pass over the points.
			fenvivik.Helpers.ListHelper.Swap<CustomSet>(this.storedSampleSets, num, ref current.CustomSampleSet);
			num++;
		}
	}

	private void BackupSampleSet(TimingPoint point)
	{
		this.storedSampleSets.Add(point.CustomSampleSet);
	}
}
