/*
 * Builds a hit circle tied to a slider: the circle and combo sprites are removed, and an optional
 * arrow sprite, loaded by a string-table name, takes the ComboText slot. The constructor retimes
 * the fade-ins of the number and approach sprites, applies the Hidden mod's early fade or removal,
 * and moves late fade-outs to the object's own StartTime through UpdateTimings. It then gives the
 * arrow a pulse every 300 ms, with a rotation swing unless the skin fixes arrow rotation.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.Graphics.Skinning;
using fenvivik_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class Spinner : HitCircle
{
    private bool atSliderStart;

    internal Spinner(HitObjectManager manager, Vector2 position, int time, int fadeInTime, bool atStart, bool hasArrow, float rotation, SliderObject slider)
        : base(manager, position, time, false, false, false, false, 0)
    {
        Decorations.Remove(CircleSprite);
        Decorations.Remove(ComboText);

        atSliderStart = atStart;

        if (hasArrow)
        {
            // Depth comes from a time just before the slider reaches this point: its start, or
            // time minus 1000 × SpatialLength / TimeOffset; e.g. 200 and 400 with time 3000 give
            // 2499.
            int depthTime = atStart ? slider.StartTime - 1 : time - (int)(1000d * slider.SpatialLength / slider.TimeOffset) - 1;

            ComboText = new Sprite(TextureLoader.Load(StringTable.Lookup(1402502785), SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(depthTime), false, Color.White, null);
            ComboText.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, fadeInTime, fadeInTime + 150, EasingType.None));
            Decorations.Add(ComboText);
            Overlays.Add(ComboText);
        }

        bool hidden = ModState.HasMod(Game.ActiveMods, Mods.Hidden);
        // Under Hidden the fade runs from 60% to 30% of PreEmpt before the slider starts: PreEmpt
        // 1200 with a start of 5000 gives 4280 to 4640.
        int hiddenFadeStart = slider.StartTime - (int)(Game.PreEmpt * 0.6);
        int hiddenFadeEnd = slider.StartTime - (int)(Game.PreEmpt * 0.3);

        Transformation fade = NumberSprite.Transformations.Find(IsFadeIn);
        if (fade != null)
        {
            fade.StartTime = fadeInTime;
            // Never ends later than the object's own time; under Hidden it ends where the hidden
            // fade begins.
            fade.EndTime = hidden ? hiddenFadeStart : Math.Min(time, fadeInTime + HitObjectManager.FadeInDuration);
        }

        fade = ApproachCircle.Transformations.Find(IsFadeIn);
        if (fade != null)
        {
            fade.StartTime = fadeInTime;
            fade.EndTime = hidden ? hiddenFadeStart : Math.Min(time, fadeInTime + HitObjectManager.FadeInDuration);
        }

        if (hidden)
        {
            // Only the start point keeps its number and approach circle, fading them out; at other
            // points they are removed.
            if (atStart)
            {
                NumberSprite.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, hiddenFadeStart, hiddenFadeEnd, EasingType.None));
                ApproachCircle.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, hiddenFadeStart, hiddenFadeEnd, EasingType.None));
            }
            else
            {
                Decorations.Remove(NumberSprite);
                Decorations.Remove(ApproachCircle);
            }
        }

        // Runs after every fade above is in place.
        UpdateTimings();

        if (!hasArrow)
            return;

        if (SkinResources.HasFixedArrowRotation())
        {
            ComboText.Rotation = rotation;
            // The last pulse is cut at time: fade-in 1000 with time 1700 gives 1000–1300,
            // 1300–1600 and 1600–1700.
            for (int pulseTime = fadeInTime; pulseTime < time; pulseTime += 300)
            {
                int duration = Math.Min(300, time - pulseTime);
                ComboText.Transformations.Add(new Transformation(TransformType.Scale, 1.3f, 1f, pulseTime, pulseTime + duration, EasingType.Out));
            }
            return;
        }

        for (int pulseTime = fadeInTime; pulseTime < time; pulseTime += 300)
        {
            int duration = Math.Min(300, time - pulseTime);
            ComboText.Transformations.Add(new Transformation(TransformType.Scale, 1.3f, 1f, pulseTime, pulseTime + duration, EasingType.None));
            // Each pulse also swings the arrow from just past rotation to just short of it.
            ComboText.Transformations.Add(new Transformation(TransformType.Rotation, rotation + 0.09817477f, rotation - 0.09817477f, pulseTime, pulseTime + duration, EasingType.None));
        }
    }

    private static bool IsFadeIn(Transformation t)
    {
        // Rising opacity marks a fade-in.
        return t.Type == TransformType.Fade && t.Value < t.EndValue;
    }

    /// <summary>
    /// A repeat marker fades out as the ball reaches it, at its own time rather than after the hit windows.
    /// </summary>
    private void UpdateTimings()
    {
        foreach (Sprite sprite in Decorations)
        {
            foreach (Transformation t in sprite.Transformations)
            {
                // Skips fade-ins, fades with equal values and fades starting before StartTime; the
                // rest keep their length but start at StartTime, so a fade-out at 5200–5400 with
                // StartTime 5000 becomes 5000–5200.
                if (t.Type != TransformType.Fade || t.Value <= t.EndValue || t.StartTime < StartTime)
                    continue;
                t.EndTime = StartTime + (t.EndTime - t.StartTime);
                t.StartTime = StartTime;
            }
        }
    }
}
