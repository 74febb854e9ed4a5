/*
 * A 244 by 20 clickable text row built from an ArrowSelector whose sprites it adopts, with the
 * text registered as search keywords.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;
using System.Runtime.CompilerServices;
internal sealed class MessageButton : DisposableNode
{
    public MessageButton(FenvivikString message, Color colour, EventHandler handler = null) : this(LocalisationManager.GetString(message), colour, handler)
    {
        // After the chained constructor has passed the localised text, the enum name is also
        // passed to SetKeywords.
        SetKeywords(message.ToString());
    }
    public MessageButton(string message, Color colour, EventHandler handler = null)
    {
        SetSize(new Vector2(244f, 20f));
        arrowSelector = new ArrowSelector(message, new Vector2(0f, 0f), GetSize(), 1f, colour, handler, false, false, new float?(12f), true);
        Sprite.Add<Sprite>(arrowSelector.Sprites);
        SetKeywords(message);
    }
    private ArrowSelector arrowSelector;
}
