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
        }
    }
}
