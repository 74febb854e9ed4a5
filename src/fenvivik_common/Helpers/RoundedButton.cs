/*
 * Draws a borderless flat button clipped to a rounded rectangle. The shape is rebuilt from the
 * current size on every resize, so it always matches the button's bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// A flat button with rounded corners, filled with its BackColor (the editor's colour swatches).
    /// </summary>
    public class RoundedButton : Button
    {
        public int Radius = 6;

        public RoundedButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            using (GraphicsPath path = new GraphicsPath())
            {
                // d is the corner diameter, capped by the shorter side and at least 1. With Radius
                // 6, a 40×20 button gets d = 12 and a 10×8 button gets d = 8.
                int d = Math.Max(1, Math.Min(Radius * 2, Math.Min(Width, Height)));
                path.AddArc(0, 0, d, d, 180, 90);
                path.AddArc(Width - d, 0, d, d, 270, 90);
                path.AddArc(Width - d, Height - d, d, d, 0, 90);
                path.AddArc(0, Height - d, d, d, 90, 90);
                path.CloseFigure();
                // The region clips both painting and clicks to the rounded shape.
                Region = new Region(path);
            }
        }
    }
}
