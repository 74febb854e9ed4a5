/*
 * Holds a textured drawable's placement, flags and event handlers, and turns them into one texture
 * draw per frame. Every constructor chains to the full one, which stores the texture, field and
 * anchor and derives OriginPosition from the texture's size. Fades, colour changes, moves and
 * hover or click effects are queued as Transformations stamped with ClockTime for the base class
 * to play; the three parameter types are handled here. Draw resolves a deferred texture through
 * OnLoad, maps the position from the sprite's field to window pixels, scales it, and records
 * DrawRectangle and the manager offset that HitTest later reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik_common.Helpers;

/// <summary>
/// A textured drawable placed in a field, aligned by its origin and animated on a clock.
/// </summary>
internal partial class Sprite : Drawable2
{
    internal pTexture Texture;
    internal SpriteType Field;
    internal Anchor Origin;
    internal object Tag;
    internal bool Additive;
    internal bool FlipHorizontal;
    private bool flipVertical;
    /// <summary>
    /// Starts true; nothing in this class reads it.
    /// </summary>
    internal bool Cacheable = true;
    internal bool PixelSnap;
    internal bool ExactSize;
    internal bool FreeRotation;
    internal bool PartOfLayout;
    internal bool HasShadow;
    internal float ShadowOffset;
    /// <summary>
    /// When positive, clips the source to this many texture pixels from the left, capped at the
    /// texture width (see GetSourceSize and Draw).
    /// </summary>
    internal int DrawWidth;
    /// <summary>
    /// Added to the position in field units at draw time only; HitTest with a HitboxSize ignores
    /// it.
    /// </summary>
    internal Vector2 DrawOffset;
    /// <summary>
    /// Anchor point in source texture pixels; UpdateOriginPosition leaves it as the caller set it
    /// when Origin is Custom.
    /// </summary>
    internal Vector2 OriginPosition;
    /// <summary>
    /// In field units, multiplied by the window ratio in HitTest; zero means hit-testing uses the
    /// last DrawRectangle instead.
    /// </summary>
    internal Vector2 HitboxSize;
    internal string HoverText;
    /// <summary>
    /// Its times are relative to the moment the hover state changes; SetHovered plays it forwards
    /// on hover and reversed when hover is lost.
    /// </summary>
    internal Transformation HoverEffect;
    /// <summary>
    /// False keeps the sprite's size in window pixels instead of scaling it with the window.
    /// </summary>
    internal bool ScaleWithWindow = true;
    internal bool hah;
    internal bool gzt;
    /// <summary>
    /// Changed only through SetHovered, which ignores calls that repeat the current state.
    /// </summary>
    private bool hovered;
    /// <summary>
    /// Stored inverted so that the default false means visible.
    /// </summary>
    private bool invisible;
    /// <summary>
    /// Window-pixel bounds from the last Draw that got past its early returns; it stays empty
    /// before that, so HitTest without a HitboxSize matches nothing.
    /// </summary>
    internal Rectangle DrawRectangle;
    internal event EventHandler OnClick;
    internal event EventHandler OnHover;
    internal event EventHandler OnHoverLost;
    internal event EventHandler OnUpdate;
    /// <summary>
    /// Run at most once, by Draw, when no texture is present; it is cleared before it runs.
    /// </summary>
    internal event VoidDelegate OnLoad;

    /// <summary>
    /// Full-opacity white, depth 1, and always drawn.
    /// </summary>
    internal Sprite(pTexture texture, SpriteType field, Anchor origin, Origin2 clock, Vector2 position)
        : this(texture, field, origin, clock, position, 1f, true, Color.White, null)
    {
    }

    /// <summary>
    /// Full constructor that every other constructor chains to.
    /// </summary>
    internal Sprite(pTexture texture, SpriteType field, Anchor origin, Origin2 clock, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag = null)
        : base(alwaysDraw)
    {
        Texture = texture;
        Field = field;
        Origin = origin;
        Layer = clock;
        // The starting position goes into both Velocity and Offset; Draw, MoveTo and HitTest read
        // Velocity.
        Velocity = Offset = position;
        Depth = depth;
        Tint = colour;
        Tag = tag;
        Scale = 1f;
        // With no texture yet, every anchor resolves to zero here; SetTexture reruns this.
        UpdateOriginPosition();
    }

    /// <summary>
    /// Standard field on the Game clock, with the caller's depth, draw flag and colour.
    /// </summary>
    internal Sprite(pTexture texture, Anchor origin, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(texture, SpriteType.Standard, origin, Origin2.Game, position, depth, alwaysDraw, colour, null)
    {
    }

    /// <summary>
    /// Same as above with a TopLeft anchor.
    /// </summary>
    internal Sprite(pTexture texture, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(texture, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, position, depth, alwaysDraw, colour, null)
    {
    }

    /// <summary>
    /// Standard field, Game clock, depth 1, always drawn, white.
    /// </summary>
    internal Sprite(pTexture texture, Anchor origin, Vector2 position)
        : this(texture, SpriteType.Standard, origin, Origin2.Game, position, 1f, true, Color.White, null)
    {
    }

    /// <summary>
    /// Raw texture pixels, zero without a texture; TextureWidth uses the display size instead.
    /// </summary>
    internal int Width
    {
        get { return Texture != null ? Texture.Width : 0; }
    }

    internal int Height
    {
        get { return Texture != null ? Texture.Height : 0; }
    }

    /// <summary>
    /// The texture's size unless set by an owner that fills the texture itself (ManualTexture).
    /// </summary>
    internal float TextureWidth
    {
        // A positive stored value overrides; zero or less falls back to the texture's display
        // width, or zero without a texture.
        get { return textureWidth > 0 ? textureWidth : Texture != null ? Texture.DisplayWidth : 0; }
        set { textureWidth = value; }
    }

    internal float TextureHeight
    {
        get { return textureHeight > 0 ? textureHeight : Texture != null ? Texture.DisplayHeight : 0; }
        set { textureHeight = value; }
    }

    private float textureWidth, textureHeight;
    /// <summary>
    /// When set, the texture is stretched to this size in texture pixels.
    /// </summary>
    internal float DisplayWidth, DisplayHeight;
    internal bool ManualTexture;

    /// <summary>
    /// Origin, scale and draw all read the texture through this method, so an override changes what
    /// each of them sees.
    /// </summary>
    internal virtual pTexture GetTexture()
    {
        return Texture;
    }

    /// <summary>
    /// Recomputes the anchor point, because centre, right and bottom anchors depend on the new
    /// texture's size.
    /// </summary>
    internal void SetTexture(pTexture texture)
    {
        Texture = texture;
        UpdateOriginPosition();
    }

    internal void SetFlipVertical(bool flip)
    {
        flipVertical = flip;
    }

    internal bool IsFlippedVertical()
    {
        return flipVertical;
    }

    internal void SetAdditive(bool additive)
    {
        Additive = additive;
    }

    internal bool Visible
    {
        get { return !invisible; }
        set { invisible = !value; }
    }

    /// <summary>
    /// Shows or hides the sprite at once; alwaysDraw keeps it in its manager while hidden.
    /// </summary>
    internal void SetVisibleState(bool visible, bool alwaysDraw)
    {
        // Drops pending fades, which would otherwise drive Opacity again after it is set below.
        Transformations.RemoveAll(t => t.Type == TransformType.Fade);
        Opacity = visible ? 1f : 0f;
        IsStatic = alwaysDraw;
    }

    internal void SetAlwaysDraw(bool alwaysDraw)
    {
        IsStatic = alwaysDraw;
    }

    /// <summary>
    /// Only toggles IsClickable; handlers stay attached.
    /// </summary>
    internal void SetActive(bool active)
    {
        IsClickable = active;
    }

    /// <summary>
    /// Recomputes the origin point in texture pixels from the Origin anchor.
    /// </summary>
    internal void UpdateOriginPosition()
    {
        // Custom keeps whatever OriginPosition the caller assigned.
        if (Origin == Anchor.Custom)
            return;
        Vector2 size = GetSourceSize();
        OriginPosition = AnchorOffset(Origin, size);
    }

    /// <summary>
    /// Example: size (100, 40) with BottomCentre gives (50, 40).
    /// </summary>
    internal static Vector2 AnchorOffset(Anchor anchor, Vector2 size)
    {
        switch (anchor)
        {
            case Anchor.Centre: return size / 2f;
            case Anchor.CentreLeft: return new Vector2(0f, size.Y / 2f);
            case Anchor.CentreRight: return new Vector2(size.X, size.Y / 2f);
            case Anchor.TopCentre: return new Vector2(size.X / 2f, 0f);
            case Anchor.TopRight: return new Vector2(size.X, 0f);
            case Anchor.BottomLeft: return new Vector2(0f, size.Y);
            case Anchor.BottomCentre: return new Vector2(size.X / 2f, size.Y);
            case Anchor.BottomRight: return size;
        }
        // TopLeft, Custom and every anchor not listed above land here.
        return Vector2.Zero;
    }

    protected virtual Vector2 GetSourceSize()
    {
        pTexture texture = GetTexture();
        if (texture == null)
            return Vector2.Zero;
        // Example: on a 100-wide texture, DrawWidth 30 gives 30, zero or less gives 100, and 150
        // still gives 100.
        return new Vector2(DrawWidth > 0 ? Math.Min(DrawWidth, texture.Width) : texture.Width, texture.Height);
    }

    internal bool IsHovered()
    {
        return hovered;
    }

    internal void AddClickHandler(EventHandler handler)
    {
        // Adding a click handler also makes the sprite clickable; hover handlers do not.
        IsClickable = true;
        OnClick += handler;
    }

    internal void AddClickHandler(VoidDelegate handler)
    {
        IsClickable = true;
        // The wrapper is anonymous, so this handler cannot later be removed from OnClick.
        OnClick += delegate { handler(); };
    }

    internal void AddHoverHandler(EventHandler handler)
    {
        OnHover += handler;
    }

    internal void AddHoverHandler(VoidDelegate handler)
    {
        OnHover += delegate { handler(); };
    }

    internal void AddHoverLostHandler(EventHandler handler)
    {
        OnHoverLost += handler;
    }

    internal void AddUpdateHandler(EventHandler handler)
    {
        OnUpdate += handler;
    }

    /// <summary>
    /// Runs the click handlers and the one-shot click transformation.
    /// </summary>
    internal virtual void Click()
    {
        // ActiveTransform is queued forwards from the current clock time on each click, before the
        // handlers run.
        if (ActiveTransform != null)
            ApplyEffect(ActiveTransform, false);
        if (OnClick != null)
            OnClick(this, EventArgs.Empty);
    }

    internal bool HasClickHandler => OnClick != null;

    internal virtual void SetHovered(bool hovered)
    {
        // Repeated calls with the same state return here, so the effect and the events fire once
        // per change.
        if (this.hovered == hovered)
            return;
        this.hovered = hovered;
        // Played forwards on entering and reversed on leaving.
        if (HoverEffect != null)
            ApplyEffect(HoverEffect, !hovered);
        if (hovered && OnHover != null)
            OnHover(this, EventArgs.Empty);
        if (!hovered && OnHoverLost != null)
            OnHoverLost(this, EventArgs.Empty);
    }

    /// <summary>
    /// Plays an effect whose times are relative (0 = now), forwards or backwards from the
    /// current value.
    /// </summary>
    private void ApplyEffect(Transformation effect, bool reverse)
    {
        // Example: effect times 0 to 150 at ClockTime 1000 become 1000 to 1150.
        int now = ClockTime;
        Transformation t = effect.Clone();
        // Sequence -1 marks effects queued by this method; only an earlier such effect of the same
        // type is replaced, so other transformations of that type stay queued.
        Transformations.RemoveAll(x => x.Type == t.Type && x.Sequence == -1);
        t.Sequence = -1;
        t.StartTime = now + effect.StartTime;
        t.EndTime = now + effect.EndTime;
        if (reverse)
        {
            Transformation back = effect.Clone();
            // Reversing swaps the start and end values, positions and colours, so the effect runs
            // from its end state back to its start.
            t.Value = effect.EndValue; t.EndValue = effect.Value;
            t.StartPosition = effect.EndPosition; t.EndPosition = effect.StartPosition;
            t.StartColour = back.EndColour; t.EndColour = back.StartColour;
        }
        Transformations.Add(t);
    }

    internal void FadeIn(int duration, EasingType easing = EasingType.None, int delay = 0)
    {
        FadeTo(1f, duration, easing, delay);
    }

    internal void FadeIn(int duration, int delay)
    {
        FadeTo(1f, duration, EasingType.None, delay);
    }

    internal void FadeOut(int duration, EasingType easing = EasingType.None, int delay = 0)
    {
        FadeTo(0f, duration, easing, delay);
    }

    internal void FadeOut(int duration, int delay)
    {
        FadeTo(0f, duration, EasingType.None, delay);
    }

    /// <summary>
    /// Instant still queues a zero-length fade rather than setting Opacity directly.
    /// </summary>
    internal void FadeOut(bool instant) => FadeTo(0f, instant ? 0 : 200);

    internal void FadeTo(float opacity, int duration, EasingType easing = EasingType.None, int delay = 0)
    {
        // The delay shifts both ends: ClockTime 1000, delay 200 and duration 300 run from 1200 to
        // 1500.
        int now = ClockTime + delay;
        Transformations.RemoveAll(t => t.Type == TransformType.Fade);
        // The start value is the Opacity at the moment of the call, not at the delayed start.
        Transformations.Add(new Transformation(TransformType.Fade, Opacity, opacity, now, now + duration, easing));
    }

    /// <summary>
    /// Replaces pending colour transformations and starts from the current Tint.
    /// </summary>
    internal void FadeColour(Color colour, int duration, bool force = false, EasingType easing = EasingType.None)
    {
        int now = ClockTime;
        Transformations.RemoveAll(t => t.Type == TransformType.Colour);
        Transformations.Add(new Transformation(Tint, colour, now, now + duration) { Easing = easing });
    }

    /// <summary>
    /// Starts from Velocity, which Draw reads as the position; Offset is left unchanged.
    /// </summary>
    internal void MoveTo(Vector2 position, int duration, EasingType easing = EasingType.None)
    {
        int now = ClockTime;
        Transformations.RemoveAll(t => t.Type == TransformType.Movement);
        Transformations.Add(new Transformation(Velocity, position, now, now + duration, easing));
    }

    /// <summary>
    /// MemberwiseClone shares the texture, tag and current handlers; the transformation list is
    /// rebuilt from copies so the clone animates on its own.
    /// </summary>
    internal virtual Sprite Clone()
    {
        Sprite clone = (Sprite)MemberwiseClone();
        clone.Transformations = new List<Transformation>();
        foreach (Transformation t in Transformations)
            clone.Transformations.Add(t.Clone());
        return clone;
    }

    internal override void Update()
    {
        // OnUpdate handlers run after the base update each frame.
        base.Update();
        if (OnUpdate != null)
            OnUpdate(this, EventArgs.Empty);
    }

    /// <summary>
    /// Parameter transformations only switch a flag on and ignore progress; nothing here switches
    /// the flag back off.
    /// </summary>
    protected override void ApplyTransformation(Transformation t, float progress)
    {
        switch (t.Type)
        {
            case TransformType.ParameterAdditive:
                Additive = true;
                return;
            case TransformType.ParameterFlipHorizontal:
                FlipHorizontal = true;
                return;
            case TransformType.ParameterFlipVertical:
                flipVertical = true;
                return;
        }
        base.ApplyTransformation(t, progress);
    }

    /// <summary>
    /// Screen position in window pixels of a point in this sprite's field.
    /// </summary>
    internal Vector2 FieldToScreen(Vector2 position)
    {
        // The width is in field units, since it is multiplied by the ratio to get window pixels,
        // as the NativeRight case shows.
        float ratio = GameBase.Window.GetRatio();
        float width = GameBase.Window.GetWidth();
        switch (Field)
        {
            case SpriteType.Native:
            case SpriteType.NativeScreen:
            case SpriteType.Video:
                // These fields are already in window pixels.
                return position;
            case SpriteType.NativeRight:
                // X counts from the right edge in window pixels, without scaling the position.
                return new Vector2(width * ratio - position.X, position.Y);
            case SpriteType.TopRight:
            case SpriteType.Right:
            case SpriteType.StandardRight:
                // X counts leftwards from the field's right edge.
                return new Vector2(width - position.X, position.Y) * ratio;
            case SpriteType.BottomRight:
                // From the left edge and the middle of the height (the volume controls).
                return new Vector2(position.X, 240f + position.Y) * ratio;
            case SpriteType.TopCentre:
                return new Vector2(width / 2f + position.X, position.Y) * ratio;
            case SpriteType.Centre:
                return new Vector2(width / 2f + position.X, 240f + position.Y) * ratio;
            case SpriteType.BottomCentre:
                // Y counts up from the bottom of the 480-high field.
                return new Vector2(width / 2f + position.X, 480f - position.Y) * ratio;
            case SpriteType.Gamefield:
                return GameBase.Window.FieldToScreen(position);
            case SpriteType.Standard:
            case SpriteType.Storyboard:
            case SpriteType.Playfield:
                // Centres a 640-wide area: with a field width of 854, x 0 lands at 107 field units
                // times the ratio.
                return new Vector2((width - 640f) / 2f + position.X, position.Y) * ratio;
        }
        // Every other field is measured from the top-left corner.
        return position * ratio;
    }

    /// <summary>
    /// Pixels per texture pixel: textures are made at 1.6 times the 480-high field.
    /// </summary>
    internal Vector2 GetDrawScale()
    {
        // Example: a window ratio of 1.6 gives a factor of 1, so at Size 1 and Scale 1 each
        // texture pixel is one window pixel.
        float ratio = ScaleWithWindow ? GameBase.Window.GetRatio() / 1.6f : 1f;
        Vector2 scale = Size * Scale * ratio;
        pTexture texture = GetTexture();
        if (texture != null && texture.Width > 0 && texture.Height > 0 && DisplayWidth > 0 && DisplayHeight > 0)
            scale *= new Vector2(DisplayWidth / texture.Width, DisplayHeight / texture.Height);
        if (ExactSize)
        {
            Vector2 source = GetSourceSize();
            // ExactSize discards Scale and the display stretch and treats Size as the target size
            // in field units: Size.X 50 on a 100-pixel source at ratio 1.6 gives 0.8, that is 80
            // window pixels.
            scale = new Vector2(source.X > 0 ? Size.X * 1.6f / source.X : 0f, source.Y > 0 ? Size.Y * 1.6f / source.Y : 0f) * ratio;
        }
        return scale;
    }

    internal override void Draw(SpriteManager2 manager)
    {
        // Saved before the early returns because HitTest has no manager at hand.
        managerOffset = manager.ToScreenOffset();
        pTexture texture = GetTexture();
        if (texture == null && OnLoad != null)
        {
            // A sprite made without its texture loads it the first time it is drawn.
            VoidDelegate load = OnLoad;
            OnLoad = null;
            load();
            texture = GetTexture();
        }
        if (texture == null || texture.TextureGl == null || !Visible)
            return;
        // The manager's Alpha acts as an amount faded out, so 0.25 leaves 75%; the manager's
        // Opacity and Scale also multiply.
        float alpha = Opacity * manager.Opacity * manager.Scale * (1f - manager.Alpha);
        if (alpha <= 0f)
            return;
        Vector2 scale = GetDrawScale();
        // A negative scale mirrors the image; the sizes below use Math.Abs so DrawRectangle keeps
        // a positive width and height.
        if (FlipHorizontal) scale.X = -scale.X;
        if (flipVertical) scale.Y = -scale.Y;
        // DrawOffset is added in field units before the conversion; the manager offset is added
        // afterwards in window pixels.
        Vector2 position = FieldToScreen(Velocity + DrawOffset) + manager.ToScreenOffset();
        Vector2 source = GetSourceSize();
        Vector2 size = new Vector2(source.X * Math.Abs(scale.X), source.Y * Math.Abs(scale.Y));
        Vector2 origin = new Vector2(OriginPosition.X * Math.Abs(scale.X), OriginPosition.Y * Math.Abs(scale.Y));
        // Top-left is the draw position minus the scaled anchor, truncated to whole pixels.
        DrawRectangle = new Rectangle((int)(position.X - origin.X), (int)(position.Y - origin.Y), (int)size.X, (int)size.Y);
        // Example: alpha 0.5 with Tint.A 255 gives 127; the product is capped at 1 before it is
        // converted to a byte.
        Color colour = new Color(Tint.R, Tint.G, Tint.B, (byte)(Math.Min(1f, alpha * Tint.A / 255f) * 255));
        // A source rectangle is passed only when DrawWidth clips the texture.
        Rectangle? rect = DrawWidth > 0 ? new Rectangle(0, 0, (int)source.X, (int)source.Y) : (Rectangle?)null;
        // The origin is passed in unscaled texture pixels.
        manager.DrawTexture(texture.TextureGl, position, OriginPosition, colour, scale, Rotation, rect, Additive);
    }

    private Vector2 managerOffset;

    /// <summary>
    /// Whether a window point falls on this sprite as last drawn (HitboxSize overrides the size).
    /// </summary>
    internal bool HitTest(Vector2 point)
    {
        Rectangle r = DrawRectangle;
        if (HitboxSize != Vector2.Zero)
        {
            float ratio = GameBase.Window.GetRatio();
            // The hitbox is anchored the same way as the sprite but sized in field units times the
            // ratio; DrawOffset and the texture size play no part.
            Vector2 topLeft = FieldToScreen(Velocity) + managerOffset - AnchorOffset(Origin, HitboxSize * ratio);
            r = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(HitboxSize.X * ratio), (int)(HitboxSize.Y * ratio));
        }
        // The right and bottom edges are excluded.
        return point.X >= r.X && point.X < r.X + r.Width && point.Y >= r.Y && point.Y < r.Y + r.Height;
    }
}
