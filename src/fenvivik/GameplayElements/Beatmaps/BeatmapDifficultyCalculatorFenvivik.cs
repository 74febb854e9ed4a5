/*
 * Rates a beatmap for this mode from strains in which each object's bonus grows with its jump
 * distance. It then turns the weighted strain peaks into a star value and, when a dictionary is
 * given, adds category entries.
 */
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

        /// <summary>
        /// Each object adds the speed of its rhythm (per second of real time), raised by the jump
        /// from the previous object in circle radii; strain decays between objects.
        /// </summary>
        protected override double ComputeDifficulty(Dictionary<string, string> CategoryDifficulty)
        {
            // Clamped to at least 1 so a zero radius cannot divide by zero below.
            double radius = Math.Max(1, CurrentSession.HitObjectRadius);
            // The jump is counted in radii up to 10, so the bonus is at most 4; with radius 30, a
            // jump of 150 is 5 radii, giving 2.0.
            List<double[]> strains = Strains((h, previous, delta) => 0.4 * Math.Min(Vector2.Distance(h.Position, previous.EndPosition) / radius, 10));

            // No strains means a star value of 0 and no category entries.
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
    }
}
