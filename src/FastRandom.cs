/// <summary>
/// A seeded xorshift generator, so the same seed gives the same sequence.
/// </summary>
internal sealed class FastRandom
{
    /// <summary>
    /// Only x takes the seed; y, z and w start from fixed values, so each seed always replays the
    /// same sequence.
    /// </summary>
    private uint x, y, z, w;

    internal FastRandom(int seed)
    {
        Reinitialise(seed);
    }

    internal void Reinitialise(int seed)
    {
        x = (uint)seed;
        y = 842502087;
        z = 3579807591;
        w = 273326509;
    }

    private uint NextUInt()
    {
        uint t = x ^ (x << 11);
        x = y;
        y = z;
        z = w;
        return w = w ^ (w >> 19) ^ t ^ (t >> 8);
    }

    internal double NextDouble()
    {
        // Masking to 31 bits and dividing by 2^31 gives a value in [0, 1); 0x40000000 gives 0.5.
        return (NextUInt() & 0x7FFFFFFF) * (1.0 / 2147483648.0);
    }

    internal int Next(int min, int max)
    {
        // Truncation keeps the result in [min, max) when max > min; Next(0, 10) with 0.57 gives 5.
        return min + (int)(NextDouble() * (max - min));
    }
}
