/// <summary>
/// Each named section has its own bit, and All = 511 sets all nine.
/// </summary>
internal enum BeatmapSection
{
    Unknown = 0,
    General = 1,
    Colours = 2,
    Editor = 4,
    Metadata = 8,
    TimingPoints = 16,
    Events = 32,
    HitObjects = 64,
    Difficulty = 128,
    Variables = 256,
    All = 511
}
