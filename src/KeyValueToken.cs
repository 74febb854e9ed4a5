/*
 * Holds one line of a key-value text file. The constructor splits off a comment, then takes the
 * first two colon-separated parts as the trimmed key and value. ToString rebuilds the line and
 * reattaches the comment.
 */
using System;

internal sealed class KeyValueToken
{
    internal bool IsComment;
    internal string TrailingComment;
    internal string Key;
    internal string Value;
    internal int Index;

    internal KeyValueToken(string line, int index)
    {
        int commentIndex = line.IndexOf(StringTable.Lookup(1402515884));
        // A marker at the very start makes the whole line a comment, kept unchanged as Key.
        if (commentIndex == 0)
        {
            IsComment = true;
        }
        else if (commentIndex > 0)
        {
            // Backs up over spaces so they stay with the comment and ToString restores the
            // original spacing.
            while (commentIndex > 0 && line[commentIndex - 1] == ' ')
                commentIndex--;
            TrailingComment = line.Substring(commentIndex);
            line = line.Remove(commentIndex, line.Length - commentIndex).Trim();
        }

        Key = line;
        Index = index;

        if (line.Contains(StringTable.Lookup(1402488860)))
        {
            string[] parts = line.Trim().Split(':', StringSplitOptions.None);
            // A line with no second part keeps the whole line as Key and a null Value.
            if (parts.Length > 1)
            {
                Key = parts[0].Trim();
                Value = parts[1].Trim();
            }
        }
    }

    internal KeyValueToken(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public override string ToString()
    {
        string comment = TrailingComment ?? string.Empty;
        if (Value == null)
            return Key + comment;
        return string.Format(StringTable.Lookup(1402557404), Key, Value).Trim() + comment;
    }
}
