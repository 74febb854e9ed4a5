/*
 * Fades a GL control in after creation. A 10 ms WinForms timer raises Opacity from 0 toward 1 and
 * stops once it reaches 1 or the control is disposed.
 */
using System;
using fenvivik.Graphics.OpenGl;

namespace fenvivik_common.Helpers
{
    public class FadeGLControl : FenvivikGlControl
    {
        private System.Windows.Forms.Timer fadeInTimer;

        public FadeGLControl(OpenTK.Graphics.GraphicsContextFlags flags)
            : base(OpenTK.Graphics.GraphicsMode.Default, 2, 0, flags)
        {
            Opacity = 0;

            fadeInTimer = new System.Windows.Forms.Timer();
            fadeInTimer.Interval = 10;
            fadeInTimer.Tick += fadeInTimer_Tick;
            fadeInTimer.Start();
        }

        private void fadeInTimer_Tick(object? sender, EventArgs e)
        {
            if (IsDisposed || Opacity == 1)
            {
                fadeInTimer.Stop();
                return;
            }

            try
            {
                // Adds a tenth of the remaining gap, at least 0.01, capped at 1; for example 0.5
                // becomes 0.55 and 0.95 becomes 0.96.
                Opacity = Math.Min(1, Opacity + Math.Max(0.01f, (1 - Opacity) * 0.1));
            }
            catch
            {
            }
        }
    }
}
