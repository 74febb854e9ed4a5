/*
 * Orders items by Layer, then by Time, both ascending through CompareTo; Duration, Priority,
 * IsEnabled and Speed play no part.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
internal sealed class TimeOrderedItem : IComparer<TimeOrderedItem>, IComparable<TimeOrderedItem>
{
    public int Compare(TimeOrderedItem p1, TimeOrderedItem p2)
    {
        // Compare swaps the arguments, so sorting with it gives descending order: layer 2 comes
        // before layer 1.
        return p2.CompareTo(p1);
    }
    public int CompareTo(TimeOrderedItem other)
    {
        if (other.Layer < Layer)
        {
            return 1;
        }
        if (other.Layer > Layer)
        {
            return -1;
        }
        if (other.Time < Time)
        {
            return 1;
        }
        if (other.Time > Time)
        {
            return -1;
        }
        return 0;
    }
    internal int Layer;
    internal double Time;
    internal double Duration;
    internal double Priority = -1.0;
    internal bool IsEnabled = true;
    internal double Speed = 1.0;
}
