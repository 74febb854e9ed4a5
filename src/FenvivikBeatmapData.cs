/*
 * A score type whose four constructors each pass their arguments unchanged to the Score base and
 * then set the mode to Taiko, so every instance reports that mode however it was built.
 */
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik.GameplayElements.Beatmaps;

internal sealed class FenvivikBeatmapData : Score
{
    internal FenvivikBeatmapData() : base()
    {
        Mode = PlayModes.Taiko;
    }

    internal FenvivikBeatmapData(bScoreFrame frame, string playerName) : base(frame, playerName)
    {
        Mode = PlayModes.Taiko;
    }

    internal FenvivikBeatmapData(Beatmap beatmap, string playerName) : base(beatmap, playerName)
    {
        Mode = PlayModes.Taiko;
    }

    internal FenvivikBeatmapData(string playerName, Beatmap beatmap) : base(playerName, beatmap)
    {
        Mode = PlayModes.Taiko;
    }
}
