/*
 * A score whose four constructors each pass their arguments to the matching Score constructor and
 * then set Mode to CatchTheBeat.
 */
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Bancho.Objects;

internal sealed class TaikoBeatmapEntry : Score
{
    internal TaikoBeatmapEntry()
    {
        // The no-argument constructor sets only the mode.
        Mode = fenvivik_common.PlayModes.CatchTheBeat;
    }

    internal TaikoBeatmapEntry(bScoreFrame scoreFrame, string beatmapFile) : base(scoreFrame, beatmapFile)
    {
        Mode = fenvivik_common.PlayModes.CatchTheBeat;
    }

    internal TaikoBeatmapEntry(Beatmap beatmap, string beatmapFile) : base(beatmap, beatmapFile)
    {
        Mode = fenvivik_common.PlayModes.CatchTheBeat;
    }

    internal TaikoBeatmapEntry(string playerName, Beatmap beatmap) : base(playerName, beatmap)
    {
        Mode = fenvivik_common.PlayModes.CatchTheBeat;
    }
}
