/*
 * Base drawable whose visual state (opacity, scale, rotation, position, size and tint) is driven
 * by a list of timed Transformations. Update reads the clock that the Layer selects, picks one
 * transformation per type slot, eases its progress and writes the result through
 * ApplyTransformation, which subclasses may extend; drawing is left to subclasses. IsExpired
 * reports when a non-static drawable has run out of transformations while faded out. CompareTo
 * orders drawables by the start time of their first transformation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Renderers;

internal partial class Drawable2 : IDisposable, System.IComparable<Drawable2>
{
    internal Origin2 Layer;
    internal float Depth;
    internal List<ModifierEffect> Modifiers;
    /// <summary>
    /// Static drawables start fully opaque, never expire, and are not shown or hidden by the span
    /// of their transformations.
    /// </summary>
    internal bool IsStatic;
    internal Color Tint;
    internal Vector2 Offset;
    internal object Parent;
    internal int Variant;
    internal bool IsClickable;
    internal bool IsHidden;
    internal Transformation ActiveTransform;
    private EventHandler clickHandler;
    internal float Rotation;
    internal float Scale;
    internal float Opacity;
    /// <summary>
    /// Movement transformations write a position into this field.
    /// </summary>
    internal Vector2 Velocity;
    internal bool IsLoopable;
    private Rectangle? cachedRectangle;
    private RectangleF? cachedBounds;
    internal int ZOrder;
    protected bool IsAnimated;
    protected bool IsHittable;
    internal bool IsSelected;

    internal List<Transformation> Transformations = new List<Transformation>();
    /// <summary>
    /// When set, Update drops transformations that have ended and are not looped, once their final
    /// value has been applied.
    /// </summary>
    internal bool RemoveCompletedTransforms;
    internal Vector2 Size = Vector2.One;
    internal BlurType Blur = BlurType.Gaussian;

    public Drawable2(bool isStatic = true)
    {
        // Non-static drawables start at opacity 0 and stay hidden until Update applies a fade or
        // the span rule.
        IsStatic = isStatic;
        if (isStatic)
            Opacity = 1f;
    }

    public int CompareTo(Drawable2 other)
    {
        // Both drawables need at least one transformation; the list indexer throws on an empty
        // list.
        return Transformations[0].StartTime.CompareTo(other.Transformations[0].StartTime);
    }

    ~Drawable2()
    {
        // The finalizer passes true; the explicit Dispose suppresses finalization and passes
        // false.
        Dispose(true);
    }

    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(false);
    }

    protected virtual void Dispose(bool isFinalizing)
    {
    }

    /// <summary>
    /// Current time of the clock this drawable runs on.
    /// </summary>
    internal int ClockTime => OnSongClock ? TimingHelper.CurrentTime : fenvivik.GameBase.Time;

    /// <summary>
    /// Whether this drawable runs on the song's clock, which goes back when the song seeks.
    /// </summary>
    internal bool OnSongClock => Layer == Origin2.Audio || Layer == Origin2.Gameplay || Layer == Origin2.Repeat;

    /// <summary>
    /// True once every transformation has ended with the drawable faded out, so a non-static
    /// drawable can be dropped.
    /// </summary>
    internal bool IsExpired
    {
        get
        {
            // Any remaining opacity, or an empty list, keeps the drawable alive.
            if (IsStatic || Transformations.Count == 0 || Opacity > 0f)
                return false;
            int now = ClockTime;
            foreach (Transformation t in Transformations)
                if (t.EndTime >= now || t.IsLooped)
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Applies the transformations at the current clock time: per type the one started last wins,
    /// and before any has started the earliest one gives its start value.
    /// </summary>
    internal virtual void Update()
    {
        int count = Transformations.Count;
        if (count == 0)
            return;
        int now = ClockTime;
        // One slot per highest flag bit of the type (see TypeSlot), sixteen slots in all.
        Transformation[] current = new Transformation[16];
        bool faded = false;
        int first = int.MaxValue, last = int.MinValue;
        for (int i = 0; i < count; i++)
        {
            Transformation t = Transformations[i];
            faded |= t.Type == TransformType.Fade;
            first = Math.Min(first, t.StartTime);
            // A looped transformation pushes the visible span out to the end of time.
            last = Math.Max(last, t.IsLooped ? int.MaxValue : t.EndTime);
            int slot = TypeSlot(t.Type);
            Transformation best = current[slot];
            bool started = t.StartTime <= now;
            // With fades starting at 100 and 300 and now = 200, the one at 100 wins. At now = 50
            // neither has started, so the earlier one (100) wins and gives progress 0, which is
            // its start value.
            if (best == null)
                current[slot] = t;
            else if (started && (best.StartTime > now || t.StartTime >= best.StartTime))
                current[slot] = t;
            else if (!started && best.StartTime > now && t.StartTime < best.StartTime)
                current[slot] = t;
        }
        foreach (Transformation t in current)
        {
            if (t == null)
                continue;
            int time = now;
            if (t.IsLooped && t.EndTime > t.StartTime && now > t.EndTime)
                time = t.StartTime + (now - t.StartTime) % (t.EndTime - t.StartTime);
            // A zero-length transformation jumps: progress is 0 before its start and 1 from its
            // start on. Otherwise progress is clamped to 0..1.
            float progress = t.EndTime <= t.StartTime ? (time >= t.StartTime ? 1f : 0f) : Math.Max(0f, Math.Min(1f, (float)(time - t.StartTime) / (t.EndTime - t.StartTime)));
            // Additive and flip types take effect only inside their window; outside it they are
            // skipped rather than clamped.
            if ((t.Type & (TransformType.ParameterAdditive | TransformType.ParameterFlipHorizontal | TransformType.ParameterFlipVertical)) != 0 && (time < t.StartTime || (time > t.EndTime && t.EndTime > t.StartTime)))
                continue;
            ApplyTransformation(t, Transformation.Ease(t.Easing, progress));
        }
        // A non-static drawable that never fades shows for the span of its transformations.
        if (!IsStatic && !faded)
            Opacity = now >= first && now <= last ? 1f : 0f;
        // Ended transformations have given their last value; dropped when asked.
        if (RemoveCompletedTransforms)
            Transformations.RemoveAll(t => !t.IsLooped && t.EndTime < now);
    }

    /// <summary>
    /// Returns the index of the highest set bit: 1 gives 0, 8 gives 3, 12 gives 3, and 0 also gives
    /// 0.
    /// </summary>
    private static int TypeSlot(TransformType type)
    {
        int slot = 0;
        for (int v = (int)type; v > 1; v >>= 1)
            slot++;
        return slot;
    }

    protected virtual void ApplyTransformation(Transformation t, float progress)
    {
        switch (t.Type)
        {
            case TransformType.Fade:
                // Each scalar case is a linear blend from Value to EndValue by the eased progress.
                Opacity = t.Value + (t.EndValue - t.Value) * progress;
                break;
            case TransformType.Scale:
                Scale = t.Value + (t.EndValue - t.Value) * progress;
                break;
            case TransformType.Rotation:
                Rotation = t.Value + (t.EndValue - t.Value) * progress;
                break;
            case TransformType.Movement:
                Velocity = t.StartPosition + (t.EndPosition - t.StartPosition) * progress;
                break;
            case TransformType.MovementX:
                Velocity.X = t.Value + (t.EndValue - t.Value) * progress;
                break;
            case TransformType.MovementY:
                Velocity.Y = t.Value + (t.EndValue - t.Value) * progress;
                break;
            case TransformType.VectorScale:
                Size = t.StartPosition + (t.EndPosition - t.StartPosition) * progress;
                break;
            case TransformType.Colour:
                Color a = t.StartColour, b = t.EndColour;
                // Each channel is blended and truncated to a byte. The current alpha is kept, so
                // only fades change transparency.
                Tint = new Color((byte)(a.R + (b.R - a.R) * progress), (byte)(a.G + (b.G - a.G) * progress), (byte)(a.B + (b.B - a.B) * progress), Tint.A);
                break;
        }
    }

    internal virtual void Draw(SpriteManager2 manager)
    {
    }
}
