/// <summary>
/// Undoable action for transformations removed from storyboard sprites; the entries hold the
/// object, the transformation and its place in the list.
/// </summary>
internal sealed class RemoveTransformationAction : fenvivik.GameModes.Edit.Records.EventAction
{
	internal RemoveTransformationAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
	{
		base.Type = fenvivik.GameModes.Edit.Records.ActionType.RemoveTransformation;
	}

	/// <summary>
	/// The data this action needs lives in RemovedTransformations, which HasBackupData checks, not
	/// in the record's storage.
	/// </summary>
	internal override bool IsStorageEmpty()
	{
		return true;
	}

	internal override bool HasBackupData()
	{
		return this.RemovedTransformations.Count > 0;
	}

	internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
	{
		// Entries are applied one by one in list order. An entry whose object or sprite is now
		// gone is skipped, not failed.
		foreach (fenvivik.GameModes.Edit.Records.EventRecord.TransformationEntry current in this.RemovedTransformations)
		{
			TimelineItem item = current.StoryboardObject;
			if (item == null || item.Sprite == null)
			{
				continue;
			}
			// Redo removes the transformation again. Undo puts it back at its saved Order.
			if (state == fenvivik.GameModes.Edit.Records.State.Redo)
			{
				item.Sprite.Transformations.Remove(current.Transformation);
			}
			else if (current.Order >= item.Sprite.Transformations.Count)
			{
				item.Sprite.Transformations.Add(current.Transformation);
			}
			else
			{
				item.Sprite.Transformations.Insert(current.Order, current.Transformation);
			}
		}
	}
}
