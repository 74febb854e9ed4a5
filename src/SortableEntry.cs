/*
 * A sortable record of priority, sort mode, title and artist.
 */
using System;

internal sealed class SortableEntry : IComparable<SortableEntry>
{
    internal int Priority;

    internal SortMode Mode;

    internal string Title;

    internal string Artist;

    internal SortableEntry(int priority, SortMode mode, string title, string artist)
    {
        this.Priority = priority;
        this.Mode = mode;
        this.Title = title;
        this.Artist = artist;
    }

    public int CompareTo(SortableEntry other)
    {
        // Orders by Priority alone, lowest first; Mode, Title and Artist play no part, and a null
        // other throws.
        return Priority.CompareTo(other.Priority);
    }
}
