/*
 * Builds a hit circle. It records position, time, combo and sound flags, then, only when the
 * manager has a renderer, creates sprites with timed fade and scale transformations. Sprites in
 * Decorations are the ones that SetPosition, ApplyFadeOut and ApplyEditorFade move or fade
 * together; NumberSprite and ApproachCircle are also listed in Overlays. In play the circle fades
 * after the last hit window. In the editor it either fades out after its time or, in autoplay
 * view, dims to a faint level. Subclasses can hide CircleSprite or the combo number and can choose
 * the circle texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common;

internal partial class HitCircle : HitObjectBase2
{
    private int comboNumber;
    internal Sprite CircleSprite;
    internal Sprite NumberSprite;
    internal AnimatedSprite2 ApproachCircle;
    internal Sprite ComboText;
    internal Sprite EditMarker;
    private Transformation hitTransform;

    internal HitCircle(HitObjectManager manager, Vector2 position, int startTime, bool newCombo)
        : this(manager, position, startTime, newCombo, false, false, false, 0)
    {
    }

    /// <summary>
    /// The sound flags are split into three booleans here and rebuilt by the main constructor.
    /// </summary>
    internal HitCircle(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset)
        : this(manager, position, startTime, newCombo, soundType.IsType(HitObjectSoundType.Whistle), soundType.IsType(HitObjectSoundType.Finish), soundType.IsType(HitObjectSoundType.Clap), comboOffset)
    {
    }

    internal HitCircle(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, bool whistle, bool finish, bool clap, int comboOffset)
        : base(manager)
    {
        Position = position;
        BasePosition = position;
        StartTime = startTime;
        EndTime = startTime;
        Type = HitObjectType.Normal;
        // Reset before the flags are ORed in below.
        SoundType = HitObjectSoundType.None;
        HeadSprite = HitObjectItem.None;
        TailSprite = HitObjectItem.None;

        Transformation fade;
        int preEmpt = GetPreEmpt();

        if (newCombo)
        {
            Type |= HitObjectType.NewCombo;
            // StackIndex is set to the combo offset only on new combos.
            StackIndex = comboOffset;
        }
        if (whistle)
            SoundType |= HitObjectSoundType.Whistle;
        if (finish)
            SoundType |= HitObjectSoundType.Finish;
        if (clap)
            SoundType |= HitObjectSoundType.Clap;

        // Without a renderer no sprites are built and every sprite field stays null; SetColour
        // checks for this.
        if (manager.Renderer == null)
            return;

        pTexture circleTexture;
        bool hidden = ModState.HasMod((Mods)Game.ActiveMods, Mods.Hidden);
        Color colour;
        // The Hidden mod suppresses CircleSprite, unless the manager holds no hit objects yet and
        // the config flag is on.
        bool showApproach = ShowApproachCircle() && (!hidden || manager.HitObjects.Count == 0 && (bool)ConfigBindings.EnableUpdateNotifications);

        colour = Color.White;

        pTexture approachTexture = TextureLoader.Load(StringTable.Lookup(1402502806), SkinSource.All, null);
        circleTexture = TextureLoader.Load(new string[] { GetCircleTextureName(), StringTable.Lookup(1402502909) }, SkinSource.All);
        // Animation frames are named from the loaded circle texture's asset name, or from the
        // fallback name if loading failed, plus a suffix.
        pTexture[] overlayTextures = TextureLoader.LoadAnimation((circleTexture != null ? circleTexture.AssetName : StringTable.Lookup(1402502909)) + StringTable.Lookup(1402554955), SkinSource.All, true);

        CircleSprite = new Sprite(approachTexture, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetApproachDepth(StartTime - preEmpt), false, colour, null);
        if (showApproach)
            Decorations.Add(CircleSprite);
        // Fades to 0.9 by two fade-in durations after appearing, capped at hit time. With a
        // pre-empt of 1200 and a fade-in of 400, the fade runs from start − 1200 to start − 400.
        CircleSprite.Transformations.Add(new Transformation(TransformType.Fade, 0f, 0.9f, startTime - preEmpt, Math.Min(startTime, startTime - preEmpt + HitObjectManager.FadeInDuration * 2), EasingType.None));
        // Shrinks from 4× to 1× across the whole pre-empt, reaching 1× exactly at StartTime.
        CircleSprite.Transformations.Add(new Transformation(TransformType.Scale, 4f, 1f, startTime - preEmpt, startTime, EasingType.None));

        NumberSprite = new Sprite(circleTexture, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime), false, colour, null) { Variant = 1 };
        Decorations.Add(NumberSprite);
        Overlays.Add(NumberSprite);

        // The depth offsets of ApproachCircle (1 or 2) and ComboText (2 or 1) swap when depth is
        // reversed, flipping which of the two is on top.
        ApproachCircle = new AnimatedSprite2(overlayTextures, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime - (Game.HasReversedDepth() ? 2 : 1)), false, Color.White);
        ApproachCircle.SetFrameDelay(500);
        Decorations.Add(ApproachCircle);
        Overlays.Add(ApproachCircle);

        ComboText = new DigitSprite(null, SkinResources.DefaultSkin.FontHitCircle, SkinResources.DefaultSkin.FontHitCircleOverlap, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime - (Game.HasReversedDepth() ? 1 : 2)), false, Color.White, true, SkinSource.All);
        ComboText.Scale = 0.8f;
        if (ShowComboNumber())
            Decorations.Add(ComboText);

        if (hidden)
            fade = new Transformation(TransformType.Fade, 0f, 1f, startTime - preEmpt, startTime - (int)(preEmpt * 0.6), EasingType.None);
        else
            fade = new Transformation(TransformType.Fade, 0f, 1f, startTime - preEmpt, startTime - preEmpt + HitObjectManager.FadeInDuration, EasingType.None);

        // Each sprite gets its own clone so their lists stay independent. CircleSprite keeps the
        // fade it was given above.
        NumberSprite.Transformations.Add(fade.Clone());
        ApproachCircle.Transformations.Add(fade.Clone());
        ComboText.Transformations.Add(fade.Clone());

        if (GameBase.Mode == FenvivikModes.Edit)
        {
            // Starts transparent. Because it is in Decorations, it moves with the circle and is
            // included in ApplyEditorFade.
            EditMarker = new Sprite(TextureLoader.Load(StringTable.Lookup(1402527210), SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Game, Position, SpriteManager2.GetDepth(StartTime - 3), true, Color.TransparentWhite, null);
            Decorations.Add(EditMarker);

            if ((bool)ConfigBindings.EnableAutoplayMode)
            {
                ApplyEditorFade(true);
            }
            else
            {
                // Outside autoplay view, the four main sprites fade fully out over the fade-out
                // duration from hit time; EditMarker gets no fade.
                fade = new Transformation(TransformType.Fade, 1f, 0f, startTime, startTime + Game.FadeOutDuration(), EasingType.None);
                NumberSprite.Transformations.Add(fade.Clone());
                ApproachCircle.Transformations.Add(fade.Clone());
                ComboText.Transformations.Add(fade.Clone());
                CircleSprite.Transformations.Add(fade.Clone());
            }

            // A 10% grow over the 100 ms after hit time. The return then skips the play fade-out.
            CircleSprite.Transformations.Add(new Transformation(TransformType.Scale, 1f, 1.1f, startTime, startTime + 100, EasingType.None));
            return;
        }

        ApplyFadeOut();
    }

    public override int ComboNumber
    {
        get
        {
            return comboNumber;
        }
        set
        {
            // Only a ComboText that is a TextSprite shows the number; zero or a negative value
            // shows nothing.
            TextSprite text = ComboText as TextSprite;
            if (text != null)
                text.SetText(value > 0 ? value.ToString() : string.Empty);
            comboNumber = value;
        }
    }

    public override Vector2 EndPosition
    {
        get
        {
            // A circle ends where it starts; assignments are ignored.
            return Position;
        }
        set
        {
        }
    }

    protected int GetPreEmpt()
    {
        return Game.PreEmpt;
    }

    protected virtual bool ShowApproachCircle()
    {
        return true;
    }

    protected virtual bool ShowComboNumber()
    {
        return true;
    }

    protected virtual string GetCircleTextureName()
    {
        return StringTable.Lookup(1402502909);
    }

    /// <summary>
    /// A moved circle takes its sprites along.
    /// </summary>
    internal override void SetPosition(Vector2 position, bool moveBase)
    {
        base.SetPosition(position, moveBase);
        // Velocity and Offset both take the new position for every decorated sprite, which
        // includes CircleSprite only when it was added.
        foreach (Sprite sprite in Decorations)
            sprite.Velocity = sprite.Offset = position;
    }

    /// <summary>
    /// Tints the circle and its approach sprite; numbers and overlays keep their colour.
    /// </summary>
    internal virtual void SetColour(Color colour)
    {
        // NumberSprite and CircleSprite take the colour; ApproachCircle, ComboText and EditMarker
        // keep theirs.
        Colour = colour;
        if (NumberSprite != null)
            NumberSprite.Tint = colour;
        if (CircleSprite != null)
            CircleSprite.Tint = colour;
    }

    /// <summary>
    /// In play every part fades out once the last hit window has passed.
    /// </summary>
    protected void ApplyFadeOut()
    {
        // The fade starts when the 50 window closes and lasts half a fade-in duration. For
        // example, HitWindow50 = 150 and a fade-in of 400 give StartTime + 150 to StartTime + 350.
        Transformation fade = new Transformation(TransformType.Fade, 1f, 0f, StartTime + Game.HitWindow50, StartTime + Game.HitWindow50 + HitObjectManager.FadeInDuration / 2, EasingType.None);
        foreach (Sprite sprite in Decorations)
            sprite.Transformations.Add(fade.Clone());
    }

    /// <summary>
    /// The editor's autoplay view keeps circles faintly visible after their time, so hits can be reviewed.
    /// </summary>
    internal void ApplyEditorFade(bool enabled)
    {
        foreach (Sprite sprite in Decorations)
        {
            // Only fades starting at or after hit time are removed, so fade-ins survive and
            // repeated calls don't stack. Passing false leaves the sprites with no closing fade.
            sprite.Transformations.RemoveAll(t => t.Type == TransformType.Fade && t.StartTime >= StartTime);
            if (enabled)
                sprite.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0.3f, StartTime, StartTime + Game.FadeOutDuration(), EasingType.None));
        }
    }
}
