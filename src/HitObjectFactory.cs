/*
 * Abstract factory for the four kinds of hit object a HitObjectManager creates: circles, sliders,
 * spinners and new-combo circles. Subclasses implement each creation method using the manager held
 * in Context, and can pass the new object through ApplySamples to copy the sample fields that all
 * kinds share.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal abstract class HitObjectFactory
{
    protected readonly HitObjectManager Context;

    internal abstract HitObjectBase2 CreateCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile);

    internal abstract TimedHitObject CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> soundTypes, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, List<HitObjectItem> sampleSets, List<HitObjectItem> additionSets, CustomSet customSet, int volume, string sampleFile);

    internal abstract SpinnerObject CreateSpinner(int startTime, int endTime, HitObjectSoundType soundType, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile);

    internal abstract HitObjectBase2 CreateNewComboCircle(Vector2 position, int startTime, int endTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile);

    internal HitObjectFactory(HitObjectManager manager)
    {
        Context = manager;
    }

    /// <summary>
    /// Copies the sample settings every kind shares onto a new object.
    /// </summary>
    protected T ApplySamples<T>(T hitObject, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, string sampleFile) where T : HitObject2
    {
        // sampleSet goes into HeadSprite, additionSet into TailSprite and customSet into
        // Judgement; volume is not handled here. The same object is returned for chaining.
        hitObject.HeadSprite = sampleSet;
        hitObject.TailSprite = additionSet;
        hitObject.Judgement = customSet;
        hitObject.SampleName = sampleFile;
        return hitObject;
    }
}
