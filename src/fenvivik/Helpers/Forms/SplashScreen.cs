using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace fenvivik.Helpers.Forms
{
    /// <summary>
    /// A borderless window showing the splash image while the game starts. It closes on CloseAll
    /// or once another window of the program is shown.
    /// </summary>
    public class SplashScreen : Form
    {
        private static readonly List<SplashScreen> open = new List<SplashScreen>();

        private readonly Timer watchTimer = new Timer { Interval = 100 };

        public SplashScreen(Bitmap bitmap)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackgroundImage = bitmap;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = bitmap.Size;
            watchTimer.Tick += WatchTick;
            lock (open)
                open.Add(this);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            watchTimer.Start();
        }

        private void WatchTick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
                if (!(form is SplashScreen) && form.Visible)
                {
                    Close();
                    return;
                }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            watchTimer.Stop();
            lock (open)
                open.Remove(this);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Closes every open splash screen, each on its own thread.
        /// </summary>
        public static void CloseAll()
        {
            SplashScreen[] screens;
            lock (open)
                screens = open.ToArray();

            foreach (SplashScreen screen in screens)
            {
                try
                {
                    if (screen.IsHandleCreated)
                        screen.BeginInvoke((MethodInvoker)screen.Close);
                    else
                        screen.Close();
                }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                watchTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
