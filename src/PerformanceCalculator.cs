using System;
using System.Collections.Generic;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common;

internal sealed class PerformanceCalculator : BeatmapDifficultyCalculator
{
    private List<HitObjectTiming> _objectsByDifficulty;

    public PerformanceCalculator(Beatmap beatmap)
        : base(beatmap)
    {
    }

    protected override PlayModes PlayMode { get { return PlayModes.CatchTheBeat; } }

    internal override HitObjectManager CreateSkill()
    {
        return new GameplayHost(false);
    }

    protected override bool ModsRequireReload(Mods old)
    {
        // Hard rock causes a change in circle size
        if ((((int)(Mods)hitObjectManager.ActiveMods ^ (int)old) & (int)Mods.HardRock) > 0)
        {
            return true;
        }

        return false;
    }

    protected override double ComputeDifficulty(Dictionary<string, string> additionalinfo)
    {
        _objectsByDifficulty = new List<HitObjectTiming>(hitObjects.Count);

        // Catch radius depends on field ratio and object scale; the small radius used per object
        // is half of it times 0.8, i.e. 0.4 of the big radius.
        float bigCircleRadius = 305.0f / GameBase.GameField.GetRatio() * hitObjectManager.ScaleMin * 0.7f;
        float smallCircleRadius = bigCircleRadius / 2;
        (hitObjectManager as GameplayHost).SetCircleSizeCalc(bigCircleRadius);
        smallCircleRadius *= 0.8f;

        foreach (HitObject2 hobject in hitObjects)
        {
            // Spinners and animated hit circles are left out of difficulty and of the object
            // count.
            if (hobject is SpinnerHitObject || hobject is AnimatedHitCircle)
            {
                continue;
            }

            _objectsByDifficulty.Add(new HitObjectTiming(hobject, smallCircleRadius));
        }

        // Objects are sorted by start time because the strain pass expects them in time order.
        _objectsByDifficulty.Sort((a, b) => a.Start.CompareTo(b.Start));

        // A failed internal pass gives a rating of 0 and no extra info.
        if (!ComputeDifficultyInternals())
            return 0;

        // The star rating is the square root of the running difficulty scaled by 0.145, e.g. a
        // running value of 400 gives 20 * 0.145 = 2.9.
        double starRating = Math.Sqrt(ComputeRunningDifficultyInternals()) * 0.145;

        if (additionalinfo != null)
        {
            additionalinfo.Add(StringTable.Lookup(1402513243), starRating.ToString(StringTable.Lookup(1402523619), GameBase.NumberFormat));
            double overlap = hitObjectManager.PreEmpt / timeOverlap;
            // The ratio is mapped piecewise at 1200: e.g. 1500 gives -(1500 - 1800) / 120 = 2.5,
            // and 900 gives -(900 - 1200) / 150 + 5 = 7.
            additionalinfo.Add(StringTable.Lookup(1402513233), ((overlap > 1200.0 ? -(overlap - 1800) / 120.0 : -(overlap - 1200) / 150.0 + 5)).ToString(StringTable.Lookup(1402523619), GameBase.NumberFormat));
            additionalinfo.Add(StringTable.Lookup(1402513224), _objectsByDifficulty.Count.ToString(GameBase.NumberFormat));
        }

        return starRating;
    }
}
