using System;
using System.Windows.Forms;

namespace fenvivik.Helpers.Forms
{
    /// <summary>
    /// A link label that shows the hand cursor over its link.
    /// </summary>
    public class LinkLabelEx : LinkLabel
    {
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Cursor = Cursors.Hand;
        }
    }
}
