using System;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Where the game's config files live: the game folder, set at start.
    /// </summary>
    public static class ConfigManagerCompact
    {
        public static string BaseDirectory = AppContext.BaseDirectory;
    }
}
