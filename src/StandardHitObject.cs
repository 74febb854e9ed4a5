/*
 * A hit circle type that adds nothing of its own: each of its three constructors passes its
 * arguments straight to the matching HitCircle constructor. They cover plain circles, circles with
 * a sound type and combo offset, and circles with separate whistle, finish and clap flags.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class StandardHitObject : HitCircle
{
	internal StandardHitObject(HitObjectManager hitObjectManager, Vector2 startPosition, int startTime, bool comboStart)
		: base(hitObjectManager, startPosition, startTime, comboStart)
	{
	}

	internal StandardHitObject(HitObjectManager hitObjectManager, Vector2 startPosition, int startTime, bool comboStart,
				 HitObjectSoundType soundType, int newComboOffset)
		: base(hitObjectManager, startPosition, startTime, comboStart, soundType, newComboOffset)
	{
	}

	internal StandardHitObject(HitObjectManager hitObjectManager, Vector2 startPosition, int startTime, bool comboStart,
				 bool whistle, bool finish, bool clap, int newComboOffset)
		: base(hitObjectManager, startPosition, startTime, comboStart, whistle, finish, clap, newComboOffset)
	{
	}
}
