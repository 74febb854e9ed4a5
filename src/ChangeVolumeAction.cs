internal sealed partial class ChangeVolumeAction : fenvivik.GameModes.Edit.Records.TimingAction
{
	/// <summary>
	/// Holds the saved Volume for each changed timing point, matched by position; it stays null
	/// until IsStorageEmpty runs with initializeStorage set.
	/// </summary>
	private System.Collections.Generic.List<int> storedVolumes;

	internal ChangeVolumeAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
	{
		base.Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeVolume;
	}

	internal override bool IsStorageEmpty()
	{
		if (!base.hasNewData) throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
		if (base.initializeStorage)
		{
			this.storedVolumes = new System.Collections.Generic.List<int>();
		}
		this.Mutate(new fenvivik.GameModes.Edit.Records.TimingAction.ChangedObjectHandler(this.BackupVolume));
		return true;
	}

	internal override void ReleaseStorage()
	{
		// The list is queued on removeList before the base release runs.
		base.removeList.Add(this.storedVolumes);
		base.ReleaseStorage();
	}

	internal override bool HasBackupData()
	{
		// Example: saved volumes [60, 80] against current [60, 80] give false; current [60, 70]
		// gives true at the second point.
		int num = 0;
		foreach (TimingPoint current in this.changedObjects)
		{
			if (current.Volume != this.storedVolumes[num])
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
			// The same step serves undo and redo, since state is not read.
			fenvivik.Helpers.ListHelper.Swap<int>(this.storedVolumes, num, ref current.Volume);
			num++;
		}
	}

	private void BackupVolume(TimingPoint point)
	{
		this.storedVolumes.Add(point.Volume);
	}
}
