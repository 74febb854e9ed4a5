internal sealed partial class ChangeComboColourAction : HitObjectAction
{
	/// <summary>
	/// Holds one saved StackIndex per changed object, matched to changedObjects by position.
	/// </summary>
	private System.Collections.Generic.List<int> storedStackIndices = new System.Collections.Generic.List<int>();

	internal ChangeComboColourAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier)
	{
		base.Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeComboColour;
	}

	internal override bool IsStorageEmpty()
	{
		if (!base.hasNewData) throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
		// A fresh list replaces the old one only when initializeStorage is set; otherwise the new
		// values are appended after any already saved.
		if (base.initializeStorage)
		{
			this.storedStackIndices = new System.Collections.Generic.List<int>();
		}
		this.Mutate(new HitObjectAction.HitObjectHandler(this.BackupStackIndex));
		return true;
	}

	internal override void ReleaseStorage()
	{
		base.removeList.Add(this.storedStackIndices);
		base.ReleaseStorage();
	}

	internal override bool HasBackupData()
	{
		int num = 0;
		// Example: saved [2, 0] against current [2, 1] returns true at the second object; an empty
		// changedObjects returns false.
		foreach (HitObject2 current in this.changedObjects)
		{
			if (current.StackIndex != this.storedStackIndices[num])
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
		foreach (HitObject2 current in this.changedObjects)
		{
			// state is never read, so undo and redo run this same call, which pairs each object's
			// StackIndex, by reference, with its saved slot.
			fenvivik.Helpers.ListHelper.Swap<int>(this.storedStackIndices, num, ref current.StackIndex);
			num++;
		}
		// Runs once, after every object in the loop has been processed.
		ActiveManager.ComposeStore.UpdateCombos(false);
	}

	private void BackupStackIndex(HitObject2 hitObject)
	{
		this.storedStackIndices.Add(hitObject.StackIndex);
	}
}
