using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// A Windows Forms panel that clears its background to full transparency when BackColor has any
/// transparency. When clickThrough is set, it answers the WM_NCHITTEST hit test with HTTRANSPARENT,
/// so mouse input goes to the window beneath.
/// </summary>
internal sealed class ClickThroughPanel : Panel
{
    private const int WM_NCHITTEST = 0x84;
    private const int HTTRANSPARENT = -1;

    private bool clickThrough;

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if (BackColor.A < 255)
        {
            Graphics g = e.Graphics;
            g.CompositingMode = CompositingMode.SourceCopy;
            g.Clear(Color.FromArgb(0, 0, 0, 0));
            return;
        }

        base.OnPaintBackground(e);
    }

    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);

        if (m.Msg == WM_NCHITTEST && clickThrough)
            m.Result = new IntPtr(HTTRANSPARENT);
    }
}
