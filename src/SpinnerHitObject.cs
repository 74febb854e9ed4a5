using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed partial class SpinnerHitObject : IndicatorObject
{
    /// <summary>
    /// An indicator object built with a looked-up texture name. Its decorations are first set
    /// upright, then each one gets its own copy of a rotation transformation running from PreEmpt
    /// before StartTime to 2000 ms after it, whose EndValue is its Duration() divided by 200, so a
    /// longer span turns further.
    /// </summary>
    public SpinnerHitObject(HitObjectManager hitObjectManager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, string textureName)
        : base(hitObjectManager, position, startTime, newCombo, soundType, StringTable.Lookup(1402554690))
    {
        Decorations.ForEach(onDrawableAdded);

        Transformation rotation = new Transformation(TransformType.Rotation, 0f, 0f, StartTime - Game.PreEmpt, StartTime + 2000, EasingType.None);
        rotation.EndValue = rotation.Duration() / 200f;

        Decorations.ForEach(sprite => applyRotation(sprite, rotation));
    }

    /// <summary>
    /// The spinning fruit starts upright.
    /// </summary>
    private static void onDrawableAdded(Sprite sprite)
    {
        sprite.Rotation = 0f;
    }

    private static void applyRotation(Sprite sprite, Transformation rotation)
    {
        sprite.Transformations.Add(rotation.Clone());
    }
}
