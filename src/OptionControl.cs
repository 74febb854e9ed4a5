/// <summary>
/// The options panel a ranking component may open; it keeps which option is selected.
/// </summary>
internal sealed class OptionControl
{
    internal int Selected = -1;
}
