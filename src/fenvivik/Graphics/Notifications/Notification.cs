using System.Collections.Generic;
using fenvivik_common.Helpers;

namespace fenvivik.Graphics.Notifications
{
    /// <summary>
    /// One message on screen: its sprites, when it expires and what a click on it runs.
    /// </summary>
    internal sealed class Notification
    {
        internal string Text;
        internal int EndTime;
        internal VoidDelegate OnClick;
        internal List<Sprite> Sprites = new List<Sprite>();

        internal Notification(string text, int endTime, VoidDelegate onClick)
        {
            Text = text;
            EndTime = endTime;
            OnClick = onClick;
        }
    }
}
