/*
 * Segment between two points with corner and closed flags; Clone copies all four value fields into
 * an independent segment.
 */
using System;
using Microsoft.Xna.Framework;

internal class PathSegment : ICloneable
{
    internal Vector2 Start;

    internal Vector2 End;

    internal bool IsCorner;

    internal bool IsClosed;

    internal PathSegment(Vector2 start, Vector2 end)
    {
        this.Start = start;
        this.End = end;
    }

    public object Clone()
    {
        return base.MemberwiseClone();
    }
}
