/*
 * Packs rectangles row by row into one PixelTexture of fixed size and returns each rectangle as a
 * pTexture that refers to a region of it. Rows grow downward, and when a request would pass the
 * bottom edge the atlas starts over on a new texture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace fenvivik.Graphics
{
    public class TextureAtlas
    {
        PixelTexture textureAtlas;
        List<Rectangle> rects = new List<Rectangle>();
        int width;
        int height;
        int currentOffset;

        public TextureAtlas(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void Reset()
        {
            rects.Clear();
            currentOffset = 0;
            textureAtlas = new PixelTexture(width, height);
        }

        /// <summary>
        /// Places the new rectangle to the right of every rectangle in the current row. If it does
        /// not fit, a new row starts below the tallest rectangle in that row and the search runs
        /// again.
        /// </summary>
        Point search(int width, int height)
        {
            var pos = new Point(0, currentOffset);

            //Too tall?
            if (currentOffset + height > this.height)
            {
                // Reset makes a new texture, so regions handed out earlier still refer to the old
                // texture.
                Reset();
                return new Point(0, 0);
            }

            //Check if there is enough space for this.
            int rowStart = currentOffset;
            foreach (var r in rects)
            {
                //Skyline Bottom Left search
                pos.X = Math.Max(pos.X, r.Right + 1);
                rowStart = Math.Max(rowStart, r.Bottom);
            }
            //Not enough space left in this row? Start over
            if (pos.X + width > this.width)
            {
                currentOffset = rowStart + 1;
                rects.Clear();
                return search(width, height);
            }

            return pos;
        }


        public pTexture Add(int width, int height)
        {
            // The lock makes concurrent Add calls take turns, so the row state and the texture
            // stay consistent between the search and the region that is returned.
            lock (this)
            {
                //First use? Then get started!
                if (textureAtlas == null)
                {
                    Reset();
                }

                var pos = search(width, height);
                var rect = new Rectangle(pos.X, pos.Y, width, height);
                rects.Add(rect);

                return new pTexture(new TextureRegion(rect, textureAtlas), this);
            }
        }
    }
}
