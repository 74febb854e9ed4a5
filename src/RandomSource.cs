using System;

internal static class RandomSource
{
    /// <summary>
    /// One shared instance, and Random is not thread-safe when shared across threads.
    /// </summary>
    private static Random random = new Random();
}
