/*
 * One System.Random shared by the whole program, giving integers in [min, max) and floats scaled
 * from [0, 1).
 */
using System;

internal static class RandomSource
{
    private static Random random = new Random();

    internal static int Next(int min, int max)
    {
        return random.Next(min, max);
    }

    internal static float NextFloat()
    {
        return (float)random.NextDouble();
    }

    internal static float NextFloat(float max)
    {
        return (float)random.NextDouble() * max;
    }

    internal static float NextFloat(float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
