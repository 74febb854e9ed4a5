/*
 * A path segment with a tint (white unless one is given) whose length is the straight distance
 * between Start and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class ColoredQuad : PathSegment
{
    internal Color Tint = Color.White;

    internal ColoredQuad(Vector2 start, Vector2 end, Color tint) : base(start, end)
    {
        Tint = tint;
    }

    internal float GetLength()
    {
        return Vector2.Distance(Start, End);
    }
}
