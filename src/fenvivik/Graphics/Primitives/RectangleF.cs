/*
 * Holds a rectangle with float edges and tests whether points lie inside it.
 */
namespace fenvivik.Graphics.Primitives
{
    /// <summary>
    /// A rectangle with float edges; a negative size is kept as given.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left => X;
        public float Top => Y;
        public float Right => X + Width;
        public float Bottom => Y + Height;

        /// <summary>
        /// Left and top edges are inclusive and right and bottom edges exclusive: a 10 by 10
        /// rectangle at 0,0 contains 0,0 but not 10,5; with a negative width or height it contains
        /// nothing.
        /// </summary>
        public bool Contains(float x, float y) => x >= X && x < Right && y >= Y && y < Bottom;

        public bool Contains(Microsoft.Xna.Framework.Point p) => Contains(p.X, p.Y);

        public static readonly RectangleF Empty = new RectangleF(0f, 0f, 0f, 0f);
    }
}
