/*
 * Builds fruit objects. Circles become animated fruit, sliders become streams with fruit at evenly
 * spaced times, and spinners become a SliderTickHitObject spanning start to end. The count field
 * is shared by every call that picks a fruit kind, so kinds cycle through sampleNames in creation
 * order across all objects. Each top-level object finishes through ApplySamples.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common.Helpers;

internal sealed class ParticleEmitter : HitObjectFactory
{
    private float spread;
    private int lastTime;
    private int count;
    internal FastRandom Random = new FastRandom(1337);

    public ParticleEmitter(HitObjectManager manager) : base(manager)
    {
        // Random is reseeded with a fixed value, so its draws repeat from one emitter to the next.
        Random.Reinitialise(1337);
    }

    private static readonly string[] sampleNames = new string[] { StringTable.Lookup(1402554743), StringTable.Lookup(1402554732), StringTable.Lookup(1402554655), StringTable.Lookup(1402554643) };
    private static readonly string[] extraSampleNames = new string[] { StringTable.Lookup(1402554630) };

    internal override HitObjectBase2 CreateCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // Arguments are evaluated left to right, so GetNextColour runs before count is read and
        // the circle receives the counter after its own increment.
        return ApplySamples(new AnimatedHitCircle(Context, position, startTime, newCombo, soundType, GetNextColour(), count), sampleSet, additionSet, customSet, sampleFile);
    }

    internal override TimedHitObject CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> soundTypes, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, List<HitObjectItem> sampleSets, List<HitObjectItem> additionSets, CustomSet customSet, int volume, string sampleFile)
    {
        // The slider's kind takes a turn from the same counter as single fruit.
        CompositeSlider slider = new CompositeSlider(Context, position, startTime, newCombo, soundType, curveType, repeatCount, length, points, soundTypes, sampleNames[count++ % sampleNames.Length]);
        slider.Recalculate(true);
        // The stream drops a fruit at its head and at each scoring point along its path to the end.
        int drops = System.Math.Max(1, (int)(slider.SpatialLength * slider.SegmentCount / HitObjectManager.SliderScoringPointDistance));
        for (int i = 0; i <= drops; i++)
        {
            // The maths is integer, so times truncate, and i equal to drops lands exactly on
            // EndTime.
            int time = startTime + (slider.EndTime - startTime) * i / drops;
            slider.NestedObjects.Add(new AnimatedHitCircle(Context, slider.PositionAtTime(time), time, false, soundType, GetNextColour(), i));
        }
        return ApplySamples(slider, sampleSet, additionSet, customSet, sampleFile);
    }

    internal override SpinnerObject CreateSpinner(int startTime, int endTime, HitObjectSoundType soundType, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // lastTime records the end of the latest spinner.
        lastTime = endTime;
        return ApplySamples(new SliderTickHitObject(Context, startTime, endTime, soundType), sampleSet, additionSet, customSet, sampleFile);
    }

    internal override HitObjectBase2 CreateNewComboCircle(Vector2 position, int startTime, int endTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // The end time is not passed on, so the result is a plain circle.
        return CreateCircle(position, startTime, newCombo, soundType, comboOffset, sampleSet, additionSet, customSet, volume, sampleFile);
    }

    /// <summary>
    /// The next fruit kind in turn, as the suffix of its texture names.
    /// </summary>
    internal string GetNextColour()
    {
        return sampleNames[count++ % sampleNames.Length];
    }
}
