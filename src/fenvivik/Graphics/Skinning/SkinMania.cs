/*
 * Holds the layout, image, colour, flip and note-body settings of a skin for a fixed column count,
 * and reads them from and writes them to one section of the skin's settings. The constructor sizes
 * the per-column lists from that count and fills four dictionaries with every key they may hold,
 * mostly as null. PullValues can then overwrite entries by key, and the getters can index entries
 * directly. PullValues reads and bounds the values, and PushValues writes the column count and the
 * default mappings back. Most getters try a per-column entry first, then a shared entry, then a
 * built-in default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;
using fenvivik_common;
using fenvivik.Graphics.Skinning.Components;

namespace fenvivik.Graphics.Skinning
{
    [Serializable]
    internal sealed partial class SkinMania : Skin
    {
        internal float BarlineHeight = 1.2f;
        /// <summary>
        /// Sized Columns + 1, one entry per line including both outer edges, each 2.0 until read.
        /// </summary>
        internal List<float> ColumnLineWidth;
        /// <summary>
        /// Sized Columns - 1, one gap between each pair of neighbouring columns; with Columns = 0
        /// the list is simply empty.
        /// </summary>
        internal List<float> ColumnSpacing;
        internal List<float> ColumnWidth;
        internal List<float> LightingNWidth;
        internal List<float> LightingLWidth;
        internal ManiaSpecialStyle SpecialStyle;
        internal bool UpsideDown;
        internal bool JudgementLine = true;
        internal bool KeysUnderNotes;
        internal bool SeparateScore = true;
        internal float ColumnStart = 136;
        internal float ColumnRight = 19;
        internal int HitPosition = 402;
        internal int LightPosition = 413;
        internal int ComboPosition = 111;
        internal int ScorePosition = 325;
        internal float StageSeparation = 40;
        internal int LightFramePerSecond = 60;

        /// <summary>
        /// Value set from code through SetSplitStages; it counts only when the skin gives no value
        /// of its own.
        /// </summary>
        private bool splitStages;
        internal bool? SplitStagesFromSkin;

        internal float WidthForNoteHeightScale;
        internal readonly int Columns;

        private Dictionary<string, string> imageMap;
        private Dictionary<string, Color> colours;
        private Dictionary<string, bool?> flip;
        private Dictionary<string, ManiaNoteBodyStyle?> noteBodyStyle;

        /// <summary>
        /// Every list and dictionary is built here from c, so Columns must not change afterwards,
        /// and a skin read with a different count needs a new instance.
        /// </summary>
        public SkinMania(int c)
        {
            Columns = c;
            MakeArray(out ColumnLineWidth, Columns + 1, 2.0f);
            MakeArray(out ColumnSpacing, Columns - 1);
            MakeArray(out ColumnWidth, Columns, 30.0f);
            MakeArray(out LightingNWidth, Columns);
            MakeArray(out LightingLWidth, Columns);
            MakeDictionary(out imageMap, InitialiseNoteImageMap);
            MakeDictionary(out colours, InitialiseColours);
            MakeDictionary(out flip, InitialiseFlip);
            MakeDictionary(out noteBodyStyle, InitialiseNoteBodyStyle);
        }

        /// <summary>
        /// Copies only the column count, so the result has default values, not the values of c; use
        /// Clone for a full copy.
        /// </summary>
        public SkinMania(SkinMania c) : this(c.Columns)
        {
        }

        internal bool ResolveSplitStages()
        {
            // A non-null value read from the skin wins over the value set from code.
            return SplitStagesFromSkin ?? splitStages;
        }

        internal void SetSplitStages(bool v)
        {
            splitStages = v;
        }

        private static void MakeArray<T>(out List<T> a, int length, T def = default(T))
        {
            // Math.Max keeps the capacity from going negative when Columns is 0 and length is
            // Columns - 1; the loop then adds nothing.
            a = new List<T>(Math.Max(length, 0));
            for (int i = 0; i < length; ++i)
                a.Add(def);
        }

        private static void MakeDictionary<T>(out Dictionary<string, T> d, Action<Dictionary<string, T>> init)
        {
            // The dictionary is assigned to the out parameter before init runs, so the Initialise
            // methods fill the same instance the field receives.
            init(d = new Dictionary<string, T>());
        }

        /// <summary>
        /// Order matters: ColumnWidth is read before the ColumnSpacing loop below, because each
        /// spacing is bounded by the width of the column to its right.
        /// </summary>
        protected override void PullValues()
        {
            SetSection(StringTable.Lookup(1402557263));
            ReadListValues(StringTable.Lookup(1402557480), ColumnLineWidth, ConstraintCache.ColumnLineConstraint ?? (ConstraintCache.ColumnLineConstraint = new Constraint<float>(ConstraintCache.Instance.ConstrainColumnLineWidth)));
            TryReadValue(StringTable.Lookup(1402557906), ref BarlineHeight);
            TryReadValue(StringTable.Lookup(1402511913), ref SpecialStyle);
            ReadListValues(StringTable.Lookup(1402557950), ColumnWidth, ConstraintCache.ColumnWidthConstraint ?? (ConstraintCache.ColumnWidthConstraint = new Constraint<float>(ConstraintCache.Instance.ConstrainColumnWidth)));
            ReadListValues(StringTable.Lookup(1402557932), ColumnSpacing, null);
            // Bounds passed are -ColumnWidth[i + 1] and float.MaxValue, so with ColumnWidth[1] =
            // 30 the spacing after column 0 has a lower bound of -30.
            for (int i = 0; i < Columns - 1; ++i)
                ColumnSpacing[i] = FactorialTable.Clamp(ColumnSpacing[i], -ColumnWidth[i + 1], float.MaxValue);

            ReadListValues(StringTable.Lookup(1402557848), LightingNWidth, null);
            ReadListValues(StringTable.Lookup(1402557827), LightingLWidth, null);

            // Only keys already seeded by the Initialise methods exist in these dictionaries, so
            // the seeding decides which entries exist for the getters.
            ReadDictionaryValues(imageMap);

            ReadDictionaryValues(colours);
            ReadDictionaryValues(flip);
            ReadDictionaryValues(noteBodyStyle);

            TryReadValue(StringTable.Lookup(1402557870), ref WidthForNoteHeightScale);
            TryReadValue(StringTable.Lookup(1402557776), ref StageSeparation);
            // Anything read below 5 becomes 5; a missing value keeps the default of 40.
            StageSeparation = Math.Max(StageSeparation, 5);
            TryReadValue(StringTable.Lookup(1402557818), ref SeparateScore);
            TryReadValue(StringTable.Lookup(1402557798), ref SplitStagesFromSkin);
            TryReadValue(StringTable.Lookup(1402557716), ref KeysUnderNotes);
            TryReadValue(StringTable.Lookup(1402557759), ref ColumnStart);
            TryReadValue(StringTable.Lookup(1402557741), ref ColumnRight);
            TryReadValue(StringTable.Lookup(1402506699), ref JudgementLine);
            TryReadValue(StringTable.Lookup(1402558171), ref HitPosition);
            // Keeps HitPosition within 240..480: 500 becomes 480, 100 becomes 240, and 402 stays.
            HitPosition = Math.Max(240, Math.Min(HitPosition, 480));
            TryReadValue(StringTable.Lookup(1402558153), ref LightPosition);
            TryReadValue(StringTable.Lookup(1402558197), ref ComboPosition);
            TryReadValue(StringTable.Lookup(1402558177), ref ScorePosition);
            TryReadValue(StringTable.Lookup(1402558093), ref UpsideDown);
            TryReadValue(StringTable.Lookup(1402558140), ref LightFramePerSecond);
            // A zero or negative rate falls back to 24, not to the field's initial 60.
            if (LightFramePerSecond <= 0) LightFramePerSecond = 24;
        }

        /// <summary>
        /// Writes the column count first, then maps each key to its default through
        /// ApplyDefaultValue, then writes each dictionary by its value type.
        /// </summary>
        protected override void PushValues()
        {
            SetSection(StringTable.Lookup(1402557263));
            WriteValueWithDefault(StringTable.Lookup(1402557296), Columns, 0, true);
            ApplyDefaultValue(StringTable.Lookup(1402557950), StringTable.Lookup(1402557950), false);
            ApplyDefaultValue(StringTable.Lookup(1402557480), StringTable.Lookup(1402557480), false);
            ApplyDefaultValue(StringTable.Lookup(1402557932), StringTable.Lookup(1402557932), false);
            ApplyDefaultValue(StringTable.Lookup(1402557848), StringTable.Lookup(1402557848), false);
            ApplyDefaultValue(StringTable.Lookup(1402557827), StringTable.Lookup(1402557827), false);
            ApplyDefaultValue(StringTable.Lookup(1402511913), StringTable.Lookup(1402511913), false);
            ApplyDefaultValue(StringTable.Lookup(1402557759), StringTable.Lookup(1402557759), false);
            ApplyDefaultValue(StringTable.Lookup(1402557741), StringTable.Lookup(1402557741), false);
            ApplyDefaultValue(StringTable.Lookup(1402506699), StringTable.Lookup(1402506699), false);
            ApplyDefaultValue(StringTable.Lookup(1402557906), StringTable.Lookup(1402557906), false);
            ApplyDefaultValue(StringTable.Lookup(1402558171), StringTable.Lookup(1402558171), false);
            ApplyDefaultValue(StringTable.Lookup(1402558153), StringTable.Lookup(1402558153), false);
            ApplyDefaultValue(StringTable.Lookup(1402558197), StringTable.Lookup(1402558197), false);
            ApplyDefaultValue(StringTable.Lookup(1402558177), StringTable.Lookup(1402558177), false);
            ApplyDefaultValue(StringTable.Lookup(1402558093), StringTable.Lookup(1402558093), false);
            ApplyDefaultValue(StringTable.Lookup(1402558140), StringTable.Lookup(1402558140), false);
            ApplyDefaultValue(StringTable.Lookup(1402557818), StringTable.Lookup(1402557818), false);
            ApplyDefaultValue(StringTable.Lookup(1402557716), StringTable.Lookup(1402557716), false);
            // The only pair here whose two keys differ; the others pass the same key twice.
            ApplyDefaultValue(StringTable.Lookup(1402557798), StringTable.Lookup(1402558114), false);
            ApplyDefaultValue(StringTable.Lookup(1402557776), StringTable.Lookup(1402557776), false);
            ApplyDefaultValue(StringTable.Lookup(1402557870), StringTable.Lookup(1402557870), false);

            WriteDictionaryValues<string>(StringTable.Lookup(1402558024));
            WriteDictionaryValues<Color>(StringTable.Lookup(1402558073));
            WriteDictionaryValues<bool?>(StringTable.Lookup(1402558059));
            WriteDictionaryValues<ManiaNoteBodyStyle?>(StringTable.Lookup(1402558048));
        }

        internal Color GetColour(string name)
        {
            // Colour keys are a prefix plus the name; the seeded column colours run from 1 to
            // Columns, not from 0.
            return colours[StringTable.Lookup(1402535541) + name];
        }

        /// <summary>
        /// override0 must be a seeded key, because the dictionary indexer throws on a missing key.
        /// The mapped image is tried first, and the fallback name is loaded when there is no
        /// mapping or the load returns null.
        /// </summary>
        internal pTexture GetTexture(string override0, string fallback, SkinSource source)
        {
            pTexture img = null;

            if (imageMap[override0] != null)
                img = TextureLoader.Load(imageMap[override0], source, (TextureAtlas)null);

            return img ?? TextureLoader.Load(fallback, source, (TextureAtlas)null);
        }
        internal pTexture[] GetTextures(string override0, string fallback, SkinSource source)
        {
            // Same fallback rule as GetTexture, but it loads an animation as an array of frames.
            pTexture[] img = null;

            if (imageMap[override0] != null)
                img = TextureLoader.LoadAnimation(imageMap[override0], source, true);

            return img ?? TextureLoader.LoadAnimation(fallback, source, true);
        }


        /// <summary>
        /// Retrieve flip information for note image.
        /// </summary>
        ///<param name="name">The name of key image file. (ie. "NoteImage[NUMBER]")</param>
        /// <param name="column">Column</param>
        ///<param name="part">Part of note. (Head, Tail, Body)</param>
        /// <param name="defaultFlip">Default value if other methods failed.</param>
        internal bool IsFlippedKey(string name, int column, string part, bool defaultFlip)
        {
            // Nothing is flipped unless the stage is upside down, whatever the dictionary holds.
            if (!UpsideDown) return false;
            string columnName = name + StringTable.Lookup(1402557964) + part;
            name = $"{name}{StringTable.Lookup(1402557964)}{column}{part}";
            // The per-column key wins over the key without a column, and defaultFlip is used only
            // when both are null. Both keys must exist in flip, because the indexer throws on a
            // missing key.
            return flip[name] ?? flip[columnName] ?? defaultFlip;
        }

        /// <summary>
        /// Retrieve flip information from skin.ini
        /// </summary>
        /// <param name="column">Column</param>
        /// <param name="part">Part of note. (Head, Tail, Body)</param>
        /// <param name="defaultFlip">Default value if other methods failed.</param>
        internal bool IsFlippedForColumn(int column, string part, bool defaultFlip)
        {
            // Skins of a version below 2.5 never flip.
            if (SkinResources.DefaultSkin.Version < 2.5) return false;
            return IsFlippedKey(StringTable.Lookup(1402558003), column, part, defaultFlip);
        }
        internal ManiaNoteBodyStyle GetNoteBodyStyle(int column)
        {
            if (SkinResources.DefaultSkin.Version < 2.5) return ManiaNoteBodyStyle.Stretch;
            // Tries the column's entry, then the shared entry seeded by column -1, then
            // RepeatBottom; below version 2.5 it is always Stretch.
            return noteBodyStyle[$"{StringTable.Lookup(1402557992)}{column}"] ?? noteBodyStyle[StringTable.Lookup(1402557992)] ?? ManiaNoteBodyStyle.RepeatBottom;
        }

        private float GetLightingWidth(int column, List<float> width)
        {
            if (SkinResources.DefaultSkin.Version < 2.5) return 1.0f;
            // A width of 0 or less falls back to the column width, and the result is divided by
            // 30. For example, 45 gives 1.5, and 0 with a column width of 30 gives 1.0.
            return (width[column] > 0 ? width[column] : ColumnWidth[column]) / 30.0f;
        }
        internal float GetLightingNWidthScale(int column)
        {
            return GetLightingWidth(column, LightingNWidth);
        }

        internal float GetLightingLWidthScale(int column)
        {
            return GetLightingWidth(column, LightingLWidth);
        }

        internal SkinMania Clone()
        {
            // MemberwiseClone shares the references of the lists and dictionaries, so each one is
            // rebuilt here to stop edits to the clone from changing this instance; value fields
            // are already copied.
            SkinMania output = (SkinMania)MemberwiseClone();
            output.imageMap = new Dictionary<string, string>(imageMap);
            output.colours = new Dictionary<string, Color>(colours);
            output.flip = new Dictionary<string, bool?>(flip);
            output.noteBodyStyle = new Dictionary<string, ManiaNoteBodyStyle?>(noteBodyStyle);
            output.ColumnLineWidth = new List<float>(ColumnLineWidth);
            output.ColumnWidth = new List<float>(ColumnWidth);
            output.ColumnSpacing = new List<float>(ColumnSpacing);
            output.LightingNWidth = new List<float>(LightingNWidth);
            output.LightingLWidth = new List<float>(LightingLWidth);
            return output;
        }

        private void InitialiseNoteImageMap(Dictionary<string, string> d)
        {
            // Each column gets a set of keys made from two prefixes and several suffixes, all null
            // until the skin supplies an image name.
            for (int column = 0; column < Columns; ++column)
            {
                d[StringTable.Lookup(1402555031) + column] = d[StringTable.Lookup(1402555031) + column + StringTable.Lookup(1402516218)] = d[StringTable.Lookup(1402555031) + column + StringTable.Lookup(1402516180)] = d[StringTable.Lookup(1402555031) + column + StringTable.Lookup(1402475308)] =
                    d[StringTable.Lookup(1402506221) + column] = d[StringTable.Lookup(1402506221) + column + StringTable.Lookup(1402523544)] = null;
            }
            d[StringTable.Lookup(1402506310)] = null;
            d[StringTable.Lookup(1402506271)] = null;
            d[StringTable.Lookup(1402506294)] = null;
            d[StringTable.Lookup(1402506413)] = null;
            d[StringTable.Lookup(1402506142)] = null;
            d[StringTable.Lookup(1402558420)] = null;
            d[StringTable.Lookup(1402558409)] = null;
            d[StringTable.Lookup(1402558461)] = null;
            d[StringTable.Lookup(1402558448)] = null;
            d[StringTable.Lookup(1402558435)] = null;
            d[StringTable.Lookup(1402558358)] = null;
            d[StringTable.Lookup(1402506072)] = null;
            d[StringTable.Lookup(1402506104)] = null;
            d[StringTable.Lookup(1402554823)] = null;
        }

        private void InitialiseColours(Dictionary<string, Color> d)
        {
            // Column colours are keyed from 1 to Columns under two prefixes, with defaults of
            // black and white.
            for (int i = 1; i <= Columns; ++i)
            {
                d[StringTable.Lookup(1402535541) + i] = Color.Black;
                d[StringTable.Lookup(1402558344) + i] = Color.White;
            }
            d[StringTable.Lookup(1402558390)] = Color.White;
            d[StringTable.Lookup(1402558303)] = Color.White;
            d[StringTable.Lookup(1402558277)] = Color.White;
            d[StringTable.Lookup(1402558321)] = Color.Red;
            d[StringTable.Lookup(1402558239)] = new Color(255, 199, 51);
            d[StringTable.Lookup(1402558222)] = Color.Black;
        }

        private void InitialiseFlip(Dictionary<string, bool?> d)
        {
            // Column -1 gives the empty suffix, which seeds the shared entries that the getters
            // fall back to when a per-column entry is null.
            for (int column = -1; column < Columns; ++column)
            {
                string suffix = column < 0 ? string.Empty : column.ToString();
                d[StringTable.Lookup(1402558263) + suffix] = null;
                d[StringTable.Lookup(1402562779) + suffix] = d[StringTable.Lookup(1402562779) + suffix + StringTable.Lookup(1402516218)] = d[StringTable.Lookup(1402562779) + suffix + StringTable.Lookup(1402516180)] = d[StringTable.Lookup(1402562779) + suffix + StringTable.Lookup(1402475308)] = null;
            }
        }

        private void InitialiseNoteBodyStyle(Dictionary<string, ManiaNoteBodyStyle?> d)
        {
            for (int column = -1; column < Columns; ++column)
            {
                string suffix = column < 0 ? string.Empty : column.ToString();
                d[StringTable.Lookup(1402557992) + suffix] = null;
            }
        }

        [Serializable]
        private sealed partial class ConstraintCache
        {
            public static Constraint<float> ColumnLineConstraint;
            public static Constraint<float> ColumnWidthConstraint;
            /// <summary>
            /// The two constraint fields are created from this instance on first use in PullValues
            /// and are then shared by every SkinMania.
            /// </summary>
            public static readonly ConstraintCache Instance = new ConstraintCache();

            /// <summary>
            /// A negative line width becomes 0.
            /// </summary>
            internal float ConstrainColumnLineWidth(float width) => Math.Max(width, 0f);

            /// <summary>
            /// Column widths are passed the bounds 5 and 100.
            /// </summary>
            internal float ConstrainColumnWidth(float width) => FactorialTable.Clamp(width, 5f, 100f);
        }
    }
}
