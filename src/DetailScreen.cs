/*
 * A TimingAiMod with an empty constructor and a static slot for a shared timing-point filter.
 */
using System;

internal sealed class DetailScreen : TimingAiMod
{
    // Methods
    internal DetailScreen()
    {
    }

    [Serializable]
    private sealed class FileCache
    {
        public static Predicate<TimingPoint> FileFilter;
        public static readonly FileCache Instance = new FileCache();
    }
}
