/*
 * A fading dialog with the given title and two buttons: the YellowGreen one invokes onUp, the
 * OrangeRed one invokes onDown.
 */
using System;

internal sealed class ConfirmDialog : FadeOverlay
{
    internal ConfirmDialog(string title, EventHandler onUp, EventHandler onDown)
        : base(title, true)
    {
        AddButton(StringTable.Lookup(1402481759), Microsoft.Xna.Framework.Graphics.Color.YellowGreen, onUp, true, false, true);
        AddButton(StringTable.Lookup(1402481737), Microsoft.Xna.Framework.Graphics.Color.OrangeRed, onDown, true, false, true);
    }
}
