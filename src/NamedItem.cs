/// <summary>
/// A choice for a list or dropdown: the text shown and the value it stands for.
/// </summary>
public class NamedItem
{
    public string Name;
    public object Value;

    public NamedItem(string name, object value)
    {
        Name = name;
        Value = value;
    }

    public override string ToString() => Name;
}
