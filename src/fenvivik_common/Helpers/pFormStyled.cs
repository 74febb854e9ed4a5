/*
 * Before pForm's load steps run, this walks every nested control recursively. Each visit assigns
 * the form's own BackColor to white, not the visited control's.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using fenvivik;

namespace fenvivik_common.Helpers
{
    public class pFormStyled : pForm
    {
        public pFormStyled()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            SetColourStyledControls(this);
            base.OnLoad(e);
        }

        private void SetColourStyledControls(Control container)
        {
            BackColor = Color.White;
            foreach (Control c in container.Controls)
                SetColourStyledControls(c);
        }
    }
}
