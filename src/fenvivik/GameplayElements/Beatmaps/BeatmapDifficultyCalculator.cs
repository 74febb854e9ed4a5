/*
 * Base for per-mode difficulty calculators: it loads a beatmap's hit objects into a session for a
 * mod set, caches them in CalculatedHitObjects, and a subclass's ComputeDifficulty turns them into
 * one number. GetDifficulty is the entry point. It rebuilds the session from a supplied manager,
 * or from the beatmap and mods when nothing is cached or the subclass asks for a reload; otherwise
 * it only swaps the active mods and speed. RateMultiplier is derived from the session's mods and
 * turns map-time gaps into real time. Strains and WeightedPeaks give subclasses a shared scheme of
 * decaying strain and weighted interval peaks.
 */
using System;
using System.Collections.Generic;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common;
using fenvivik.GameplayElements.HitObjects.Fenvivik;
using fenvivik.GameplayElements.HitObjects.Taiko;
using fenvivik.GameplayElements.HitObjects.Mania;
using fenvivik.Helpers;
using fenvivik.Graphics.Primitives;

namespace fenvivik.GameplayElements.Beatmaps
{
    public abstract class BeatmapDifficultyCalculator
    {
        internal Beatmap SourceBeatmap;
        internal HitObjectManager CurrentSession;
        internal List<HitObject2> CalculatedHitObjects = null;
        internal double RateMultiplier = 1;

        protected abstract PlayModes PlayMode { get; }

        internal abstract HitObjectManager CreateSession();
        protected abstract double ComputeDifficulty(Dictionary<string, string> CategoryDifficulty);

        public BeatmapDifficultyCalculator(Beatmap Beatmap)
        {
            // Stores the result of ReloadFromDisk, not the instance passed in, so calculation
            // works on its own loaded copy of the beatmap.
            this.SourceBeatmap = Beatmap.ReloadFromDisk();
        }

        /// <summary>
        /// Nine sets: no speed mod, DoubleTime or HalfTime, each combined with nothing, Easy or
        /// HardRock.
        /// </summary>
        protected static readonly Mods[] BaseModCombinations =
        {
            Mods.None, Mods.DoubleTime, Mods.HalfTime,
            Mods.Easy, Mods.DoubleTime | Mods.Easy, Mods.HalfTime | Mods.Easy,
            Mods.HardRock, Mods.DoubleTime | Mods.HardRock, Mods.HalfTime | Mods.HardRock
        };

        /// <summary>
        /// Clearing the field after disposing matters because LoadMod disposes any non-null session
        /// again.
        /// </summary>
        public virtual void Dispose()
        {
            if (CurrentSession != null)
            {
                CurrentSession.Dispose();
                CurrentSession = null;
            }
        }

        public virtual Mods[] ModCombinations => BaseModCombinations;

        /// <summary>
        /// Filters from all mods to mods that affect difficulty in any mode.
        /// </summary>
        /// <param name="Mods"></param>
        /// <returns></returns>
        public static Mods MaskRelevantMods(Mods Mods)
        {
            // Union of every mode's relevant mods; any mod outside all of them is dropped.
            return Mods & (BeatmapDifficultyCalculatorFenvivik.RelevantMods | BeatmapDifficultyCalculatorTaiko.RelevantMods | PerformanceCalculator.GetRelevantMods() | BeatmapDifficultyCalculatorMania.RelevantMods);
        }

        /// <summary>
        /// Filters from all mods to mods that affect the given difficulty calculator specifically.
        /// </summary>
        /// <param name="mods"></param>
        /// <param name="mode"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static Mods MaskRelevantMods(Mods mods, PlayModes mode, Beatmap map)
        {
            // For mania the key mod is first derived from the map and mods, then masked. Any mode
            // not listed, including standard, uses the Fenvivik mask.
            switch (mode)
            {
                case PlayModes.Taiko:
                    return mods & BeatmapDifficultyCalculatorTaiko.RelevantMods;
                case PlayModes.CatchTheBeat:
                    return mods & PerformanceCalculator.GetRelevantMods();
                case PlayModes.FenvivikMania:
                    return (Mods)ManiaStage.GetKeyModFromMapAndMods(map, mods) & BeatmapDifficultyCalculatorMania.RelevantMods;
            }

            return mods & BeatmapDifficultyCalculatorFenvivik.RelevantMods;
        }

        /// <summary>
        /// Subclasses return true when a mod change alters the loaded objects themselves, so
        /// GetDifficulty rebuilds instead of only swapping mods.
        /// </summary>
        protected virtual bool ModsRequireReload(Mods Mods) => false;

        protected virtual void PreprocessHitObjects()
        {
        }

        /// <summary>
        /// Reads the session's active mods, so the session's mods must be set first. DoubleTime is
        /// checked first and wins if both speed mods are set: 150 gives a rate of 1.5, 75 gives
        /// 0.75, otherwise 1.
        /// </summary>
        void ApplyModsToRulesetSpeed()
        {
            int increment;

            if (ModState.HasMod((Mods)CurrentSession.ActiveMods, Mods.DoubleTime))
                increment = 150;
            else if (ModState.HasMod((Mods)CurrentSession.ActiveMods, Mods.HalfTime))
                increment = 75;
            else
                increment = 100;

            RateMultiplier = increment / 100d;
        }

        void LoadMod(Mods Mods)
        {
            // Cleared first so that if parsing fails the cache stays null and GetDifficulty
            // returns -1.
            CalculatedHitObjects = null;

            if (CurrentSession != null)
                CurrentSession.Dispose();

            CurrentSession = CreateSession();

            // The set id is saved and written back around LoadFromFile, so loading cannot change
            // it.
            if (!SourceBeatmap.isParsed)
            {
                int setId = SourceBeatmap.beatmapSetId;
                SourceBeatmap.LoadFromFile();
                SourceBeatmap.beatmapSetId = setId;
            }

            CurrentSession.SetSourceBeatmap(SourceBeatmap, Mods);
            ApplyModsToRulesetSpeed();

            CurrentSession.SetupSliders(false, false);

            // If the map still is not parsed, CalculatedHitObjects stays null.
            if (this.SourceBeatmap.isParsed)
            {
                CurrentSession.LoadSection(BeatmapSection.HitObjects, false);

                // A new list built from the session's objects, so PreprocessHitObjects can change
                // the list without changing the session's own list.
                CalculatedHitObjects = new List<HitObject2>(CurrentSession.HitObjects);
                PreprocessHitObjects();
            }
        }

        void LoadMod(HitObjectManager ruleset)
        {
            // Takes the beatmap and mods from the given manager and reverts that manager before
            // its objects are copied into a fresh session.
            SourceBeatmap = ruleset.Beatmap;

            if (CurrentSession != null && CurrentSession != ruleset)
                CurrentSession.Dispose();

            ruleset.RevertToOriginalState();

            CurrentSession = CreateSession();
            CurrentSession.SetSourceBeatmap(SourceBeatmap, (Mods)ruleset.ActiveMods);
            ApplyModsToRulesetSpeed();

            CurrentSession.SetupSliders(false, false);
            CurrentSession.SetHitObjects(ruleset.HitObjects);

            // Unlike the other overload, this is the session's own list, not a copy.
            CalculatedHitObjects = CurrentSession.HitObjects;
            PreprocessHitObjects();
        }

        /// <summary>
        /// Returns -1 when no objects could be loaded or when any exception is thrown, including
        /// one from ComputeDifficulty.
        /// </summary>
        internal double GetDifficulty(Mods Mods, Dictionary<string, string> CategoryDifficulty, HitObjectManager hitObjectManager)
        {
            try
            {
                if (hitObjectManager != null)
                {
                    LoadMod(hitObjectManager);
                    if (CalculatedHitObjects == null) return -1;
                }
                else
                {
                    if (CalculatedHitObjects == null || ModsRequireReload(Mods))
                    {
                        LoadMod(Mods);
                        if (CalculatedHitObjects == null) return -1;
                    }
                    else
                    {
                        // Fast path: cached objects are kept; only mods, rate and slider setup are
                        // redone.
                        CurrentSession.ActiveMods = (Obfuscated<Mods>)Mods;
                        ApplyModsToRulesetSpeed();
                        CurrentSession.SetupSliders(false, false);
                    }
                }

                return ComputeDifficulty(CategoryDifficulty);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Strain keeps 30% of its value per second of real time.
        /// </summary>
        protected const double STRAIN_DECAY = 0.3;

        /// <summary>
        /// Each object but spinners adds the speed of its rhythm (per second of real time) times one plus
        /// its bonus against the previous object; strain decays between objects. (time, strain) pairs in order.
        /// </summary>
        internal List<double[]> Strains(Func<HitObject2, HitObject2, double, double> bonus)
        {
            List<double[]> strains = new List<double[]>();
            HitObject2 previous = null;
            double strain = 0;
            foreach (HitObject2 h in CalculatedHitObjects)
            {
                if (h is SpinnerObject)
                    continue;
                if (previous != null)
                {
                    // Example: objects 200 ms apart under DoubleTime give delta 200 / 1.5 ≈ 133.3
                    // ms. The old strain is scaled by 0.3^0.133 ≈ 0.85, and 1000 / 133.3 = 7.5
                    // times (1 + bonus) is added. Gaps are clamped to at least 50 ms, so the added
                    // term is at most 20 times (1 + bonus).
                    double delta = Math.Max(50, (h.StartTime - previous.StartTime) / RateMultiplier);
                    strain = strain * Math.Pow(STRAIN_DECAY, delta / 1000) + 1000 / delta * (1 + bonus(h, previous, delta));
                }
                // The first counted object records strain 0.
                strains.Add(new double[] { h.StartTime, strain });
                previous = h;
            }
            return strains;
        }

        /// <summary>
        /// The highest strain of each interval (time, strain pairs in time order; an empty interval keeps the
        /// last strain decayed to its end), summed from highest to lowest with weights 1, 0.9, 0.81...
        /// </summary>
        internal static double WeightedPeaks(List<double[]> strains, double interval, double decay)
        {
            List<double> peaks = new List<double>();
            // Example with interval 400 and strains a at 100 and b at 900: peaks are a,
            // a·decay^0.3 (the empty 400–800 interval) and max(a·decay^0.7, b). Empty input yields
            // one peak of 0 and a result of 0. The 0.9 weights do not depend on the decay
            // argument.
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
