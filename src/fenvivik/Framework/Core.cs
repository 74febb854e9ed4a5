using System.Windows.Forms;

namespace fenvivik.Framework
{
    ///<summary>
    /// Delegate in C#
    ///</summary>
    public delegate void WndProcDelegate(ref Message m);
}
