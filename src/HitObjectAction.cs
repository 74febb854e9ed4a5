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
}
