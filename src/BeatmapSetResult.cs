/// <summary>
/// Plain data that pairs a beatmapset_id with a passed flag and has no behaviour.
/// </summary>
internal sealed class BeatmapSetResult
{
    public int beatmapset_id;

    public bool passed;

    public BeatmapSetResult()
    {
    }
}
