/*
 * Holds one key per column plus extra slots, whose count is the layout's integer value. The keys
 * are built from a whitespace-separated string of key names and written back in the same form. The
 * indexer reads either the bound key or a default from KeyBindings.PrimaryKeys, and writes change
 * only the bound key.
 */
using Microsoft.Xna.Framework.Input;
using System;

internal sealed partial class KeyBinding
{
    internal int columnCount;
    internal KeyLayout layout;
    private Keys[] keys;

    internal KeyBinding(int columnCount, KeyLayout layout, string keyList = "")
    {
        this.columnCount = columnCount;
        this.layout = layout;
        // Extra slots follow the columns; for example, 4 columns with a layout value of 1 gives 5
        // slots.
        keys = new Keys[this.columnCount + GetExtraKeyCount()];

        // An empty separator array splits on whitespace, and dropping empty entries keeps repeated
        // spaces from shifting keys into the wrong slots.
        string[] names = keyList.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < keys.Length; i++)
        {
            try
            {
                // Names are parsed case-insensitively, and slots beyond the supplied names become
                // Keys.None.
                this[i, BindingVariant.Current] = i < names.Length ? (Keys)Enum.Parse(typeof(Keys), names[i], true) : Keys.None;
            }
            catch
            {
                // A name that fails to parse leaves its slot as None instead of aborting the rest
                // of the list.
                this[i, BindingVariant.Current] = Keys.None;
            }
        }
    }

    public override string ToString()
    {
        // Column keys are always written, while extra slots are written only up to the last bound
        // one. For example, 4 columns plus 2 extras with only slot 4 bound writes slots 0 to 4.
        int last = columnCount - 1;
        for (int i = columnCount; i < keys.Length; i++)
        {
            if (this[i, BindingVariant.Current] != Keys.None)
                last = i;
        }

        string result = string.Empty;
        for (int i = 0; i <= last; i++)
            result = result + this[i, BindingVariant.Current].ToString() + StringTable.Lookup(1402489564);

        // TrimEnd strips trailing whitespace from the joined result.
        return result.TrimEnd();
    }

    internal int GetExtraKeyCount() => (int)layout;

    /// <summary>
    /// Current is the bound key; Default is the key a new layout gets for that slot.
    /// </summary>
    internal Keys this[int index, BindingVariant variant]
    {
        // The default for an index past the end of PrimaryKeys is None.
        get => variant == BindingVariant.Current ? keys[index] : index < KeyBindings.PrimaryKeys.Length ? KeyBindings.PrimaryKeys[index] : Keys.None;
        set
        {
            if (variant == BindingVariant.Current)
                keys[index] = value;
        }
    }
}
