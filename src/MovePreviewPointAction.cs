/*
 * Undo record for the current beatmap's trackStartOffset, kept in changedObjects[0]. HasBackupData
 * tells whether it differs from the live value, and ApplyState swaps the two, so applying it twice
 * restores the offset.
 */
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements.Beatmaps;
using Action = fenvivik.GameModes.Edit.Records.Action;

internal sealed class MovePreviewPointAction : PreviewPointAction
{
	internal MovePreviewPointAction(PreviewPointRecord r, Modifier m)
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
		int offset = BeatmapManager.GetCurrent().trackStartOffset;
		return offset != (int)changedObjects[0];
	}

	internal override void ApplyState(State s)
	{
		Beatmap beatmap = BeatmapManager.GetCurrent();
		int offset = beatmap.trackStartOffset;
		beatmap.trackStartOffset = (int)changedObjects[0];
		changedObjects[0] = offset;
	}
}
