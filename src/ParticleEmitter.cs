using fenvivik_common.Helpers;

internal sealed class ParticleEmitter : HitObjectFactory
{
    private float spread;
    private int lastTime;
    private int count;
    /// <summary>
    /// Fixed seed, so particle sequences repeat identically from run to run.
    /// </summary>
    internal FastRandom Random = new FastRandom(1337);

    public ParticleEmitter(HitObjectManager manager) : base(manager)
    {
        Random.Reinitialise(1337);
    }

    private static readonly string[] sampleNames = new string[] { StringTable.Lookup(1402554743), StringTable.Lookup(1402554732), StringTable.Lookup(1402554655), StringTable.Lookup(1402554643) };
    private static readonly string[] extraSampleNames = new string[] { StringTable.Lookup(1402554630) };
}
