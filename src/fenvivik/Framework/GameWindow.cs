using System.Windows.Forms;

namespace fenvivik.Framework
{
    /// <summary>
    /// The form hosting the game's GL control, which fills its client area.
    /// </summary>
    public class GameWindow : Form
    {
        internal readonly GLControl.GLControl GlControl;

        public GameWindow(GLControl.GLControl glControl)
        {
            GlControl = glControl;
            glControl.Dock = DockStyle.Fill;
            Controls.Add(glControl);
            // The control covers the client area: its keys and mouse events are the window's.
            KeyPreview = true;
            glControl.MouseDown += (s, e) => OnMouseDown(e);
            glControl.MouseUp += (s, e) => OnMouseUp(e);
            glControl.MouseWheel += (s, e) => OnMouseWheel(e);
            // A click gives the control the keyboard; a game text box that has the focus takes it back.
            glControl.GotFocus += (s, e) => BeginInvoke(new MethodInvoker(() => global::InputState.focusedTextInput?.Focus()));
        }
    }
}
