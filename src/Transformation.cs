/*
 * One timed animation step for a sprite: a kind, start and end times, an easing, and start and end
 * values. An explicit layout lets the value kinds share memory. A scalar, a position and a colour
 * sit in bytes 0 to 15 for the start and 16 to 31 for the end, and a clip rectangle begins at each
 * block's offset too. So only the fields that match Type hold meaningful values. Transformations
 * sort by start time, then end time, then kind.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

[StructLayout(LayoutKind.Explicit)]
internal sealed class Transformation : IComparable<Transformation>
{
    /// <summary>
    /// Value shares its bytes with the start of StartClip, so writing one changes the other.
    /// </summary>
    [FieldOffset(0)]
    internal float Value;
    [FieldOffset(4)]
    internal Vector2 StartPosition;
    [FieldOffset(12)]
    internal Color StartColour;
    /// <summary>
    /// StartClip begins at offset 0, over Value, StartPosition and StartColour.
    /// </summary>
    [FieldOffset(0)]
    internal fenvivik.Graphics.Primitives.RectangleF StartClip;
    [FieldOffset(16)]
    internal float EndValue;
    [FieldOffset(20)]
    internal Vector2 EndPosition;
    [FieldOffset(28)]
    internal Color EndColour;
    [FieldOffset(16)]
    internal fenvivik.Graphics.Primitives.RectangleF EndClip;
    /// <summary>
    /// The timing and flag fields come after the 32 value bytes and are not overlaid.
    /// </summary>
    [FieldOffset(32)]
    internal int StartTime;
    [FieldOffset(36)]
    internal int EndTime;
    [FieldOffset(40)]
    internal int Sequence;
    [FieldOffset(44)]
    internal int Order;
    [FieldOffset(48)]
    internal int Priority;
    [FieldOffset(52)]
    internal TransformType Type;
    [FieldOffset(56)]
    internal EasingType Easing;
    [FieldOffset(60)]
    internal byte Flags;
    [FieldOffset(61)]
    internal bool IsLooped;
    [FieldOffset(62)]
    internal bool IsReversed;

    /// <summary>
    /// Leaves every field zero: start and end time 0, and Type and Easing at their zero values.
    /// </summary>
    internal Transformation()
    {
    }

    internal Transformation(TransformType type, float startValue, float endValue, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = type;
        // Writing Value and EndValue also changes the overlaid position, colour and clip bytes.
        Value = startValue;
        EndValue = endValue;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(Vector2 startPosition, Vector2 endPosition, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = TransformType.Movement;
        StartPosition = startPosition;
        EndPosition = endPosition;
        Easing = easing;
        StartTime = startTime;
        EndTime = endTime;
    }

    internal Transformation(TransformType type, Vector2 startPosition, Vector2 endPosition, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = type;
        StartPosition = startPosition;
        EndPosition = endPosition;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    internal Transformation(Color startColour, Color endColour, int startTime, int endTime)
    {
        // Colour steps take no easing argument, so Easing keeps its default.
        Type = TransformType.Colour;
        StartColour = startColour;
        EndColour = endColour;
        StartTime = startTime;
        EndTime = endTime;
    }

    internal Transformation(fenvivik.Graphics.Primitives.RectangleF startClip, fenvivik.Graphics.Primitives.RectangleF endClip, int startTime, int endTime, EasingType easing = EasingType.None)
    {
        Type = TransformType.ClipRectangle;
        StartClip = startClip;
        EndClip = endClip;
        StartTime = startTime;
        EndTime = endTime;
        Easing = easing;
    }

    public int CompareTo(Transformation other)
    {
        // Ties on start time are broken by end time, then by Type's enum order; steps equal in all
        // three compare as 0 even when their values differ.
        int result = StartTime.CompareTo(other.StartTime);
        if (result != 0)
            return result;

        result = EndTime.CompareTo(other.EndTime);
        if (result != 0)
            return result;

        return Type.CompareTo(other.Type);
    }

    public override string ToString()
    {
        // Movement, colour and clip steps print their matching fields; every other kind prints
        // Value and EndValue, all with one format string.
        switch (Type)
        {
            case TransformType.Movement:
                return string.Format(StringTable.Lookup(1402563791), StartTime, EndTime, Type, StartPosition, EndPosition);
            case TransformType.Colour:
                return string.Format(StringTable.Lookup(1402563791), StartTime, EndTime, Type, StartColour, EndColour);
            case TransformType.ClipRectangle:
                return string.Format(StringTable.Lookup(1402563791), StartTime, EndTime, Type, StartClip, EndClip);
        }

        return string.Format(StringTable.Lookup(1402563791), StartTime, EndTime, Type, Value, EndValue);
    }

    internal Transformation Clone()
    {
        // Every field is a value type, so the copy can be changed without affecting the original.
        return (Transformation)MemberwiseClone();
    }

    internal int Duration()
    {
        // Negative when EndTime is before StartTime.
        return EndTime - StartTime;
    }

    internal bool IsColourPoint
    {
        get { return Type == TransformType.Colour; }
    }

    /// <summary>
    /// Maps linear progress 0..1 through the easing curve; 0 and 1 stay fixed.
    /// </summary>
    internal static float Ease(EasingType easing, float p)
    {
        switch (easing)
        {
            case EasingType.In:
                // Example: 0.5 becomes 0.25.
                return p * p;
            case EasingType.Out:
                // Example: 0.5 becomes 0.75.
                return p * (2f - p);
            case EasingType.OutQuint:
                float q = 1f - p;
                // Example: 0.5 gives 1 minus 0.5 to the fifth power, which is 0.96875.
                return 1f - q * q * q * q * q;
            case EasingType.OutBack:
                float r = p - 1f;
                // Overshoots past 1: at p = 0.8, r = -0.2, giving 0.04 × (-0.540316 + 1.70158) +
                // 1, about 1.0465.
                return r * r * (2.70158f * r + 1.70158f) + 1f;
        }
        // Any other easing, None included, passes p through unchanged.
        return p;
    }
}
