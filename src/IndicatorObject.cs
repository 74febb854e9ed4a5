/*
 * A catch-style falling object. With a renderer it builds three circle sprites that fall from
 * above the field to the catch line at y 340 and past it, and fade early under Hidden. Process
 * judges it once the current time reaches StartTime by comparing the catcher's x with the object's
 * x. CheckHit never judges, so presses have no effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Sprites;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Helpers;
using fenvivik.GameplayElements.Beatmaps.Constants;
using System.Runtime.CompilerServices;
internal partial class IndicatorObject : HitObjectBase2
{
    private Sprite circleSprite;
    private Sprite circleSpriteLarge;
    public bool Selected;
    public Vector2 AnchorPosition;
    public HitObject2 Target;
    internal float Opacity;
    private Sprite overlaySprite;

    public IndicatorObject(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType type, string currentComboColour) : base(manager)
    {
        // X is clamped into the 0..512 field and y is pinned to the catch line, so the y passed in
        // is ignored.
        Position = new Vector2(FactorialTable.Clamp(position.X, 0f, 512f), 340f);
        BasePosition = Position;
        StartTime = startTime;
        EndTime = startTime;
        SoundType = type;
        NewCombo = newCombo;

        // Without a renderer no sprites are made and the sprite fields stay null, which is why
        // ApplyComboColour checks them.
        if (manager.Renderer != null)
        {
            ApproachData approach = new ApproachData();
            circleSprite = new Sprite(TextureLoader.Load("spinner-circle" + currentComboColour, SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Repeat, Position, SpriteManager2.GetDepth((float)StartTime), false, Color.White, null);
            Decorations.Add(circleSprite);
            Overlays.Add(circleSprite);
            circleSprite.Variant = 1;
            // The large sprite uses StartTime - 1 for its depth and the overlay StartTime + 1, so
            // the three sprites never share a depth value.
            circleSpriteLarge = new Sprite(TextureLoader.Load("spinner-circle" + currentComboColour + "@2x", SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Repeat, Position, SpriteManager2.GetDepth((float)(StartTime - 1)), false, Color.White, null);
            Decorations.Add(circleSpriteLarge);
            Overlays.Add(circleSpriteLarge);
            overlaySprite = new Sprite(TextureLoader.Load("spinner-circle" + currentComboColour, SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Repeat, Position, SpriteManager2.GetDepth((float)(StartTime + 1)), false, Color.TransparentBlack, null);
            overlaySprite.Additive = true;
            Decorations.Add(overlaySprite);
            Overlays.Add(overlaySprite);
            approach.Transform = new Transformation(new Vector2(Position.X, -100f), new Vector2(Position.X, 340f), StartTime - Game.PreEmpt, StartTime, EasingType.None);
            // The fall runs from y -100 to 340 over PreEmpt, ending at StartTime, and is then
            // stretched 20% in both distance and time. The end moves 88 units further down to 428,
            // and with a 1000 ms span it ends 200 ms after StartTime, so the speed past the line
            // stays the same.
            approach.Transform.EndPosition.Y += (approach.Transform.EndPosition.Y - approach.Transform.StartPosition.Y) * 0.2f;
            approach.Transform.EndTime += (int)(approach.Transform.Duration() * 0.2f);
            // Each object gets one random tilt between -0.2 and 0.2, shared by all three sprites.
            approach.Scale = RandomSource.NextFloat(-0.2f, 0.2f);
            Decorations.ForEach(approach.ApplyFall);
            if (ModState.HasMod(Game.ActiveMods, Mods.Hidden))
            {
                FadeStep fade = new FadeStep();
                // Under Hidden the sprites fade out between 60% and 44% of PreEmpt before the hit;
                // with PreEmpt 1000 that is from 600 ms to 440 ms before StartTime.
                fade.Fade = new Transformation(TransformType.Fade, 1f, 0f, startTime - (int)(Game.PreEmpt * 0.6), startTime - (int)(Game.PreEmpt * 0.44), EasingType.None);
                Decorations.ForEach(fade.ApplyFade);
            }
        }
    }

    public override bool NewCombo
    {
        get
        {
            return newComboFlag;
        }
        set
        {
            newComboFlag = value;
        }
    }

    public override Vector2 EndPosition
    {
        get
        {
            return Position;
        }
        set
        {
            throw new NotImplementedException();
        }
    }

    public override int ComboNumber
    {
        get
        {
            return 0;
        }
        set
        {
        }
    }
    private bool newComboFlag;

    private sealed partial class ApproachData
    {
        public Transformation Transform;
        public float Scale;
    }

    private sealed partial class FadeStep
    {
        public Transformation Fade;
    }

    private sealed class AnchorHolder
    {
        public Vector2 Point;
    }

    /// <summary>
    /// A falling object is caught when it reaches the line with the catcher under it (the cursor where
    /// no catch playfield runs); presses play no part. A banana of a shower is a bonus, and one that
    /// falls past is no miss.
    /// </summary>
    internal override void Process()
    {
        // Judgement happens at the first Process call at or after StartTime, and only once.
        if (IsJudged || TimingHelper.CurrentTime < StartTime)
            return;
        // When the active gameplay mode is a ReplayOverlay its catcher position is used; otherwise
        // the cursor's x on the field is used.
        float catcher = GameplayModeBase.Instance is ReplayOverlay overlay ? overlay.CatcherPosition : InputState.gamefieldPosition.X;
        // Caught means within two hit-object radii on either side; with a radius of 32 the catcher
        // may be up to 64 units off.
        bool caught = System.Math.Abs(catcher - Position.X) <= Game.HitObjectRadius * 2;
        // A target that is a SliderTickHitObject gives SpinnerBonus when caught and Ignore when
        // not; every other object gives Hit300 or Miss.
        Judge(Target is SliderTickHitObject ? (caught ? HitResult.SpinnerBonus : HitResult.Ignore) : caught ? HitResult.Hit300 : HitResult.Miss);
    }
    internal override HitResult CheckHit(Vector2 position) => HitResult.None;

    private sealed partial class ApproachData
    {
        /// <summary>
        /// Gives a sprite the fall and its small random tilt.
        /// </summary>
        public void ApplyFall(Sprite sprite)
        {
            sprite.Transformations.Add(Transform.Clone());
            sprite.Rotation = Scale;
        }
    }

    private sealed partial class FadeStep
    {
        public void ApplyFade(Sprite sprite)
        {
            sprite.Transformations.Add(Fade.Clone());
        }
    }

    internal void ApplyComboColour(Color colour)
    {
        // The overlay sprite keeps its transparent black tint; only the two circle sprites take
        // the colour.
        Colour = colour;
        if (circleSprite != null)
            circleSprite.Tint = colour;
        if (circleSpriteLarge != null)
            circleSpriteLarge.Tint = colour;
    }
}
