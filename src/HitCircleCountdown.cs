/*
 * A spinner whose repeat count is stretched and adjusted for speed mods. When a renderer exists,
 * it shows the count on its track and fades in a number sprite before it starts. Hit sounds are
 * turned off.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.Graphics.Skinning;
using fenvivik_common;

internal sealed class HitCircleCountdown : RotationSpinner
{
    private bool hasStarted;
    private byte lastBeat;
    private int lastTick;
    private int nextTick;
    internal Sprite numberSprite;
    internal int baseDuration;

    public HitCircleCountdown(HitObjectManager hitObjectManager, int startTime, int endTime, HitObjectSoundType soundType)
        : base(hitObjectManager, startTime, endTime, soundType)
    {
        // Repeat grows by a factor of 1.65 and is at least 1, so 4 becomes 6 (6.6 truncated);
        // baseDuration keeps that value before the mod changes.
        Repeat = (int)Math.Max(1f, Repeat * 1.65f);
        baseDuration = Repeat;

        // DoubleTime scales the count by 0.75 and HalfTime by 1.5, each kept at least 1; with
        // DoubleTime, 6 becomes 4.
        if (ModState.HasMod((Mods)Game.ActiveMods, Mods.DoubleTime))
            Repeat = Math.Max(1, (int)(Repeat * 0.75f));

        if (ModState.HasMod((Mods)Game.ActiveMods, Mods.HalfTime))
            Repeat = Math.Max(1, (int)(Repeat * 1.5f));

        if (Game.Renderer != null)
        {
            Track.Transformations = new List<Transformation>(Arrow.Transformations);
            Track.SetText((Repeat + 1).ToString());

            numberSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402555513), SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime + 1), false, Color.White, null);
            Decorations.Add(numberSprite);
            numberSprite.Variant = -5;
            Overlays.Add(numberSprite);
            // The sprite fades from 0 to 1 between PreEmpt and 0.6 times PreEmpt before startTime.
            numberSprite.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, startTime - Game.PreEmpt, startTime - (int)(Game.PreEmpt * 0.6), EasingType.None));
        }

        HasHitSound = false;
    }
}
