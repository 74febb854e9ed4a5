/*
 * Indicator object whose decorations spin: each decoration loses its existing rotation transforms
 * and gets its own copy of one rotation with a random starting angle.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed partial class SpinningSprite : IndicatorObject
{
    public SpinningSprite(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, string sampleName) : base(manager, position, startTime, newCombo, soundType, StringTable.Lookup(1402554690))
    {
        this.Decorations.ForEach(ResetDecoration);
        // The current playfield must be a ParticleEmitter; otherwise the as-cast gives null and
        // this line throws. The starting angle lies in [0, 2) radians.
        float rotation = (float)(this.Game.CurrentPlayfield as ParticleEmitter).Random.NextDouble() * 2f;
        Transformation transform = new Transformation(TransformType.Rotation, rotation, 0f, this.StartTime - this.Game.PreEmpt, this.StartTime + 2000, EasingType.None);
        // Turns 1 radian per 200 ms: a PreEmpt of 600 gives 2600 ms, which is 13 radians past the
        // starting angle.
        transform.EndValue = transform.Duration() / 200f + rotation;
        this.Decorations.ForEach(delegate (Sprite sprite)
        {
            ApplyRotation(sprite, transform);
        });
    }

    private static void ResetDecoration(Sprite sprite)
    {
        sprite.Transformations.RemoveAll(t => t.Type == TransformType.Rotation);
        sprite.Rotation = 0f;
    }

    private static void ApplyRotation(Sprite sprite, Transformation rotation)
    {
        sprite.Transformations.Add(rotation.Clone());
    }
}
