using System;

internal sealed class EmptyNameRequirement : ActionRecord
{
    /// <summary>
    /// Rejects any non-empty name; the message ends with the name, and a null name throws on
    /// Length.
    /// </summary>
    public EmptyNameRequirement(string name)
    {
        if (name.Length > 0)
            throw new ArgumentException(StringTable.Lookup(1402515474) + name);
    }
}
