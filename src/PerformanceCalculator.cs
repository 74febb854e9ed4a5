/*
 * Rates a CatchTheBeat beatmap. One timing entry is made for each object that is neither a spinner
 * nor an AnimatedHitCircle. The entries are sorted by start time, and each one's strain is built
 * on its predecessor. The square root of the weighted speed peaks, times 0.145, is the star
 * rating. When asked, the rating and two more derived values are also written into a dictionary.
 */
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

    internal override HitObjectManager CreateSession()
    {
        return new GameplayHost(false);
    }

    protected override bool ModsRequireReload(Mods old)
    {
        // Hard rock causes a change in circle size
        if ((((int)(Mods)CurrentSession.ActiveMods ^ (int)old) & (int)Mods.HardRock) > 0)
        {
            return true;
        }

        return false;
    }

    protected override double ComputeDifficulty(Dictionary<string, string> additionalinfo)
    {
        _objectsByDifficulty = new List<HitObjectTiming>(CalculatedHitObjects.Count);

        // With a ratio of 1 and ScaleMin 1, big = 305 × 0.7 = 213.5 and small = 213.5 / 2 × 0.8 =
        // 85.4, which is 0.4 of big.
        float bigCircleRadius = 305.0f / GameBase.Window.GetRatio() * CurrentSession.ScaleMin * 0.7f;
        float smallCircleRadius = bigCircleRadius / 2;
        (CurrentSession as GameplayHost).SetCircleSizeCalc(bigCircleRadius);
        smallCircleRadius *= 0.8f;

        foreach (HitObject2 hobject in CalculatedHitObjects)
        {
            if (hobject is SpinnerHitObject || hobject is AnimatedHitCircle)
            {
                continue;
            }

            _objectsByDifficulty.Add(new HitObjectTiming(hobject, smallCircleRadius));
        }

        // Strain is computed between neighbours, so the entries must be in start-time order first.
        _objectsByDifficulty.Sort((a, b) => a.Start.CompareTo(b.Start));

        // A map with no rated objects gives 0 and adds no extra info.
        if (!ComputeDifficultyInternals())
            return 0;

        // Weighted peaks of 100 give √100 × 0.145 = 1.45.
        double starRating = Math.Sqrt(ComputeRunningDifficultyInternals()) * 0.145;

        if (additionalinfo != null)
        {
            additionalinfo.Add(StringTable.Lookup(1402513243), starRating.ToString(StringTable.Lookup(1402523619), GameBase.NumberFormat));
            double overlap = CurrentSession.PreEmpt / RateMultiplier;
            // Piecewise in overlap: above 1200 it is (1800 − overlap) / 120, so 1500 gives 2.5;
            // otherwise it is (1200 − overlap) / 150 + 5, so 450 gives 10. Both pieces give 5 at
            // 1200.
            additionalinfo.Add(StringTable.Lookup(1402513233), ((overlap > 1200.0 ? -(overlap - 1800) / 120.0 : -(overlap - 1200) / 150.0 + 5)).ToString(StringTable.Lookup(1402523619), GameBase.NumberFormat));
            additionalinfo.Add(StringTable.Lookup(1402513224), _objectsByDifficulty.Count.ToString(GameBase.NumberFormat));
        }

        return starRating;
    }

    public static Mods GetRelevantMods()
    {
        return Mods.HardRock | Mods.HalfTime | Mods.DoubleTime | Mods.Easy;
    }

    /// <summary>
    /// Each object's strain builds on the one before it; false when there is nothing to rate.
    /// </summary>
    private bool ComputeDifficultyInternals()
    {
        if (_objectsByDifficulty.Count == 0)
            return false;
        // Starts at 1: the first entry has no predecessor and keeps its initial strain.
        for (int i = 1; i < _objectsByDifficulty.Count; i++)
            _objectsByDifficulty[i].CalculateStrain(_objectsByDifficulty[i - 1], RateMultiplier);
        return true;
    }

    /// <summary>
    /// The interval peaks of the strains (400 ms of real time each), highest first, weighted 1, 0.9, 0.81...
    /// </summary>
    private double ComputeRunningDifficultyInternals()
    {
        // Each pair is a start time and the speed strain at that time.
        List<double[]> strains = new List<double[]>(_objectsByDifficulty.Count);
        foreach (HitObjectTiming h in _objectsByDifficulty)
            strains.Add(new double[] { h.Start, h.Speed });
        // The window grows with the rate: RateMultiplier 1.5 makes 600 ms of map time.
        return WeightedPeaks(strains, 400 * RateMultiplier, HitObjectTiming.SpeedFactor);
    }
}
