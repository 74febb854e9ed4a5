/*
 * A hold note subclass that adds nothing, passing the manager, start and end time, column and
 * sound type straight to HoldNote.
 */
using fenvivik.GameplayElements.HitObjects;

internal sealed class SliderHitObject2 : HoldNote
{
    public SliderHitObject2(HitObjectManager hitObjectManager, int startTime, int endTime, int column, HitObjectSoundType soundType)
        : base(hitObjectManager, startTime, endTime, column, soundType)
    {
    }
}
