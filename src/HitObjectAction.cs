using fenvivik.GameModes.Edit.Records;
using fenvivik_common.Helpers;
using System.Collections.Generic;

internal abstract class HitObjectAction : Action
{
	/// <summary>
	/// Callback run for each affected hit object.
	/// </summary>
	internal delegate void HitObjectHandler(HitObject2 p0);

	protected List<int> StoredIndices;

	internal HitObjectAction(HitObjectRecord r, Modifier m)
		: base(r, m)
	{
	}

	/// <summary>
	/// Runs the handler on the objects stored since the last snapshot.
	/// </summary>
	internal void Mutate(HitObjectHandler handler)
	{
		for (int i = storageIndex; i >= 0 && i < changedObjects.Count; i++)
		{
			handler((HitObject2)changedObjects[i]);
		}
	}

	/// <summary>
	/// Runs a selection tool on the changed objects: they are the selection while it runs.
	/// </summary>
	internal void Mutate(VoidDelegate tool)
	{
		SliderEditor layer = ActiveManager.Editor.ModeLayer;
		List<HitObject2> selection = new List<HitObject2>(layer.SelectedObjects);
		layer.SelectObjects(changedObjects);
		tool();
		layer.SelectedObjects.Clear();
		layer.SelectedObjects.AddRange(selection);
	}

	/// <summary>
	/// Keeps the editor's selected slider points, so applying the action can select them again.
	/// </summary>
	internal void StoreSelectedPoints(bool keepExisting)
	{
		if (keepExisting && StoredIndices != null)
		{
			return;
		}
		SliderEditor layer = ActiveManager.Editor?.ModeLayer;
		StoredIndices = layer == null ? new List<int>() : new List<int>(layer.SelectedPoints);
	}

	/// <summary>
	/// Selects the recorded objects in the editor and runs the tool operation on that selection.
	/// </summary>
	internal void RunOnRecorded(VoidDelegate operation)
	{
		SliderEditor layer = ActiveManager.Editor.ModeLayer;
		layer.SelectObjects(changedObjects);
		operation();
	}

	/// <summary>
	/// Pads or trims a slider's per-point sample list to one entry per repeat end.
	/// </summary>
	internal void FitSamplesToRepeats<T>(SliderObject slider, List<T> samples)
	{
		int count = slider.Repeats + 1;
		T fill = samples.Count > 0 ? samples[samples.Count - 1] : default(T);
		while (samples.Count < count)
		{
			samples.Add(fill);
		}
		if (samples.Count > count)
		{
			samples.RemoveRange(count, samples.Count - count);
		}
	}
}
