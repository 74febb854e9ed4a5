/// <summary>
/// Undoes and redoes the adding of transformations to timeline items, using the entries in
/// AddedTransformations. Undo removes each entry's transformation from its item's sprite. Redo puts
/// it back at the entry's Order, or appends it when Order is at or past the current count. Entries
/// whose item or sprite is null are skipped in both directions. IsStorageEmpty always returns true,
/// and HasBackupData is true only while at least one entry is stored.
/// </summary>
internal sealed class AddTransformationAction : fenvivik.GameModes.Edit.Records.EventAction
{
	internal AddTransformationAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
	{
		base.Type = fenvivik.GameModes.Edit.Records.ActionType.AddTransformation;
	}

	internal override bool IsStorageEmpty()
	{
		return true;
	}

	internal override bool HasBackupData()
	{
		return this.AddedTransformations.Count > 0;
	}

	internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
	{
		switch (state)
		{
		case fenvivik.GameModes.Edit.Records.State.Undo:
			foreach (fenvivik.GameModes.Edit.Records.EventRecord.TransformationEntry current in this.AddedTransformations)
			{
				TimelineItem item = current.StoryboardObject;
				if (item != null)
				{
					if (item.Sprite != null)
					{
						item.Sprite.Transformations.Remove(current.Transformation);
					}
				}
			}
			break;
		case fenvivik.GameModes.Edit.Records.State.Redo:
			foreach (fenvivik.GameModes.Edit.Records.EventRecord.TransformationEntry current2 in this.AddedTransformations)
			{
				TimelineItem item2 = current2.StoryboardObject;
				if (item2 != null)
				{
					if (item2.Sprite != null)
					{
						// Example: on a sprite holding 3 transformations, Order 1 inserts at index
						// 1, while Order 3 or Order 7 appends at index 3.
						if (current2.Order >= item2.Sprite.Transformations.Count)
						{
							item2.Sprite.Transformations.Add(current2.Transformation);
						}
						else
						{
							item2.Sprite.Transformations.Insert(current2.Order, current2.Transformation);
						}
					}
				}
			}
			break;
		}
	}
}
