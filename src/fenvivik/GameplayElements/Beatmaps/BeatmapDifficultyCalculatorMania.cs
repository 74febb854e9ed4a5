/*
 * Mania star rating. Each lane note, and each node of a slider object, becomes a
 * DifficultyTracker; the trackers are sorted by start time and each computes its strain against
 * the one before it. The peak strain of each fixed window is kept, and the peaks are summed with
 * weights falling by 0.9. That sum times 0.018 is the result, and the optional category strings
 * report it with the hit window and key count. The constructor's key mod is ORed into every mod
 * combination, and a change of key mod forces a full reload.
 */
using System;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.GameplayElements.HitObjects.Mania;
using fenvivik_common;
using System.Collections.Generic;
using fenvivik.GameplayElements.HitObjects.Fenvivik;
using Newtonsoft.Json;
using fenvivik.Helpers;

namespace fenvivik.GameplayElements.Beatmaps
{
    public class BeatmapDifficultyCalculatorMania : BeatmapDifficultyCalculator
    {
        Mods KeyMod;

        public static Mods RelevantMods =>
            Mods.HardRock |
            Mods.HalfTime |
            Mods.DoubleTime |
            Mods.Easy |
            Mods.KeyMod;

        protected override PlayModes PlayMode => PlayModes.FenvivikMania;

        public BeatmapDifficultyCalculatorMania(Beatmap Beatmap, Mods keyMod)
            : base(Beatmap)
        {
            // Maps that are already mania ignore the passed key mod; only converted maps keep it.
            if (Beatmap.GetPlayMode() == PlayModes.FenvivikMania)
                keyMod = Mods.None;

            this.KeyMod = keyMod;
        }

        public override Mods[] ModCombinations
        {
            get
            {
                Mods[] ret = new Mods[BaseModCombinations.Length];

                for (int i = 0; i < BaseModCombinations.Length; i++)
                   ret[i] = KeyMod | BaseModCombinations[i];

                return ret;
            }
        }

        internal override HitObjectManager CreateSession()
        {
            return new PlayfieldState2(false);
        }

        protected override bool ModsRequireReload(Mods Mods)
        {
            // Only key-mod bits are compared, so other mod changes take the fast path in
            // GetDifficulty.
            if (((Mods)CurrentSession.ActiveMods & Mods.KeyMod) != (Mods & Mods.KeyMod))
                return true;

            return false;
        }

        /// <summary>
        /// Rebuilt on every ComputeDifficulty call.
        /// </summary>
        List<DifficultyTracker> trackers;

        protected override double ComputeDifficulty(Dictionary<string, string> CategoryDifficulty)
        {
            trackers = new List<DifficultyTracker>(CalculatedHitObjects.Count);

            foreach (var h in CalculatedHitObjects)
            {
                // Slider objects add their node objects, not themselves; objects that are neither
                // sliders nor lane markers are skipped.
                if (h is SliderHitObject)
                    ((SliderHitObject)h).NodeObjects.ForEach(AddObject);
                else if (h is LaneMarker)
                    trackers.Add(new DifficultyTracker((LaneMarker)h));
            }
            // CalculateStrainValues pairs each tracker with its predecessor, so they must be in
            // start-time order. List.Sort is not stable, so trackers with equal times may swap.
            trackers.Sort((left, right) => left.Owner.StartTime.CompareTo(right.Owner.StartTime));

            // With no trackers the result is 0 and CategoryDifficulty is left untouched.
            if (!CalculateStrainValues())
                return 0;

            var star = CalculateDifficulty() * 0.018;
            if (CategoryDifficulty != null)
            {
                // Dictionary.Add throws on existing keys; GetDifficulty would then return -1.
                CategoryDifficulty.Add("Strain", star.ToString("0.00", GameBase.NumberFormat));
                // Shown in real time, rounded up: a 40 ms window under DoubleTime gives 26.67,
                // shown as "27.0".
                CategoryDifficulty.Add("Hit window 300 (ms)", Math.Ceiling(CurrentSession.HitWindow300 / RateMultiplier).ToString("0.0", GameBase.NumberFormat));
                // The key count is taken from the active mods with these bits cleared.
                CategoryDifficulty.Add("Keys (Note: key count may be changed by some unique maps)", ModState.GetKeyCount((Mods)CurrentSession.ActiveMods & ~(Mods.Hidden | Mods.HardRock | Mods.DoubleTime | Mods.Flashlight | Mods.Fading), PlayModes.FenvivikMania, SourceBeatmap).ToString("0.00", GameBase.NumberFormat));
            }
            return star;
        }

        /// <summary>
        /// Window length in real time. CalculateDifficulty scales it by RateMultiplier because
        /// start times are in map time, so under DoubleTime a window spans 600 ms of map time.
        /// </summary>
        protected const double STRAIN_STEP = 400;
        protected const double DECAY_WEIGHT = 0.9;

        /// <summary>
        /// The first tracker never has CalculateStrains called; each later one gets its predecessor
        /// and the rate.
        /// </summary>
        protected bool CalculateStrainValues()
        {
            using (List<DifficultyTracker>.Enumerator ho = trackers.GetEnumerator())
            {
                if (!ho.MoveNext()) return false;
                DifficultyTracker first = ho.Current;
                while (ho.MoveNext())
                {
                    DifficultyTracker current = ho.Current;
                    current.CalculateStrains(first, RateMultiplier);
                    first = current;
                }
            }
            return true;
        }

        protected double CalculateDifficulty()
        {
            double maxStrainTime = STRAIN_STEP * RateMultiplier;

            List<double> highestStrains = new List<double>();

            double intervalEndTime = maxStrainTime;
            double maximumStrain = 0;
            double currentStrain;

            DifficultyTracker previousHitObject = null;

            foreach (DifficultyTracker hitObject in trackers)
            {
                // Each window passed without a new object is closed with its peak. The next window
                // starts from the previous tracker's two strain parts, decayed separately to the
                // window's end.
                while (hitObject.Owner.StartTime > intervalEndTime)
                {   // add maximum strain for this interval
                    highestStrains.Add(maximumStrain);
                    if (previousHitObject == null)
                        maximumStrain = 0;
                    else
                    {
                        double decay = Math.Pow(DifficultyTracker.DecayFactor, (intervalEndTime - previousHitObject.Owner.StartTime) / 1000);
                        double decay2 = Math.Pow(DifficultyTracker.ThresholdFactor, (intervalEndTime - previousHitObject.Owner.StartTime) / 1000);
                        maximumStrain = previousHitObject.GetStrain() * decay + previousHitObject.Strain2 * decay2;
                    }
                    intervalEndTime += maxStrainTime;
                }

                // The peak is compared against the sum of both strain parts.
                currentStrain = hitObject.GetStrain() + hitObject.Strain2;

                if (currentStrain > maximumStrain)
                    maximumStrain = currentStrain;

                previousHitObject = hitObject;
            }

            double difficulty = 0;
            double weight = 1.0;
            // Peaks are sorted highest first, so the largest gets weight 1, the next 0.9, then
            // 0.81.
            highestStrains.Sort((x, y) => y.CompareTo(x));

            foreach (double strain in highestStrains)
            {
                difficulty += weight * strain;
                weight *= DECAY_WEIGHT;
            }

            return difficulty;
        }

        /// <summary>
        /// Method-group target for ForEach over a slider's node objects.
        /// </summary>
        void AddObject(LaneMarker t)
        {
            trackers.Add(new DifficultyTracker(t));
        }

    }
}
