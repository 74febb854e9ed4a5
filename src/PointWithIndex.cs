/*
 * Pairs a position with an integer index, which defaults to 0.
 */
using Microsoft.Xna.Framework;

internal sealed class PointWithIndex
{
    public Vector2 position;
    public int index;
    public PointWithIndex(Vector2 position, int index = 0)
    {
        this.position = position;
        this.index = index;
    }
}
