/*
 * Builds objects for the standard playfield. Each object kind has two concrete types, and the one
 * used depends on whether the owning manager is a DifficultyRestoringPlayer. Every object,
 * including a hold played as a circle, finishes through ApplySamples.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class PlayfieldStage : HitObjectFactory
{
    public PlayfieldStage(HitObjectManager manager) : base(manager)
    {
    }

    internal override HitObjectBase2 CreateCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // Under a DifficultyRestoringPlayer the circle ignores comboOffset and receives true in
        // its place.
        HitCircle circle = Context is DifficultyRestoringPlayer ? (HitCircle)new ColouredHitObject(Context, position, startTime, newCombo, soundType, true) : new StandardHitObject(Context, position, startTime, newCombo, soundType, comboOffset);
        return ApplySamples(circle, sampleSet, additionSet, customSet, sampleFile);
    }

    internal override TimedHitObject CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> soundTypes, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, List<HitObjectItem> sampleSets, List<HitObjectItem> additionSets, CustomSet customSet, int volume, string sampleFile)
    {
        SliderObject slider = Context is DifficultyRestoringPlayer ? new Slider(Context, position, startTime, newCombo, soundType, curveType, repeatCount, length, points, soundTypes, true) : new SliderObject(Context, position, startTime, newCombo, soundType, curveType, repeatCount, length, points, soundTypes, comboOffset);
        // The slider is recalculated before the per-segment and repeat sample lists are attached.
        slider.Recalculate(true);
        // A null list leaves the slider's own samples in place.
        if (sampleSets != null)
            slider.SegmentSamples = sampleSets;
        if (additionSets != null)
            slider.RepeatSamples = additionSets;
        return ApplySamples(slider, sampleSet, additionSet, customSet, sampleFile);
    }

    internal override SpinnerObject CreateSpinner(int startTime, int endTime, HitObjectSoundType soundType, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // The countdown type is used in place of the spinner when the manager is a
        // DifficultyRestoringPlayer.
        RotationSpinner spinner = Context is DifficultyRestoringPlayer ? new HitCircleCountdown(Context, startTime, endTime, soundType) : new RotationSpinner(Context, startTime, endTime, soundType);
        return ApplySamples(spinner, sampleSet, additionSet, customSet, sampleFile);
    }

    /// <summary>
    /// Hold objects have no kind of their own here; they play as a circle that lasts until the end time.
    /// </summary>
    internal override HitObjectBase2 CreateNewComboCircle(Vector2 position, int startTime, int endTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        HitObjectBase2 circle = CreateCircle(position, startTime, newCombo, soundType, comboOffset, sampleSet, additionSet, customSet, volume, sampleFile);
        // Set after samples are applied, this overrides the end time the circle got from
        // CreateCircle.
        circle.EndTime = endTime;
        return circle;
    }
}
