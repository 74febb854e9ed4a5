/*
 * Plays a metronome sample once for each new half-beat index while timed music is playing past the
 * first beat. Every 8 × time-signature half beats, it plays the downbeat sample and, in most
 * cases, the bar sample as well. Every other index plays the downbeat, offbeat or tick sample,
 * chosen by its position.
 */
using fenvivik;
using fenvivik.Graphics.Skinning;

internal sealed class MetronomeComponent : fenvivik.Framework.GameComponent
{
    private int lastBeat = -1;
    private bool playTicks = true;
    private ScaleTracker downbeatSample = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490811), false, true, SkinSource.ExceptBeatmap));
    private ScaleTracker barSample = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490790), false, true, SkinSource.ExceptBeatmap));
    private ScaleTracker offbeatSample = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490703), false, true, SkinSource.ExceptBeatmap));
    private ScaleTracker tickSample = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490746), false, true, SkinSource.ExceptBeatmap));

    public MetronomeComponent() : base(GameBase.Instance)
    {
    }

    public override void Update()
    {
        if (!TimingHelper.HasTiming() || !TimingHelper.IsPlaying() || TimingHelper.CurrentTime < TimingHelper.FirstBeatOffset())
        {
            return;
        }
        // Counts half beats: with BeatLength 500 and BeatTime 1250 the index is 5.
        int beat = (int)(TimingHelper.BeatTime() * 2.0 / TimingHelper.BeatLength());
        // Further frames within the same half beat play nothing.
        if (beat == this.lastBeat)
        {
            return;
        }
        this.lastBeat = beat;
        int beatInBar = beat % (int)TimingHelper.GetTimeSignature();
        // With a time signature of 4, this fires every 32 half beats.
        if (beat % (8 * (int)TimingHelper.GetTimeSignature()) == 0)
        {
            this.downbeatSample.Play(true, true);
            bool playBar = false;
            try
            {
                // At index 0 the bar sound is skipped when the active timing point omits the first
                // bar line; any error during the lookup also leaves it silent.
                playBar = (beat > 0 || (TimingHelper.GetTimingPoints()[TimingHelper.ActiveTimingPointIndex].Effects & ModFlags.OmitFirstBarLine) == 0);
            }
            catch
            {
            }
            if (playBar)
            {
                this.barSample.Play(true, true);
                return;
            }
        }
        else
        {
            // Example with a signature of 4: positions 0 and 2 play the downbeat and offbeat
            // samples, and positions 1 and 3 play the tick.
            if (beatInBar % 4 == 0)
            {
                this.downbeatSample.Play(true, true);
                return;
            }
            if (beatInBar % 4 == 2)
            {
                this.offbeatSample.Play(true, true);
                return;
            }
            if (this.playTicks)
            {
                this.tickSample.Play(true, true);
            }
        }
    }
}
