using System;

/// <summary>
/// Reads an enum member's name from the start of a text, ignoring case; the longest name that fits wins.
/// </summary>
internal static class EnumParser
{
    internal static bool TryParse<T>(string text, out T value) where T : struct
    {
        value = default(T);
        string found = null;
        foreach (string name in Enum.GetNames(typeof(T)))
            if (text.StartsWith(name, StringComparison.OrdinalIgnoreCase) && (found == null || name.Length > found.Length))
                found = name;
        if (found == null)
            return false;
        value = (T)Enum.Parse(typeof(T), found);
        return true;
    }
}
