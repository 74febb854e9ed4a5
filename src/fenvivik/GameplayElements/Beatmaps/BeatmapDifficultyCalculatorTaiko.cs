/*
 * Rates a Taiko beatmap from strains in which each hit's bonus rewards changes of colour and
 * rhythm. It then turns the weighted strain peaks into a star value and can add the strain and the
 * rate-adjusted 300 hit window as category entries.
 */
using System;
using System.Collections.Generic;
using fenvivik_common;
using fenvivik.GameplayElements.HitObjects;

namespace fenvivik.GameplayElements.Beatmaps
{
    public class BeatmapDifficultyCalculatorTaiko : BeatmapDifficultyCalculator
    {
        public static Mods RelevantMods =>
            Mods.HardRock |
            Mods.HalfTime |
            Mods.DoubleTime |
            Mods.Easy;

        protected override PlayModes PlayMode => PlayModes.Taiko;

        public BeatmapDifficultyCalculatorTaiko(Beatmap Beatmap)
            : base(Beatmap)
        {
        }

        internal override HitObjectManager CreateSession()
        {
            return new DifficultyRestoringPlayer(false);
        }

        /// <summary>
        /// Each hit adds the speed of its rhythm (per second of real time), raised when the drum colour
        /// (whistle or clap for a rim hit) changes or the rhythm changes; strain decays between hits.
        /// </summary>
        protected override double ComputeDifficulty(Dictionary<string, string> CategoryDifficulty)
        {
            // Shared across calls of the lambda, so each delta is compared with the previous
            // call's; it starts at 0, so the first call gets no rhythm bonus.
            double previousDelta = 0;
            List<double[]> strains = Strains((h, previous, delta) =>
            {
                double bonus = IsRim(h) != IsRim(previous) ? 0.5 : 0;
                // Deltas of 150 then 100 differ by 50, above 20, which adds 0.3; with a colour
                // change as well, the bonus is 0.8.
                if (previousDelta > 0 && Math.Abs(delta - previousDelta) > 20)
                    bonus += 0.3;
                previousDelta = delta;
                return bonus;
            });

            if (strains.Count == 0)
                return 0;

            double star = Math.Sqrt(WeightedPeaks(strains, 400 * RateMultiplier, STRAIN_DECAY)) * 0.11;
            if (CategoryDifficulty != null)
            {
                CategoryDifficulty.Add("Strain", star.ToString("0.00", GameBase.NumberFormat));
                // A window of 35 with a rate multiplier of 1.5 gives 23.33, rounded up to 24.0.
                CategoryDifficulty.Add("Hit window 300 (ms)", Math.Ceiling(CurrentSession.HitWindow300 / RateMultiplier).ToString("0.0", GameBase.NumberFormat));
            }
            return star;
        }

        private static bool IsRim(HitObject2 h)
        {
            return (h.SoundType & (HitObjectSoundType.Whistle | HitObjectSoundType.Clap)) > 0;
        }
    }
}
