using System;
using Microsoft.Xna.Framework;

/// <summary>
/// Small maths helpers: clamping, interpolation and regular-polygon geometry.
/// </summary>
internal static class FactorialTable
{
    internal static int Clamp(int value, int min, int max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    internal static float Clamp(float value, float min, float max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    internal static double Clamp(double value, double min, double max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    /// <summary>
    /// Linear interpolation from start to end as time goes from 0 to duration.
    /// </summary>
    internal static float Interpolate(float time, float start, float end, float duration)
    {
        return start + (end - start) * (time / duration);
    }

    /// <summary>
    /// Degrees to radians.
    /// </summary>
    internal static float ToRadians(float degrees)
    {
        return degrees * (float)Math.PI / 180f;
    }

    internal static double ClampToRange(double value, int min, int max)
    {
        return Clamp(value, min, max);
    }

    /// <summary>
    /// Circumradius of a regular polygon with the given side length.
    /// </summary>
    internal static double CircumradiusFromSide(double side, int vertices)
    {
        return side / (2 * Math.Sin(Math.PI / vertices));
    }

    /// <summary>
    /// Side length of a regular polygon with the given circumradius.
    /// </summary>
    internal static double SideFromCircumradius(double radius, int vertices)
    {
        return 2 * radius * Math.Sin(Math.PI / vertices);
    }

    /// <summary>
    /// Vertex index of a regular polygon around centre, starting at angle.
    /// </summary>
    internal static Vector2 PolygonVertex(double radius, int vertices, Vector2 centre, float angle, int index)
    {
        double a = angle + 2 * Math.PI * index / vertices;
        return centre + new Vector2((float)(radius * Math.Cos(a)), (float)(radius * Math.Sin(a)));
    }

    /// <summary>
    /// Intersection of the lines through two segments (the first segment's start if parallel).
    /// </summary>
    internal static Vector2 LineIntersection(PathSegment a, PathSegment b)
    {
        Vector2 r = a.End - a.Start, s = b.End - b.Start;
        float cross = r.X * s.Y - r.Y * s.X;
        if (cross == 0f)
            return a.Start;
        float t = ((b.Start.X - a.Start.X) * s.Y - (b.Start.Y - a.Start.Y) * s.X) / cross;
        return a.Start + r * t;
    }
}
