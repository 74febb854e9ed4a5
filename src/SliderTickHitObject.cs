/*
 * A spinner object that also creates evenly spaced AnimatedHitCircle ticks between its start and
 * end, each with a random x from 0 to 511 and the playfield emitter's next colour; only the first
 * tick can carry NewCombo.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class SliderTickHitObject : SpinnerObject
{
    internal List<AnimatedHitCircle> ticks = new List<AnimatedHitCircle>();

    internal SliderTickHitObject(HitObjectManager hitObjectManager, int startTime, int endTime, HitObjectSoundType soundType)
        : base(hitObjectManager, startTime, endTime, soundType)
    {
        float interval;
        float time;
        int index;
        ParticleEmitter emitter = Game.CurrentPlayfield as ParticleEmitter;
        bool first = true;

        interval = endTime - startTime;
        // The length is halved until it is at most 100; for example, 750 becomes 375, then 187.5,
        // then 93.75, which gives 9 ticks from 0 to 750 inclusive.
        for (; interval > 100f; interval /= 2f)
        {
        }

        // A zero-length object gets no ticks.
        if (interval <= 0f)
            return;

        index = 0;
        time = startTime;
        while (time <= endTime)
        {
            AnimatedHitCircle tick = new AnimatedHitCircle(Game, new Vector2(emitter.Random.Next(0, 512), 0f), (int)time, first && NewCombo, SoundType, emitter.GetNextColour(), index);
            ticks.Add(tick);
            first = false;
            index++;
            time += interval;
        }
    }
}
