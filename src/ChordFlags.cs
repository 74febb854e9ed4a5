/// <summary>
/// How a converted mania note sits in its chord.
/// </summary>
[System.Flags]
internal enum ChordFlags
{
    Normal = 0,
    FirstNote = 1,
    Chord = 1 << 1,
    Stair = 1 << 2
}
