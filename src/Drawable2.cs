using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Renderers;

internal partial class Drawable2 : IDisposable, System.IComparable<Drawable2>
{
    internal Origin2 Layer;
    internal float Alpha;
    internal List<ModifierEffect> Modifiers;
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
    internal Vector2 Velocity;
    internal bool IsLoopable;
    private Rectangle? cachedRectangle;
    private RectangleF? cachedBounds;
    internal int ZOrder;
    protected bool IsAnimated;
    protected bool IsHittable;
    internal bool IsSelected;

    internal List<Transformation> Transformations = new List<Transformation>();
    internal Vector2 Size = Vector2.One;
    internal BlurType Blur = BlurType.Gaussian;

    /// <summary>
    /// Only static drawables start fully opaque; non-static ones keep opacity 0 until changed.
    /// </summary>
    public Drawable2(bool isStatic = true)
    {
        IsStatic = isStatic;
        if (isStatic)
            Opacity = 1f;
    }

    /// <summary>
    /// Orders by the start time of the first transformation. Both drawables must have at least one
    /// transformation or this throws.
    /// </summary>
    public int CompareTo(Drawable2 other)
    {
        return Transformations[0].StartTime.CompareTo(other.Transformations[0].StartTime);
    }

    /// <summary>
    /// The finalizer passes true while the public Dispose passes false. Overrides of Dispose(bool)
    /// must follow this inverted meaning.
    /// </summary>
    ~Drawable2()
    {
        Dispose(true);
    }

    public virtual void Dispose()
    {
        // Once disposed explicitly, the finalizer does not run a second time.
        GC.SuppressFinalize(this);
        Dispose(false);
    }
}
