using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// A form that fades in when it loads and fades out before it closes.
    /// </summary>
    public class FadeForm : Form
    {
        private const double fadeStep = 0.1;

        private readonly Timer fadeTimer = new Timer { Interval = 15 };
        private bool fadingOut;
        private bool fadeOutDone;
        private DialogResult closeResult;

        public FadeForm()
        {
            Opacity = 0;
            fadeTimer.Tick += FadeTick;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Opacity < 1)
                fadeTimer.Start();
        }

        /// <summary>
        /// The first close request is held back until the form has faded out.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel || fadeOutDone || !Visible || Opacity <= 0)
                return;

            e.Cancel = true;
            if (fadingOut)
                return;

            // A dialog result set from another thread closes the form on that thread; the fade
            // runs on the form's own thread, and ends with the same result.
            fadingOut = true;
            closeResult = DialogResult;
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)fadeTimer.Start);
            else
                fadeTimer.Start();
        }

        /// <summary>
        /// Mono raises FormClosing even for the close held back above; it is raised when the fade ends.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.Cancel && fadingOut && !fadeOutDone)
                return;
            base.OnFormClosing(e);
        }

        private void FadeTick(object sender, EventArgs e)
        {
            if (fadingOut)
            {
                Opacity = Math.Max(0, Opacity - fadeStep);
                if (Opacity > 0)
                    return;
                fadeTimer.Stop();
                fadeOutDone = true;
                if (Modal && closeResult != DialogResult.None)
                    DialogResult = closeResult;
                else
                    Close();
                return;
            }

            Opacity = Math.Min(1, Opacity + fadeStep);
            if (Opacity >= 1)
                fadeTimer.Stop();
        }

        /// <summary>
        /// The region of a rectangle with rounded corners, as CreateRoundRectRgn makes it.
        /// </summary>
        protected static Region CreateRoundedRegion(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(left, top, widthEllipse, heightEllipse, 180, 90);
                path.AddArc(right - widthEllipse, top, widthEllipse, heightEllipse, 270, 90);
                path.AddArc(right - widthEllipse, bottom - heightEllipse, widthEllipse, heightEllipse, 0, 90);
                path.AddArc(left, bottom - heightEllipse, widthEllipse, heightEllipse, 90, 90);
                path.CloseFigure();
                return new Region(path);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                fadeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
