using System.Collections.Generic;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;

namespace fenvivik.GameplayElements
{
    /// <summary>
    /// What the difficulty and editor tools read from a hit object manager.
    /// </summary>
    public abstract class HitObjectManagerBase
    {
        public abstract BeatmapBase GetBeatmap();

        public abstract List<HitObjectBase> GetHitObjects();

        public abstract double SliderVelocityAt(int time);

        public abstract double AdjustDifficulty(double d);

        public abstract double MapDifficultyRange(double val, double min, double mid, double max);
    }
}
