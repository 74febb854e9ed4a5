/*
 * Editor overlay that draws a timeline bar and a sample slider with tick marks and a marker moving
 * along it with the beat, and plays metronome ticks while the song plays in compose mode. Update
 * derives the beat, bar and in-bar beat numbers from the timing helpers and compares them with the
 * previous frame's values to fire one tick per crossed beat. Draw sizes the slider from the
 * beatmap slider multiplier and the active timing point's velocity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class SliderTickOverlay : fenvivik.Framework.DrawableGameComponent
{
    EditorMode2 editor;
    internal ColourCycleBar Timeline;

    internal int BeatIndex;
    internal int BeatNumber;
    internal int BarNumber;

    /// <summary>
    /// Beat ticks still to suppress; each crossed beat decrements it while positive instead of
    /// playing.
    /// </summary>
    internal int SkipBeats;
    int lastHalfBeat;
    int lastThirdBeat;

    int lastBeatNumber;

    Microsoft.Xna.Framework.Graphics.Color lineColour = new Microsoft.Xna.Framework.Graphics.Color(250, 250, 250, 140);
    Microsoft.Xna.Framework.Graphics.Color markerColour = new Microsoft.Xna.Framework.Graphics.Color(50, 50, 50, 140);
    internal bool Enabled = true;
    internal SliderTickOverlay(fenvivik.Framework.Game game, EditorMode2 edit)
        : base(game) {
        editor = edit;
        strongTick = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490234), false, true, fenvivik.Graphics.Skinning.SkinSource.Fenvivik));
        weakTick = new ScaleTracker(TimingHelper.LoadSample(StringTable.Lookup(1402490214), false, true, fenvivik.Graphics.Skinning.SkinSource.Fenvivik));

        Timeline = new ColourCycleBar(game, edit, new Vector2(200, 0));
    }

    public override void Draw() {
        Timeline.Draw();

        Vector2 pos;
        List<PathSegment> points = new List<PathSegment>();

        float radius = editor.Tracker.HitObjectRadius;
        Vector2 range = new Vector2(330, 360);

        TimingPoint timing = TimingHelper.GetActiveTimingPoint();
        float mult = timing != null ? timing.GetSliderVelocity() : 1;

        float val, div;
        {
            // val is slider length per beat and div the whole beats fitting in 300, at least 0.5:
            // multiplier 1.4 and velocity 1 give val 140, div 2, width 280; val 400 gives div 0,
            // raised to 0.5, width 200.
            val = (float)(100 * BeatmapManager.GetCurrent().DifficultySliderMultiplier / mult);

            div = (int)(300 / val);

            if (div == 0)
                div = 0.5f;
        }

        float width = div * val;
        Vector2 padding = new Vector2(width * 0.5f, 0);

        points.Add(new PathSegment(GameBase.Window.FieldToScreen(range - padding), GameBase.Window.FieldToScreen(range + padding)));

        GameBase.LineManager.DrawLines(points, radius * (GameBase.Window.GetScale()), lineColour, 0,
             StringTable.Lookup(1402502752), true, false, 15);
        points.Clear();

        Vector2 delta = new Vector2((float)HitObjectManager.SliderScoringPointDistance / mult, 0);
        pos = range - padding;

        // The +1 keeps the last tick at the right end despite float rounding.
        while (pos.X <= range.X + padding.X + 1)
        {
            points.Add(new PathSegment(GameBase.Window.FieldToScreen(pos), GameBase.Window.FieldToScreen(pos)));
            pos += delta;
        }

        pos = range - padding;

        GameBase.LineManager.DrawLines(points, radius * 0.2f * editor.Tracker.SpriteRatio, Microsoft.Xna.Framework.Graphics.Color.White, 0,
            StringTable.Lookup(1402502752), true, false, 15);

        points.Clear();

        double noteTime = TimingHelper.BeatOffsetAt(TimingHelper.CurrentTime);
        double beatTime = (TimingHelper.CurrentTime - noteTime) / TimingHelper.BeatLengthAt(TimingHelper.CurrentTime, false);

        // Distance since the beat offset, folded over 2 × width so the marker runs out and back:
        // with width 280, 350 becomes 560 − 350 = 210.
        beatTime *= val;
        beatTime %= (width * 2);
        while (beatTime < 0) beatTime += width;
        if (beatTime >= width) beatTime = width * 2 - beatTime;

        pos += new Vector2((float)beatTime, 0);
        points.Add(new PathSegment(GameBase.Window.FieldToScreen(pos), GameBase.Window.FieldToScreen(pos)));
        GameBase.LineManager.DrawLines(points, radius * (GameBase.Window.GetScale()), markerColour, 0,
            StringTable.Lookup(1402502752), true, false, 15);
    }
    public override void Update()
    {
        if (!TimingHelper.IsPlaying())
            return;

        double currBeat = TimingHelper.BeatTime() / TimingHelper.BeatLength();

        int currDuration = (int) TimingHelper.GetTimeSignature();

        BeatNumber = (int)Math.Floor(currBeat);
        BeatIndex = ((int)currBeat) % currDuration;
        BarNumber = BeatNumber / currDuration;

        // Half-beat and third-beat counters; a SavedVolume divisible by 3 picks thirds for the
        // Control-held extra tick, otherwise halves.
        int newQuarter = (int)(2 * currBeat);
        int newEighth = (int)(3 * currBeat);

        bool metronomeBeat = editor.SavedVolume % 3 == 0 ? newEighth > lastThirdBeat : newQuarter > lastHalfBeat;
        
        // The int cast truncates toward zero, so negative beat times give negative remainders:
        // currBeat −1.5 with a signature value of 4 gives index −1, shifted to 2, and bar −1.
        if (TimingHelper.BeatTime() < 0) {
            BeatIndex += 3;
            BarNumber--;
        }

        if (Enabled && TimingHelper.CurrentState == EditStage.Compose)
        {
            // A tick fires when the beat advanced by exactly one since the last frame or jumped
            // backwards; a forward jump of several beats plays no beat tick.
            if (lastBeatNumber == BeatNumber - 1 || lastBeatNumber > BeatNumber) {
                if (SkipBeats == 0) {
                    // SimpleQuadruple plays strong on beat 0, weak at 0.8 on beats 1 and 3 and
                    // weak at 0.6 on beat 2; other signatures play strong on beat 0 and weak at
                    // 0.8 elsewhere.
                    if (TimingHelper.GetTimeSignature() == TimeSignature.SimpleQuadruple) {
                        switch (BeatIndex) {
                            case 0:
                                strongTick.Play(true, true);
                                break;
                            case 1:
                            case 3:
                                weakTick.Play(true, true);
                                weakTick.SetVolume(0.8f);
                                break;
                            case 2:
                                weakTick.Play(true, true);
                                weakTick.SetVolume(0.6f);
                                break;
                        }
                    }
                    else if (BeatIndex == 0)
                        strongTick.Play(true, true);
                    else {
                        weakTick.Play(true, true);
                        weakTick.SetVolume(0.8f);
                    }
                }
                else
                    SkipBeats--;
            }
            else if (metronomeBeat && KeyboardHandler.ControlPressed) {
                weakTick.Play(true, true);
                weakTick.SetVolume(0.8f);
            }
        } 

        // Stored on every playing frame, even when disabled or outside Compose, so re-enabling
        // does not fire for beats crossed in between.
        lastBeatNumber = BeatNumber;
        lastHalfBeat = newQuarter;
        lastThirdBeat = newEighth;
    }

    readonly ScaleTracker strongTick;
    readonly ScaleTracker weakTick;
}
