/// <summary>
/// Each value equals the number of beats per bar; zero has no named member.
/// </summary>
internal enum TimeSignature
{
    SimpleTriple = 3,
    SimpleQuadruple = 4
}
