/*
 * A slider that carries a label and nested indicator objects, drops its timer, and reports combo
 * number -1 whatever is written to it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class CompositeSlider : SliderObject
{
	private readonly string label;
	internal List<IndicatorObject> NestedObjects = new List<IndicatorObject>();

	internal CompositeSlider(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> sounds, string label) : base(manager, position, startTime, newCombo, soundType, curveType, repeatCount, length, points, sounds, 0)
	{
		this.label = label;
		Timer = null;
	}

	public override int ComboNumber
	{
		get { return -1; }
		// Any value written is replaced by -1 in the base, so renumbering cannot give it a combo
		// number.
		set { base.ComboNumber = -1; }
	}
}
