/*
 * Holds the key bindings for one path index of a track and renders them as text: each binding
 * followed by a looked-up separator, with trailing ';' characters trimmed; no bindings give an
 * empty string.
 */
using System.Collections.Generic;

internal sealed class ModSequence
{
    internal int pathIndex;
    internal ModSequenceTrack parentTrack;
    private List<KeyBinding> bindings = new List<KeyBinding>();
    private int currentIndex = -1;

    internal ModSequence(int index, ModSequenceTrack track)
    {
        pathIndex = index;
        parentTrack = track;
    }

    public override string ToString()
    {
        string result = string.Empty;
        foreach (KeyBinding binding in bindings)
        {
            result = result + binding.ToString() + StringTable.Lookup(1402539673);
        }
        return result.TrimEnd(';');
    }
}
