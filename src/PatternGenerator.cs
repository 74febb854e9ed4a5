using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed partial class PatternGenerator : HitObjectFactory
{
    private Vector2 lastPosition;
    private int lastTime;
    private int lastColumn;
    private bool[] columns;
    private List<int> history;
    internal FastRandom PrimaryRandom = new FastRandom(1337);
    internal FastRandom SecondaryRandom = new FastRandom(1337);
    internal FastRandom TertiaryRandom = new FastRandom(10086);
    private double nextTime = int.MaxValue;
    private ChordFlags chordFlags = ChordFlags.Normal;

    public PatternGenerator(HitObjectManager manager) : base(manager)
    {
        if (Context.Renderer != null)
            TimingValues.SetPlaybackEnabled(!InputState.IsReplayMode() || InputState.CurrentScore != null && ModState.HasMod(InputState.CurrentScore.Mods, Mods.Autoplay));

        // The seed comes only from beatmap difficulty, so the same map always yields the same
        // pattern. Example: HP 5 and CS 4 give 9*20=180, OD 8 gives (int)329.6=329, AR 9 gives 9,
        // so the seed is 518.
        int seed = (int)Math.Round(Context.Beatmap.DifficultyHpDrainRate + Context.Beatmap.DifficultyCircleSize) * 20
                   + (int)(Context.Beatmap.DifficultyOverall * 41.2)
                   + (int)Math.Round(Context.Beatmap.DifficultyApproachRate);
        // The primary and secondary generators share a seed; the tertiary keeps its fixed seed.
        PrimaryRandom.Reinitialise(seed);
        SecondaryRandom.Reinitialise(seed);
        history = new List<int>(7);
        ResetPattern(Vector2.Zero, 0);
        // The column array is sized from the stage width for this beatmap and its mods.
        columns = new bool[ManiaStage.SetWidth(Context.Beatmap, Context.ActiveMods)];
    }
}
