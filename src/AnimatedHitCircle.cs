/*
 * Builds an indicator circle whose decorations scale down from a random size and turn through a
 * random angle over the pre-empt window before its start time, tinted with a random combo colour.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class AnimatedHitCircle : IndicatorObject
{
	private int index;

	public AnimatedHitCircle(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, string sampleFile, int index) : base(manager, position, startTime, newCombo, soundType, sampleFile)
	{
		// The playfield must be a ParticleEmitter; otherwise the cast gives null and the next line
		// throws.
		ParticleEmitter emitter = (object)Game.CurrentPlayfield as ParticleEmitter;
		// NextDouble lies in [0, 1), so the start scale lies in [0.6, 2.2); 0.5 gives 1.4, which
		// eases linearly to 0.6 by StartTime.
		float single = (float)emitter.Random.NextDouble() * 1.6f + 0.6f;
		Transformation transform = new Transformation(TransformType.Scale, single, 0.6f, StartTime - Game.PreEmpt, StartTime, EasingType.None);
		this.Decorations.ForEach(delegate(Sprite tb)
		{
			tb.Transformations.Add(transform);
		});
		Transformation rotation = new Transformation(TransformType.Rotation, RandomSource.NextFloat(-1f, 1f), RandomSource.NextFloat(-1f, 1f), StartTime - Game.PreEmpt, StartTime, EasingType.None);
		this.Decorations.ForEach((Sprite tb) => tb.Transformations.Add(rotation));
		if (Game.ComboColours.Count > 0)
		{
			base.ApplyComboColour(Game.ComboColours[emitter.Random.Next(0, Game.ComboColours.Count)]);
		}
		Type &= ~HitObjectType.NewCombo;
		this.index = index;
	}
}
