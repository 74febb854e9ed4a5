/*
 * Base window that picks a system UI font, reapplies fonts across all nested child controls on
 * load, and can place itself relative to the mouse cursor. On load, a control whose font name is
 * one of five recognised names takes the form's font name, other names are kept, and size and
 * style always stay the control's own. Cross-thread calls go through an Invoke overload that waits
 * for a window handle and swallows failures. WndProc forwards hit-test and composition-change
 * messages to handlers registered through the Add and Remove methods, and a hit-test handler can
 * replace the result.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using fenvivik;
using System.Windows.Forms.Layout;

namespace fenvivik_common.Helpers
{
    public class pForm : FadeForm
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Point p);

        /// <summary>
        /// Win32 message that turns a window's redrawing off (wParam false) or on (wParam true).
        /// </summary>
        private const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Filled by the Font getter on first read; later reads return this same instance.
        /// </summary>
        private Font font;
        /// <summary>
        /// Multicast handler lists that WndProc invokes, null while nothing is registered.
        /// </summary>
        private EventHandler<ClickEventArgs> hitTest;
        private EventHandler compositionChanged;

        public pForm()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            // Fonts are adjusted before base.OnLoad, so Load handlers already see the adjusted
            // fonts.
            VerifyFonts();
            if (FenvivikMain.HasLegacyExport())
                Opacity = 1;
            base.OnLoad(e);
        }

        private void VerifyFonts()
        {
            Font currentFont = Font;
            VerifyFontsInControls(currentFont, this);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (Parent != null || Owner != null)
                CenterToParent(); //for some reason we need this to properly center on our forms.
        }

        protected void BringToFrontEx()
        {
            if (FenvivikMain.HasLegacyExport()) return;

            // Goes through this class's Invoke, which may return without running the delegate if
            // the form is disposed or the call fails.
            Invoke(new MethodInvoker(BringToFrontThreadSafe));
        }

        private void VerifyFontsInControls(Font currentFont, Control container)
        {
            // The 5-point size is only an intermediate value, replaced on the following lines for
            // each control.
            Font scaledFont = new Font(currentFont.Name, 5, currentFont.Style, GraphicsUnit.Point);
            foreach (Control c in container.Controls)
            {
                Font font = c.Font;
                // A recognised name is swapped for the form's font name and any other name is
                // kept, so custom fonts survive.
                string fontName = ValidFont(font.Name) ? currentFont.Name : font.Name;
                c.Font = scaledFont;
                // The final font takes size, style and unit from the control's original font; only
                // the name may differ.
                c.Font = new Font(fontName, font.Size, font.Style, font.Unit);
                // Recursing with the form's font as reference reaches controls at any depth.
                VerifyFontsInControls(currentFont, c);
            }
        }

        /// <summary>
        /// Because the parameter is a MethodInvoker, calls passing a MethodInvoker bind here rather
        /// than to Control.Invoke(Delegate).
        /// </summary>
        public void Invoke(MethodInvoker method)
        {
            // Waits up to 50 × 100 ms, about 5 seconds, for the handle; after that it still tries,
            // and the catch absorbs any failure.
            int retries = 50;

            while (!IsHandleCreated && retries-- > 0) System.Threading.Thread.Sleep(100);

            // A disposed form returns here and does not run the delegate.
            if (IsDisposed) return;

            try
            {
                // Control.Invoke blocks until the delegate has run on the UI thread.
                base.Invoke(method);
            }
            catch
            {
                //may fail if our window handle wasn't created yet. 
            }
        }

        /// <summary>
        /// Windows major versions below 6 get the dialog font at 8 pt and later ones get the
        /// message-box font at 9 pt. If either lookup throws, the base font's name is used at 8 pt.
        /// Assigning Font writes base.Font, but once a value is cached, reads keep returning that
        /// cached font.
        /// </summary>
        public override Font Font
        {
            get
            {
                try
                {
                    if (font != null)
                        return font;

                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        Font f = SystemFonts.DialogFont;
                        font = new Font(f.Name, 8, f.Style, GraphicsUnit.Point);
                    }
                    else
                    {
                        Font f = SystemFonts.MessageBoxFont;
                        font = new Font(f.Name, 9, f.Style, GraphicsUnit.Point);
                    }
                }
                catch
                {
                    Font f = base.Font;
                    font = new Font(f.Name, 8, f.Style, GraphicsUnit.Point);
                }

                return font;
            }
            set { base.Font = value; }
        }

        private bool ValidFont(string fontName)
        {
            // Lower-cases with the invariant culture, so matching ignores case; any name outside
            // the five listed returns false.
            fontName = fontName.ToLowerInvariant();
            if (fontName == "ms shell dlg 2") return true;
            if (fontName == "segoe ui") return true;
            if (fontName == "microsoft sans serif") return true;
            if (fontName == "tahoma") return true;
            if (fontName == "times new roman") return true;
            return false;
        }

        internal void ShowAt(Anchor position)
        {
            SetWindowPosition(position);
            Show();
        }

        internal void ShowAt(Anchor position, IWin32Window parent)
        {
            SetWindowPosition(position);
            Show(parent);
        }

        /// <summary>
        /// Horizontal and vertical placement are chosen separately. Left, Centre and Right put the
        /// left edge at the cursor, half a width before it, or a full width before it, and Top,
        /// Centre and Bottom do the same with height. For example, BottomRight with a 200×100 form
        /// and the cursor at (500, 400) gives Left 300 and Top 300. Custom matches no branch and
        /// leaves the position as it was.
        /// </summary>
        private void SetWindowPosition(Anchor position)
        {
            Point cursor = GetCursorPosition();

            if (position == global::Anchor.TopLeft
                || position == global::Anchor.CentreLeft
                || position == global::Anchor.BottomLeft)
            { Left = cursor.X; }
            else if (position == global::Anchor.Centre
                || position == global::Anchor.BottomCentre
                || position == global::Anchor.TopCentre)
            { Left = cursor.X - Width / 2; }
            else if (position == global::Anchor.TopRight
                || position == global::Anchor.CentreRight
                || position == global::Anchor.BottomRight)
            { Left = cursor.X - Width; }

            if (position == global::Anchor.TopLeft
                || position == global::Anchor.TopRight
                || position == global::Anchor.TopCentre)
            { Top = cursor.Y; }
            else if (position == global::Anchor.Centre
                || position == global::Anchor.CentreLeft
                || position == global::Anchor.CentreRight)
            { Top = cursor.Y - Height / 2; }
            else if (position == global::Anchor.BottomCentre
                || position == global::Anchor.BottomLeft
                || position == global::Anchor.BottomRight)
            { Top = cursor.Y - Height; }
        }

        private static Point GetCursorPosition()
        {
            Point p = new Point();
            // A failed Win32 call throws InvalidOperationException rather than returning a default
            // point.
            if (!GetCursorPos(ref p))
                throw new InvalidOperationException();
            return p;
        }

        /// <summary>
        /// Turns off repainting until ResumeRedraw is called on the same control, so the two are
        /// used as a pair.
        /// </summary>
        internal static void SuspendRedraw(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, false, 0);
        }

        internal static void ResumeRedraw(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, true, 0);
            // Refresh repaints at once, since changes made while redraw was off were not drawn.
            control.Refresh();
        }

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int uMsg, bool wParam, Int32 lParam);

        private void BringToFrontThreadSafe()
        {
            // Restores a minimised window first so that Activate brings up a visible window.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            Activate();
        }

        protected override void WndProc(ref Message m)
        {
            // Default handling runs first, so for a hit test m.Result already holds the default
            // code when the handler sees it.
            base.WndProc(ref m);

            switch (m.Msg)
            {
                // This is WM_NCHITTEST. lParam packs screen x in the low 16 bits and y in the high
                // 16 bits, and the short cast and arithmetic shift keep negative coordinates
                // negative.
                case 0x84:
                    if (hitTest != null)
                    {
                        int lparam = (int)m.LParam;
                        ClickEventArgs e = new ClickEventArgs((DialogAction)(int)m.Result, new Point((short)(lparam & 0xFFFF), lparam >> 16));
                        hitTest(this, e);
                        // The handler's HitResult replaces the default result produced by
                        // base.WndProc.
                        m.Result = (IntPtr)(int)e.HitResult;
                    }

                    break;
                // This is WM_DWMCOMPOSITIONCHANGED, forwarded with empty event arguments.
                case 0x031E:
                    if (compositionChanged != null)
                        compositionChanged(this, EventArgs.Empty);

                    break;
            }
        }

        /// <summary>
        /// Each Add appends one invocation and each Remove takes off one matching handler, so a
        /// handler added twice runs twice.
        /// </summary>
        internal void AddHitTestHandler(EventHandler<ClickEventArgs> handler)
        {
            hitTest += handler;
        }

        internal void RemoveHitTestHandler(EventHandler<ClickEventArgs> handler)
        {
            hitTest -= handler;
        }

        internal void AddCompositionChangedHandler(EventHandler handler)
        {
            compositionChanged += handler;
        }

        internal void RemoveCompositionChangedHandler(EventHandler handler)
        {
            compositionChanged -= handler;
        }
    }
}
