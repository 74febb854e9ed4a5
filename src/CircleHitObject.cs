/*
 * A hit circle that shows its combo number, made visible after the base constructor, and carries
 * its own position and stack offset fields.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class CircleHitObject : HitCircle
{
    internal Vector2 Position;
    internal float StackOffset;

    internal CircleHitObject(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset)
        : base(manager, position, startTime, newCombo, soundType, comboOffset)
    {
        ComboText.Visible = true;
    }
}
