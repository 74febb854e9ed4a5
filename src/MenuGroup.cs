/*
 * Holds a menu group's name, id, tint, optional click callback and list of item sprites; the
 * constructor stores only the first four, and selection, expansion and the sprite fields keep
 * their defaults.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed class MenuGroup
{
    internal readonly string Name;
    internal readonly int Id;
    private int selectedIndex;
    internal readonly Color Tint;
    private float height;
    private Sprite background;
    private Sprite header;
    private Sprite arrow;
    private Sprite highlight;
    private TextSprite label;
    internal VoidDelegate Clicked;
    private bool isExpanded;
    internal List<Sprite> Items = new List<Sprite>();

    internal MenuGroup(string name, int id, Color tint, VoidDelegate clicked = null)
    {
        Name = name;
        Id = id;
        Tint = tint;
        Clicked = clicked;
    }
}
