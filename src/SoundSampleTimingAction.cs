/*
 * Undo record for the sample sets of timing points. IsStorageEmpty throws when there is no new
 * data; otherwise it copies each changed point's SampleSet into storedSampleSets through Mutate.
 * HasBackupData compares the two by index, ApplyState hands each point's SampleSet and its index
 * to ListHelper.Swap, and ReleaseStorage queues the list in removeList.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;
using Action = fenvivik.GameModes.Edit.Records.Action;

internal sealed partial class SoundSampleTimingAction : TimingAction
{
	private List<HitObjectItem> storedSampleSets = null;

	internal SoundSampleTimingAction(TimingRecord r, Modifier m)
		: base(r, m)
	{
		Type = ActionType.ChangeSoundSample;
	}

	internal override bool IsStorageEmpty()
	{
		if (!hasNewData)
		{
			throw new Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
		}
		// The list is created only when initializeStorage is set; otherwise new entries are
		// appended to the existing list.
		if (initializeStorage)
		{
			storedSampleSets = new List<HitObjectItem>();
		}
		Mutate(new TimingAction.ChangedObjectHandler(StoreSampleSet));
		return true;
	}

	internal override void ReleaseStorage()
	{
		removeList.Add(storedSampleSets);
		base.ReleaseStorage();
	}

	internal override bool HasBackupData()
	{
		int num = 0;
		foreach (TimingPoint changedObject in changedObjects)
		{
			if (changedObject.SampleSet != storedSampleSets[num])
			{
				return true;
			}
			num++;
		}
		return false;
	}

	internal override void ApplyState(State s)
	{
		int num = 0;
		foreach (TimingPoint changedObject in changedObjects)
		{
			ListHelper.Swap(storedSampleSets, num, ref changedObject.SampleSet);
			num++;
		}
	}

	private void StoreSampleSet(TimingPoint point)
	{
		storedSampleSets.Add(point.SampleSet);
	}
}
