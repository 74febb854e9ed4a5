using System;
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

    internal static bool HasMod(Mods mods, Mods mod) => (mods & mod) > 0;

    internal static bool IsActive(Mods mod) => HasMod((Mods)CurrentMods, mod);

    /// <summary>
    /// Mania key count: a key mod wins, else the beatmap's circle size for mania maps, else 7.
    /// </summary>
    internal static float GetKeyCount(Mods mods, PlayModes mode, fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
    {
        Mods[] keys = { Mods.Key1, Mods.Key2, Mods.Key3, Mods.Key4, Mods.Key5, Mods.Key6, Mods.Key7, Mods.Key8, Mods.Key9 };
        for (int i = 0; i < keys.Length; i++)
            if (HasMod(mods, keys[i]))
                return (i + 1) * (HasMod(mods, Mods.KeyCoop) ? 2 : 1);
        if (beatmap != null && beatmap.GetPlayMode() == PlayModes.FenvivikMania)
            return Math.Max(1, (int)Math.Round(beatmap.DifficultyCircleSize));
        return 7;
    }

    /// <summary>
    /// Keeps only the speed mods (the rest have no meaning outside play) and tells the listeners.
    /// </summary>
    internal static void KeepOnlySpeedMods()
    {
        CurrentMods = (fenvivik.Helpers.Obfuscated<Mods>)((Mods)CurrentMods & (Mods.DoubleTime | Mods.HalfTime | Mods.Nightcore));
        modChanged?.Invoke(null, (Mods)CurrentMods);
    }
}
