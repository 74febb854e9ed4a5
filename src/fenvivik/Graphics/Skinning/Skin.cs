/*
 * Reads a sectioned key/value skin text file into a set of typed skin objects, and writes it back
 * out. LoadFile resets all state, streams the file line by line, and hands each line to the base
 * skin, a nested catch skin or one of several mania skins, depending on the current bracketed
 * header. It then calls each object's PullValues so the raw section text becomes typed fields.
 * SaveFile runs the other way: PushValues turns fields back into section entries, and these are
 * written before the nested skins. Every read and write helper acts on the section last chosen
 * with SetSection, so a subclass must select a section before calling them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using fenvivik_common.Helpers;
using System.Reflection;
using fenvivik.Graphics.Skinning.Components;
using Microsoft.Xna.Framework.Graphics;

namespace fenvivik.Graphics.Skinning
{
    [Serializable]
    abstract class Skin
    {
        /// <summary>
        /// Created lazily by GetFruitsSkin and replaced on every LoadFile, so after a load it is
        /// never null.
        /// </summary>
        private SkinFruits fruitsSkin;

        internal string Filename;
        internal List<SkinMania> ManiaSkins = new List<SkinMania>();

        /// <summary>
        /// Raw entries keyed by section name; filled by ParseLine and by the Write helpers, and
        /// emptied at the start of each load.
        /// </summary>
        private Dictionary<string, Section> sections = new Dictionary<string, Section>();
        /// <summary>
        /// The target of every Read, Write and Remove helper; each of them throws ArgumentException
        /// while it is null.
        /// </summary>
        private Section currentSection;

        internal bool AllowTransparentColours = true;

        protected Skin() { }

        internal SkinFruits GetFruitsSkin()
        {
            if (fruitsSkin == null)
            {
                fruitsSkin = new SkinFruits();
            }
            return fruitsSkin;
        }

        internal void SetFruitsSkin(SkinFruits s)
        {
            fruitsSkin = s;
        }

        internal void LoadFile(string path)
        {
            // All previous state is dropped first, so loading a second file into the same object
            // does not merge it with the first.
            ManiaSkins.Clear();

            SetFruitsSkin(new SkinFruits());

            sections.Clear();
            currentSection = null;

            Filename = path;
            Logger.Log("Reading skin from " + Filename, LoggingTarget.Runtime, LogLevel.Debug);

            // Lines that come before any header go to a section chosen by the runtime type, so a
            // mania skin file with no header still starts buffering into s.
            string currentSectionName = "General";
            if (GetType() == typeof(SkinMania))
                currentSectionName = "Mania";
            else if (GetType() == typeof(SkinFruits))
                currentSectionName = "CatchTheBeat";

            using (StreamReader sr = new StreamReader(File.OpenRead(path)))
            {
                int line = 0;
                SkinFenvivik s = currentSectionName == "Mania" ? new SkinFenvivik() : null;

                while (sr.Peek() != -1)
                {

                    line++;
                    string str = sr.ReadLine();

                    if (str.StartsWith("["))
                    {
                        int end = str.IndexOf(']');
                        // Takes the text between the opening bracket and the first closing
                        // bracket, for example "[Mania]" gives Mania; with no closing bracket,
                        // leading brackets are trimmed instead.
                        currentSectionName = end < 0 ? str.Trim('[') : str.Substring(1, end - 1);

                        //If the section name is Mania, add a SkinFenvivik object that we will populate the values into to get the keycount.
                        //Once we are done, we will create a SkinMania object from the SkinFenvivik object and add it to a list.
                        s = currentSectionName == "Mania" ? new SkinFenvivik() : null;

                        continue;
                    }

                    // While s is set, lines are buffered in a temporary SkinFenvivik until a Keys entry
                    // appears, because the key count must be known before the SkinMania can be
                    // built.
                    if (s != null)
                    {
                        s.ParseLine(currentSectionName, str, line);

                        string keyCount = null;
                        if (s.TryReadValue<string>("Keys", ref keyCount))
                        {
                            int key;
                            int.TryParse(keyCount, out key);
                            // Out-of-range counts become 0, as do unparseable ones because
                            // TryParse sets key to 0 on failure: "Keys: 7" gives 7, while "Keys:
                            // 20" or "Keys: x" gives 0.
                            if (key < 0 || key > 18) key = 0;
                            ManiaSkins.Add(new SkinMania(key));

                            // Replays every line buffered so far, including those before Keys,
                            // into the new mania skin, keeping their original line numbers.
                            foreach (KeyValueToken keyValue in s.currentSection)
                                ManiaSkins[ManiaSkins.Count - 1].ParseLine(currentSectionName, keyValue.ToString(), keyValue.Index);

                            // Clearing s sends the rest of this section down the Mania case below,
                            // into the skin just added.
                            s = null;
                        }
                        continue;
                    }

                    // The names here are compared after the Mania check above, so a Mania section
                    // without a Keys line only ever fills the temporary SkinFenvivik and is dropped at
                    // the next header.
                    switch (currentSectionName)
                    {
                        case "Mania":
                            // Always the most recently added mania skin, so each Mania header
                            // starts a fresh skin, and its later lines belong to that one only.
                            ManiaSkins[ManiaSkins.Count - 1].ParseLine(currentSectionName, str, line);
                            break;
                        case "CatchTheBeat":
                            // A catch skin keeps these lines itself; any other skin passes them to
                            // its nested catch skin.
                            if (this is SkinFruits)
                                ParseLine(currentSectionName, str, line);
                            else
                                GetFruitsSkin().ParseLine(currentSectionName, str, line);
                            break;
                        default:
                            ParseLine(currentSectionName, str, line);
                            break;
                    }

                }
            }

            // Runs only after the whole file is read, so each subclass sees every entry of its
            // sections, whatever order they appear in.
            PullValues();

            for (int i = 0; i < ManiaSkins.Count; i++)
                ManiaSkins[i].PullValues();
            GetFruitsSkin().PullValues();

            Logger.Log("Skin load completed", LoggingTarget.Runtime, LogLevel.Debug);
        }

        internal void SaveFile(StreamWriter sw)
        {
            // Must run first, so the sections hold the current field values before they are
            // written.
            PushValues();

            //Write each section with its name.
            foreach (KeyValuePair<string, Section> kvp in sections)
            {
                // Sections with nothing in them produce no header line at all.
                if (kvp.Value.IsEmpty())
                    continue;

                sw.WriteLine("[" + kvp.Key + "]");

                foreach (KeyValueToken keyVal in kvp.Value)
                    sw.WriteLine(keyVal.ToString());
            }

            // Nested skins follow the base sections: the catch skin first, then each mania skin in
            // load order.
            if (fruitsSkin != null)
                fruitsSkin.SaveFile(sw);

            for (int i = 0; i < ManiaSkins.Count; i++)
                ManiaSkins[i].SaveFile(sw);
        }

        protected void SetSection(string name)
        {
            // Reuses an existing section or creates and registers a new one, so choosing a name
            // twice never duplicates it.
            if (!sections.TryGetValue(name, out currentSection))
                sections[name] = currentSection = new Section(this, name);
        }

        protected bool TryReadValue<T>(string name, ref T val)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");

            object ret;
            // On a miss, val keeps its previous value, so callers can seed it with a default
            // before reading.
            if (currentSection.TryGetValue(name, out ret, typeof(T)))
            {
                val = (T)ret;
                return true;
            }

            return false;
        }

        protected void RemoveValue(string key)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            currentSection.Remove(key);
        }

        protected Dictionary<string, string> GetValuesWhere(Predicate<string> predicate)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");

            Dictionary<string, string> rs = new Dictionary<string, string>();
            // Tests the raw string keys, so callers receive unconverted text.
            foreach (KeyValuePair<string, string> kvp in currentSection.CurrentSection)
            {
                if (predicate(kvp.Key))
                    rs[kvp.Key] = kvp.Value;
            }
            return rs;
        }

        protected void ReadDictionaryValues<T>(Dictionary<string, T> val)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            // Only keys already in val are looked up, and any other entries in the section are
            // ignored. The keys are copied to a list so the dictionary can be assigned to while
            // the loop runs.
            foreach (string key in new List<string>(val.Keys))
            {
                object ret;
                if (currentSection.TryGetValue(key, out ret, typeof(T)))
                    val[key] = (T)ret;
            }
        }

        protected void ReadListValues<T>(string name, List<T> val, Constraint<T> constraint)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            object ret;
            if (currentSection.TryGetValue(name, out ret, typeof(List<T>)))
            {
                List<T> v2 = (List<T>)ret;
                // An empty val takes the whole stored list; otherwise only the overlap is
                // overwritten. With val of 4 and a stored list of 2, items 0 and 1 are replaced
                // and 2 and 3 are kept. With an empty val and a stored list of 3, three items are
                // appended.
                int count = val.Count == 0 ? v2.Count : Math.Min(v2.Count, val.Count);
                for (int i = 0; i < count; i++)
                {
                    T it = constraint != null ? constraint(v2[i]) : v2[i];
                    if (i == val.Count)
                        val.Add(it);
                    else
                        val[i] = it;
                }
            }
        }

        protected Dictionary<string, T> ReadAllValues<T>()
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            Dictionary<string, T> ret = new Dictionary<string, T>();
            foreach (KeyValuePair<string, string> kvp in currentSection.CurrentSection)
            {
                T val = default(T);
                // Entries that cannot be read as T are left out of the result.
                if (TryReadValue(kvp.Key, ref val))
                    ret[kvp.Key] = val;
            }
            return ret;
        }

        protected void WriteValueWithDefault<T>(string name, T val, T def, bool writeDefault)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            currentSection.SetValue(name, val, def, typeof(T), writeDefault);
        }

        /// <summary>
        /// The value is looked up by reflection under the member name in which, while name is the
        /// key it is stored under.
        /// </summary>
        protected void ApplyDefaultValue(string name, string which, bool writeDefault)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");
            object valObj;
            object defObj;
            Type type;
            if (GetDefaultObjects(which, out valObj, out defObj, out type))
                currentSection.SetValue(name, valObj, defObj, type, writeDefault);
        }

        private bool GetDefaultObjects(string name, out object valObj, out object defObj, out Type type)
        {
            // The reference instance and reflection lists are built once per concrete type and
            // reused until this object's runtime type differs from the cached one.
            if (defaultSkin == null || GetType() != defaultSkin.GetType())
            {
                // The concrete type therefore needs a constructor that accepts this skin;
                // SkinFruits provides SkinFruits(SkinFruits).
                defaultSkin = (Skin)Activator.CreateInstance(GetType(), this);
                defaultProperties = new List<PropertyInfo>(GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                defaultFields = new List<FieldInfo>(GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            }

            PropertyInfo property = defaultProperties.Find(p => p.Name == name);
            FieldInfo field = defaultFields.Find(p => p.Name == name);

            // A property of that name wins over a field of the same name.
            if (property != null)
            {
                valObj = property.GetValue(this, null);
                defObj = property.GetValue(defaultSkin, null);
                type = property.PropertyType;
            }
            else if (field != null)
            {
                valObj = field.GetValue(this);
                defObj = field.GetValue(defaultSkin);
                type = field.FieldType;
            }
            else
            {
                valObj = defObj = null;
                type = null;
                Logger.Log("No such field/property exists in " + Filename + ": " + name, LoggingTarget.Runtime, LogLevel.Debug);
                return false;
            }

            return true;
        }

        protected void WriteDictionaryValues<T>(string name)
        {
            if (currentSection == null)
                throw new ArgumentException("Skin section not selected");

            object valObj;
            object defObj;
            Type type;

            if (!GetDefaultObjects(name, out valObj, out defObj, out type))
                return;

            Dictionary<string, T> val = (Dictionary<string, T>)valObj;
            Dictionary<string, T> def = (Dictionary<string, T>)defObj;

            // The default dictionary decides which keys are written, so val must contain every one
            // of its keys or the indexer throws.
            foreach (string key in def.Keys)
            {
                currentSection.SetValue(key, val[key], def[key], typeof(T), false);
            }
        }

        protected virtual void ParseLine(string currentSectionName, string line, int lineNumber)
        {
            // Headers are handled by LoadFile; only ordinary lines reach the section store.
            if (line.StartsWith("["))
                return;
            SetSection(currentSectionName);
            // Each line is kept with its line number and the section current at that point.
            currentSection.SetValue(line, lineNumber);
        }


        List<PropertyInfo> defaultProperties;
        List<FieldInfo> defaultFields;
        Skin defaultSkin;

        protected abstract void PullValues();
        protected abstract void PushValues();
    }

    [Serializable]
    sealed class SkinFruits : Skin
    {
        /// <summary>
        /// The base hyper-dash colour, and the fallback for both optional colours below.
        /// </summary>
        internal Color ColourHyperDash = Color.Red;

        /// <summary>
        /// Null until set or read from the file; GetHyperDashAfterImageColour then returns
        /// ColourHyperDash instead.
        /// </summary>
        private Color? colourHyperDashAfterImage;

        internal Color GetHyperDashAfterImageColour()
        {
            return colourHyperDashAfterImage ?? ColourHyperDash;
        }

        internal void SetHyperDashAfterImageColour(Color value)
        {
            colourHyperDashAfterImage = value;
        }

        private Color? colourHyperDashFruit;

        internal Color GetHyperDashFruitColour()
        {
            return colourHyperDashFruit ?? ColourHyperDash;
        }

        internal void SetHyperDashFruitColour(Color value)
        {
            colourHyperDashFruit = value;
        }

        /// <summary>
        /// Used when LoadFile and GetFruitsSkin create a nested catch skin.
        /// </summary>
        public SkinFruits()
        {

        }

        /// <summary>
        /// Lets GetDefaultObjects build the reference instance through Activator.CreateInstance
        /// with the current skin as its argument.
        /// </summary>
        public SkinFruits(SkinFruits source)
            : this()
        {

        }

        protected override void PullValues()
        {
            SetSection("CatchTheBeat");

            // A missing key leaves each field at its current value, so ColourHyperDash stays red
            // and the optional colours stay null.
            TryReadValue("HyperDash", ref ColourHyperDash);
            TryReadValue("HyperDashAfterImage", ref colourHyperDashAfterImage);
            TryReadValue("HyperDashFruit", ref colourHyperDashFruit);
        }

        protected override void PushValues()
        {
            SetSection("CatchTheBeat");

            // Reads ColourHyperDash from this skin and from the reference instance, then stores it
            // under the file key HyperDash.
            ApplyDefaultValue("HyperDash", "ColourHyperDash", false);

            // Writes the resolved colours, passing the current ColourHyperDash as the default
            // value to compare against.
            WriteValueWithDefault("HyperDashAfterImage", GetHyperDashAfterImageColour(), ColourHyperDash, false);
            WriteValueWithDefault("HyperDashFruit", GetHyperDashFruitColour(), ColourHyperDash, false);
        }
    }
}
