using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace fenvivik.Graphics.Skinning
{
    /// <summary>
    /// The general, colour and font settings of a skin's skin.ini.
    /// </summary>
    [Serializable]
    internal sealed class SkinFenvivik : Skin
    {
        /// <summary>
        /// The newest skin version the game knows; the built-in skin has it.
        /// </summary>
        internal const double LatestVersion = 2.5;

        internal string Name = string.Empty;
        internal string Author = string.Empty;
        internal double Version = 1.0;
        internal string FontHitCircle = "default";
        internal float FontHitCircleOverlap = -2;
        internal string FontScore = "score";
        internal float FontScoreOverlap = 0;
        internal Dictionary<string, Color> Colours = new Dictionary<string, Color>();

        public SkinFenvivik()
        {
            Colours[StringTable.Lookup(1402562643)] = Color.White;
        }

        public SkinFenvivik(SkinFenvivik source)
            : this()
        {
        }

        protected override void PullValues()
        {
            SetSection("General");
            TryReadValue("Name", ref Name);
            TryReadValue("Author", ref Author);
            TryReadValue("Version", ref Version);

            SetSection("Colours");
            foreach (KeyValuePair<string, Color> kvp in ReadAllValues<Color>())
                Colours[kvp.Key] = kvp.Value;

            SetSection("Fonts");
            TryReadValue("HitCirclePrefix", ref FontHitCircle);
            TryReadValue("HitCircleOverlap", ref FontHitCircleOverlap);
            TryReadValue("ScorePrefix", ref FontScore);
            TryReadValue("ScoreOverlap", ref FontScoreOverlap);
        }

        protected override void PushValues()
        {
            SetSection("General");
            WriteValueWithDefault("Name", Name, null, true);
            WriteValueWithDefault("Author", Author, string.Empty, false);
            WriteValueWithDefault("Version", Version, 0, true);

            SetSection("Colours");
            foreach (KeyValuePair<string, Color> kvp in Colours)
                WriteValueWithDefault(kvp.Key, kvp.Value, kvp.Value, true);

            SetSection("Fonts");
            ApplyDefaultValue("HitCirclePrefix", nameof(FontHitCircle), false);
            ApplyDefaultValue("HitCircleOverlap", nameof(FontHitCircleOverlap), false);
            ApplyDefaultValue("ScorePrefix", nameof(FontScore), false);
            ApplyDefaultValue("ScoreOverlap", nameof(FontScoreOverlap), false);
        }
    }
}
