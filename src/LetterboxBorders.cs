/*
 * Builds four black bars at 0.94 opacity that cover everything outside a rectangle given in
 * 480-high coordinates. Depth, Name and Order are only stored.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.Graphics.Primitives;

internal sealed class LetterboxBorders
{
    internal List<Sprite> Borders;

    internal int Depth;

    internal string Name;

    internal int Order = 0;

    internal LetterboxBorders(string name, int depth, RectangleF bounds)
    {
        this.Depth = depth;
        this.Name = name;
        this.Borders = new List<Sprite>(4);
        // A rectangle with zero width or zero height leaves Borders empty.
        if (bounds.Width == 0f || bounds.Height == 0f)
        {
            return;
        }
        Sprite border = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(0f, 0f), 0.9f, false, Microsoft.Xna.Framework.Graphics.Color.Black, null);
        border.Opacity = 0.94f;
        // Left, right, top and bottom bars are placed and sized in the 480-high space and scaled by 1.6.
        border.Size = new Vector2(bounds.X, 480f) * 1.6f;
        this.Borders.Add(border);
        border = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(bounds.X + bounds.Width, 0f) * 1.6f, 0.9f, false, Microsoft.Xna.Framework.Graphics.Color.Black, null);
        border.Opacity = 0.94f;
        // The right bar runs from the rectangle's right edge to the window's GetWidth(); the other
        // bars use only the rectangle and 480.
        border.Size = new Vector2(fenvivik.GameBase.Window.GetWidth() - bounds.X - bounds.Width, 480f) * 1.6f;
        this.Borders.Add(border);
        border = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(bounds.X, 0f) * 1.6f, 0.9f, false, Microsoft.Xna.Framework.Graphics.Color.Black, null);
        border.Opacity = 0.94f;
        // Example: bounds of (64, 48, 512, 384) give a left bar 102.4 by 768, a top bar at x 102.4
        // that is 819.2 by 76.8, and a bottom bar of the same size at y 691.2.
        border.Size = new Vector2(bounds.Width, bounds.Y) * 1.6f;
        this.Borders.Add(border);
        border = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(bounds.X, bounds.Y + bounds.Height) * 1.6f, 0.9f, false, Microsoft.Xna.Framework.Graphics.Color.Black, null);
        border.Opacity = 0.94f;
        border.Size = new Vector2(bounds.Width, 480f - bounds.Y - bounds.Height) * 1.6f;
        this.Borders.Add(border);
    }
}
