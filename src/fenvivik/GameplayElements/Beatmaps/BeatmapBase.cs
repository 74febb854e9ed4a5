using System;
using fenvivik_common;
using fenvivik.Helpers;

namespace fenvivik.GameplayElements.Beatmaps
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets an instance be used by reference across application
    /// domain boundaries.
    /// </summary>
    public abstract class BeatmapBase : MarshalByRefObject
    {
        /// <summary>
        /// Until assigned, the four difficulty settings all start at 5.
        /// </summary>
        public float DifficultyApproachRate = 5;
        /// <summary>
        /// The size of the hitcircles.
        /// </summary>
        public float DifficultyCircleSize = 5;
        /// <summary>
        /// How quickly the player's health drops.
        /// </summary>
        public float DifficultyHpDrainRate = 5;
        /// <summary>
        /// The difficulty of general timing.
        /// </summary>
        public float DifficultyOverall = 5;
        /// <summary>
        /// How fast sliders are going to be.
        /// </summary>
        public double DifficultySliderMultiplier = 1.4;
        /// <summary>
        /// Slider settings start at a multiplier of 1.4 and a tick rate of 1.
        /// </summary>
        public double DifficultySliderTickRate = 1;

        /// <summary>
        /// The Unicode representation of the artist.
        /// </summary>
        public string ArtistUnicode;
        /// <summary>
        /// The artist.
        /// </summary>
        public string Artist = string.Empty;
        /// <summary>
        /// The tags of the map.
        /// </summary>
        public string Tags = string.Empty;
        /// <summary>
        /// The Unicode representation of the title.
        /// </summary>
        public string TitleUnicode;
        /// <summary>
        /// The title.
        /// </summary>
        public string Title = string.Empty;
    }
}
