/*
 * Turns a score's cursor path into coloured line segments inside Bounds. The path is thinned to at
 * most 100 points, and X is stretched so the first and last points span the bounds width. Y is
 * read as a 0 to 1 value and flipped so that 1 sits at the top. Each segment takes its colour from
 * its end point, and its length is added to totalLength.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Primitives;

sealed class CurveGraph : Drawable2
{
    #region Fields

    private int standardDeviation;

    private int average;

    private double totalLength;

    internal RectangleF Bounds;

    private System.Collections.Generic.List<ColoredQuad> lines = new System.Collections.Generic.List<ColoredQuad>();

    private System.Collections.Generic.List<PathSegment> points = new System.Collections.Generic.List<PathSegment>();

    private Score score;

    private Vector2 position;

    #endregion

    #region Constructors

    internal CurveGraph(int avg, int stdDev, Score dataFragment, RectangleF bounds)
        : base(true)
    {
        Depth = 0.85f;

        this.score = dataFragment;
        average = avg;
        standardDeviation = stdDev;
        Bounds = bounds;

        if (dataFragment.CursorPath != null && dataFragment.CursorPath.Count > 0)
        {
            Vector2[] packets;
            float minX = dataFragment.CursorPath[0].X;
            float maxX = dataFragment.CursorPath[dataFragment.CursorPath.Count - 1].X;
            float scaleX = bounds.Width / (maxX - minX);

            System.Collections.Generic.List<Vector2> pos = new System.Collections.Generic.List<Vector2>();
            pos.AddRange(dataFragment.CursorPath);

            // Each pass drops every second point, counting from the last, so 250 points become 125
            // and then 62.
            while (pos.Count > 100)
            {
                for (int i = pos.Count - 1; i >= 0 && i < pos.Count; i -= 2)
                {
                    pos.RemoveAt(i);
                }
            }

            packets = pos.ToArray();

            for (int i = 0; i < packets.Length; i++)
            {
                packets[i].X = fenvivik.GameBase.Window.GetRatio() * ((packets[i].X - minX) * scaleX + bounds.X);
                // Read before Y is replaced. A value above 0.5 colours the segment ending here
                // YellowGreen; otherwise it is Red.
                bool good = packets[i].Y > 0.5;
                // A Y of 0.8 lands 0.2 of the height below bounds.Y. Both axes are multiplied by
                // the window ratio.
                packets[i].Y = fenvivik.GameBase.Window.GetRatio() * ((1 - packets[i].Y) * bounds.Height + bounds.Y);

                if (i > 0)
                {
                    ColoredQuad l = new ColoredQuad(packets[i - 1], packets[i], good ? Color.YellowGreen : Color.Red);
                    lines.Add(l);
                    totalLength += l.GetLength();
                }
            }
        }
    }

    #endregion
}
