/*
 * Keeps one skin.ini section as its lines in order, parsing the stored text into typed values on
 * read and formatting typed values back into text on write. Reads and writes find a key through
 * its last matching non-comment line, so a repeated key behaves like the last one in the file.
 * Parse and Format share their text rules: 1 or 0 for booleans, comma-separated colour channels
 * and list items, and invariant culture for numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;

namespace fenvivik.Graphics.Skinning.Components
{
    internal delegate T Constraint<T>(T value);

    /// <summary>
    /// The lines of one skin.ini section in file order; values are read and written by key.
    /// </summary>
    internal sealed class Section : IEnumerable<KeyValueToken>
    {
        private readonly Skin owner;
        internal readonly string Name;
        private readonly List<KeyValueToken> lines = new List<KeyValueToken>();

        internal Section(Skin owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        /// <summary>
        /// Built anew on each read; a repeated key keeps its later value, matching Find.
        /// </summary>
        internal Dictionary<string, string> CurrentSection
        {
            get
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (KeyValueToken t in lines)
                    if (!t.IsComment && t.Value != null)
                        values[t.Key] = t.Value;
                return values;
            }
        }

        /// <summary>
        /// Raw file lines are kept as given, comments included, so enumeration returns them in file
        /// order.
        /// </summary>
        internal void SetValue(string line, int lineNumber)
        {
            lines.Add(new KeyValueToken(line, lineNumber));
        }

        internal void SetValue(string name, object val, object def, Type type, bool writeDefault)
        {
            string text = val == null ? null : Format(val);
            // A null value, or one whose text equals the default's when writeDefault is false,
            // removes every line with that key instead of storing it.
            if (text == null || (!writeDefault && def != null && text == Format(def)))
            {
                Remove(name);
                return;
            }
            KeyValueToken token = Find(name);
            // Only the last line with the key is updated; earlier duplicates stay.
            if (token != null)
                token.Value = text;
            else
                lines.Add(new KeyValueToken(name, text) { Index = lines.Count + 1 });
        }

        internal bool TryGetValue(string name, out object ret, Type type)
        {
            ret = null;
            KeyValueToken token = Find(name);
            if (token == null)
                return false;
            try
            {
                // Text that does not parse, such as abc for an int or a colour with fewer than
                // three parts, lands in the catch and returns false with ret null.
                ret = Parse(token.Value, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }

        internal void Remove(string key)
        {
            lines.RemoveAll(t => !t.IsComment && t.Value != null && t.Key == key);
        }

        internal bool IsEmpty()
        {
            return !lines.Exists(t => !t.IsComment && t.Value != null);
        }

        /// <summary>
        /// The last line with the key wins, as in a file read top to bottom.
        /// </summary>
        private KeyValueToken Find(string name)
        {
            return lines.FindLast(t => !t.IsComment && t.Value != null && t.Key == name);
        }

        private object Parse(string s, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string))
                return s;
            if (t == typeof(bool))
                return s == "1" || s.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum)
                return Enum.Parse(t, s, true);
            if (t == typeof(Color))
            {
                string[] p = s.Split(',');
                // Alpha is read only when the owner allows transparent colours and a fourth part
                // exists: 255,128,0,100 then gives alpha 100, otherwise alpha is 255.
                byte a = owner.AllowTransparentColours && p.Length > 3 ? byte.Parse(p[3].Trim()) : (byte)255;
                return new Color(byte.Parse(p[0].Trim()), byte.Parse(p[1].Trim()), byte.Parse(p[2].Trim()), a);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (string part in s.Split(','))
                    list.Add(Parse(part.Trim(), t.GetGenericArguments()[0]));
                return list;
            }
            // Invariant culture reads a dot as the decimal separator whatever the current culture.
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        private static string Format(object v)
        {
            if (v is bool b)
                return b ? "1" : "0";
            if (v is Color c)
                return c.A == 255 ? $"{c.R},{c.G},{c.B}" : $"{c.R},{c.G},{c.B},{c.A}";
            if (v is IList list)
            {
                List<string> parts = new List<string>();
                foreach (object o in list)
                    parts.Add(Format(o));
                return string.Join(",", parts.ToArray());
            }
            // Enums are written by name; other formattable values use invariant culture.
            return v is IFormattable f && !(v is Enum) ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
        }

        public IEnumerator<KeyValueToken> GetEnumerator()
        {
            return lines.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
