using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Gives a native control a window theme (uxtheme); where the platform has none the control keeps its look.
/// </summary>
internal static class ControlStyleHelper
{
    [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
    private static extern int SetWindowTheme(IntPtr hWnd, string appName, string idList);

    internal static void ApplyStyle(Control control, string theme)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return;
        try
        {
            SetWindowTheme(control.Handle, theme, null);
        }
        catch (DllNotFoundException)
        {
        }
    }

    /// <summary>
    /// Puts the controls one under another in their parent, at the parent's width.
    /// </summary>
    internal static void Stack(Control parent, params Control[] children)
    {
        int y = parent is GroupBox ? 18 : 6;
        foreach (Control c in children)
        {
            c.Location = new System.Drawing.Point(6, y);
            c.Width = System.Math.Max(c.Width, parent.Width - 12);
            c.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            y += c.Height + 4;
        }
        parent.Controls.AddRange(children);
        if (!(parent is TabPage))
            parent.Height = System.Math.Max(parent.Height, y + 6);
    }
}
