/*
 * Loads the file once at construction and keeps every value as a string, which GetValue converts
 * on each read. SetValue formats with the invariant culture and saves at once when saveOnChange is
 * set; otherwise the caller runs Save. Loading and SetValue both go through Store, which records a
 * key's first position so that Save writes keys in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// A config file of "key = value" lines; lines starting with # are comments.
    /// </summary>
    public class pConfigManager
    {
        private readonly string filename;
        private readonly bool saveOnChange;
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
        /// <summary>
        /// Dictionary enumeration order is unspecified, so this list keeps each key's first-seen
        /// position for Save.
        /// </summary>
        private readonly List<string> order = new List<string>();

        public pConfigManager(string filename, bool saveOnChange)
        {
            this.filename = filename;
            this.saveOnChange = saveOnChange;

            // A missing file gives an empty config; Save creates the file later.
            if (!File.Exists(filename))
                return;

            foreach (string line in File.ReadAllLines(filename))
            {
                int split = line.IndexOf('=');
                // A split at index 0 or -1 means an empty key or no '=', so the line is skipped.
                // The value is everything after the first '=', e.g. "a = b=c" stores "b=c".
                if (split <= 0 || line.TrimStart().StartsWith("#"))
                    continue;
                // A repeated key keeps its first position but takes the later value.
                Store(line.Substring(0, split).Trim(), line.Substring(split + 1).Trim());
            }
        }

        public string Filename => filename;

        public bool ContainsKey(string key) => entries.ContainsKey(key);

        /// <summary>
        /// The stored value converted to T, or defaultValue when the key is absent or does not
        /// convert.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            if (!entries.TryGetValue(key, out string text))
                return defaultValue;

            try
            {
                // Nullable targets such as int? parse as their underlying type.
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type == typeof(string))
                    return (T)(object)text;
                if (type.IsEnum)
                    return (T)Enum.Parse(type, text, true);
                // Text other than "0" and "1", such as "True" or "false", goes through the
                // converter below.
                if (type == typeof(bool) && (text == "0" || text == "1"))
                    return (T)(object)(text == "1");
                // The invariant culture makes "1.5" parse the same under every system locale,
                // matching how SetValue formats it.
                return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            catch
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string key, T value)
        {
            string text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
            // Line breaks become spaces so each value stays on one line of the file, e.g. "a\nb"
            // is stored as "a b".
            lock (entries)
                Store(key, text.Replace('\n', ' ').Replace('\r', ' '));
            if (saveOnChange)
                Save();
        }

        private void Store(string key, string value)
        {
            if (!entries.ContainsKey(key))
                order.Add(key);
            entries[key] = value;
        }

        /// <summary>
        /// Writes every entry in first-seen order through a temporary file, so a failed write
        /// leaves the old file in place.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            lock (entries)
                foreach (string key in order)
                    sb.Append(key).Append(" = ").Append(entries[key]).AppendLine();

            string directory = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(directory);
            string temp = filename + ".tmp";
            File.WriteAllText(temp, sb.ToString());
            if (File.Exists(filename))
                File.Delete(filename);
            File.Move(temp, filename);
        }
    }
}
