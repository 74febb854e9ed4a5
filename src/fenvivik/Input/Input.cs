/*
 * Declares the mouse confinement modes and a bool-returning handler delegate that takes a sender
 * and EventArgs.
 */
using System;
using System.Security;

namespace fenvivik.Input
{
    public enum ConfineMouseMode
    {
        Never,
        Fullscreen,
        Always
    }

    ///<summary>
    /// Delegate in C#
    ///</summary>
    public delegate bool InputHandlerDelegate(object sender, EventArgs e);
}
