using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik_common;

namespace fenvivik.GameplayElements.Beatmaps
{
    public class BeatmapDifficultyCalculatorFenvivik : BeatmapDifficultyCalculator
    {
        public static Mods RelevantMods =>
            Mods.HardRock |
            Mods.HalfTime |
            Mods.DoubleTime |
            Mods.Easy;

        protected override PlayModes PlayMode => PlayModes.Fenvivik;

        public BeatmapDifficultyCalculatorFenvivik(Beatmap Beatmap)
            : base(Beatmap)
        {
        }

        internal override HitObjectManager CreateSession()
        {
            return new HitObjectWrapper(false);
        }

        protected const double STRAIN_DECAY = 0.3;

        /// <summary>
        /// Each object adds the speed of its rhythm (per second of real time), raised by the jump
        /// from the previous object in circle radii; strain decays between objects.
        /// </summary>
        protected override double ComputeDifficulty(Dictionary<string, string> CategoryDifficulty)
        {
            List<double[]> strains = new List<double[]>();
            HitObject2 previous = null;
            double strain = 0;
            double radius = Math.Max(1, CurrentSession.HitObjectRadius);

            foreach (HitObject2 h in CalculatedHitObjects)
            {
                if (h is SpinnerObject)
                    continue;
                if (previous != null)
                {
                    double delta = Math.Max(50, (h.StartTime - previous.StartTime) / RateMultiplier);
                    double jump = Vector2.Distance(h.Position, previous.EndPosition) / radius;
                    strain = strain * Math.Pow(STRAIN_DECAY, delta / 1000) + 1000 / delta * (1 + 0.4 * Math.Min(jump, 10));
                }
                strains.Add(new double[] { h.StartTime, strain });
                previous = h;
            }

            if (strains.Count == 0)
                return 0;

            double star = Math.Sqrt(WeightedPeaks(strains, 400 * RateMultiplier, STRAIN_DECAY)) * 0.12;
            if (CategoryDifficulty != null)
            {
                CategoryDifficulty.Add("Strain", star.ToString("0.00", GameBase.NumberFormat));
                CategoryDifficulty.Add("Objects", strains.Count.ToString(GameBase.NumberFormat));
            }
            return star;
        }

        /// <summary>
        /// The highest strain of each interval (time, strain pairs in time order; an empty interval keeps the
        /// last strain decayed to its end), summed from highest to lowest with weights 1, 0.9, 0.81...
        /// </summary>
        internal static double WeightedPeaks(List<double[]> strains, double interval, double decay)
        {
            List<double> peaks = new List<double>();
            double end = interval, peak = 0;
            double[] last = null;
            foreach (double[] s in strains)
            {
                while (s[0] > end)
                {
                    peaks.Add(peak);
                    peak = last == null ? 0 : last[1] * Math.Pow(decay, (end - last[0]) / 1000);
                    end += interval;
                }
                peak = Math.Max(peak, s[1]);
                last = s;
            }
            peaks.Add(peak);
            peaks.Sort((x, y) => y.CompareTo(x));

            double difficulty = 0, weight = 1;
            foreach (double p in peaks)
            {
                difficulty += weight * p;
                weight *= 0.9;
            }
            return difficulty;
        }
    }
}
