/*
 * Undo record for moved bookmarks. changedObjects hold bookmark times by index, and HasBackupData
 * reports whether any of them differs from the current ComposeStore list. ApplyState swaps each
 * differing pair, so applying it twice restores the original.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class MoveBookmarkAction : BookmarkAction
{
	internal MoveBookmarkAction(BookmarkRecord r, Modifier m)
		: base(r, m)
	{
		Type = ActionType.MoveTimeline;
	}

	internal override bool IsStorageEmpty()
	{
		return true;
	}

	internal override bool HasBackupData()
	{
		int num = 0;
		foreach (object changedObject in changedObjects)
		{
			if ((int)changedObject != ActiveManager.ComposeStore.ComboNumbers[num])
			{
				return true;
			}
			num++;
		}
		return false;
	}

	internal override void ApplyState(State s)
	{
		var comboNumbers = ActiveManager.ComposeStore.ComboNumbers;
		for (int i = 0; i < changedObjects.Count; i++)
		{
			int num = (int)changedObjects[i];
			if (comboNumbers[i] != num)
			{
				changedObjects[i] = comboNumbers[i];
				comboNumbers[i] = num;
			}
		}
	}
}
