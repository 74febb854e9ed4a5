/*
 * Lays out a vertical list of match slots in its own sprite container. AddSlot shifts each slot's
 * sprites to the next row, links the slot back to this section and makes the first slot added the
 * selected one. SetSlot takes every slot's sprites out of the container and starts again with one
 * slot. The constructor preloads two textures before adding the optional first slot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics.Skinning;

internal partial class MenuSection : IDisposable
{
    internal readonly int Index;
    internal readonly List<MatchSlot> Items = new List<MatchSlot>();
    internal Vector2 Position;
    internal bool IsFirst;
    internal bool IsVisible;
    private int hoverIndex;
    internal Vector2 Offset = new Vector2(0f, 36f);
    internal SpriteManager2 Container = new SpriteManager2(true);
    private TextSprite headerText;
    internal MatchSlot Selected;
    internal int SelectedIndex;
    internal Vector2 ScreenOffset = new Vector2(GameBase.Window.GetWidth() - 115, 0f);
    public bool IsOpen;
    public bool IsEnabled;
    private bool initialised;
    internal bool IsSelectable = true;

    internal MenuSection(int index, MatchSlot slot, Vector2 position, bool isFirst)
    {
        TextureLoader.Load(StringTable.Lookup(1402532151), SkinSource.Fenvivik, null);
        TextureLoader.Load(StringTable.Lookup(1402532570), SkinSource.Fenvivik, null);

        IsFirst = isFirst;
        Index = index;
        Position = position;

        if (slot != null)
            AddSlot(slot);
    }

    public void Dispose()
    {
        if (Container != null)
            Container.Dispose();
    }

    /// <summary>
    /// Places the slot's sprites below the ones before it, each row Offset further down.
    /// </summary>
    internal void AddSlot(MatchSlot slot)
    {
        // Uses the count before adding: with Position (100, 50) and two slots present, the third
        // row is at (100, 122).
        Vector2 at = Position + Offset * Items.Count;
        Items.Add(slot);
        slot.Avatar = this;
        foreach (Sprite s in slot.Sprites)
            s.Velocity += at;
        Container.Add<Sprite>(slot.Sprites);
        // Later slots leave Selected alone; SelectedIndex is not touched.
        if (Selected == null)
            Selected = slot;
    }

    internal void SetSlot(MatchSlot slot)
    {
        foreach (MatchSlot old in Items)
            foreach (Sprite s in old.Sprites)
                Container.Remove(s);
        Items.Clear();
        // After clearing, the next slot lands at Position again, since Items.Count is 0.
        Selected = null;
        if (slot != null)
            AddSlot(slot);
    }
}
