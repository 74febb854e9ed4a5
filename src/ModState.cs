using fenvivik_common;

internal static class ModState
{
    private static ModChangedHandler modChanged;
    /// <summary>
    /// Mods.None is the starting value until a mod change is made.
    /// </summary>
    internal static fenvivik.Helpers.Obfuscated<Mods> CurrentMods = Mods.None;

    internal delegate void ModChangedHandler(object sender, Mods mods);

    private delegate void LogHandler(string message, string details = null);
}
