using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Looks strings up in the language file of the current culture (Localisation/&lt;code&gt;.txt in
    /// the game folder, key = text lines); a key with no text there reads as its own name.
    /// </summary>
    public static class LocalisationManager
    {
        private static pConfigManager strings;

        public static bool IsInitialised => strings != null;

        public static void Initialise()
        {
            string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            strings = new pConfigManager(Path.Combine(ConfigManagerCompact.BaseDirectory, "Localisation", code + ".txt"), false);
        }

        public static string GetString(FenvivikString key)
        {
            if (strings == null)
                Initialise();
            string name = key.ToString();
            return strings.GetValue(name, name).Replace("\\n", "\n");
        }
    }
}
