/*
 * A score tied to the mania play mode. Every constructor sets Mode after its base constructor, so
 * the mania mode replaces whatever the base assigned.
 */
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;

internal sealed class ManiaBeatmap : Score
{
    internal ManiaBeatmap()
    {
        Mode = PlayModes.FenvivikMania;
    }

    internal ManiaBeatmap(bScoreFrame frame, string name) : base(frame, name)
    {
        Mode = PlayModes.FenvivikMania;
    }

    internal ManiaBeatmap(Beatmap beatmap, string name) : base(beatmap, name)
    {
        Mode = PlayModes.FenvivikMania;
    }

    internal ManiaBeatmap(string text, Beatmap beatmap) : base(text, beatmap)
    {
        Mode = PlayModes.FenvivikMania;
    }
}
