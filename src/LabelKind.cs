/// <summary>
/// The kind of a section label in the options list.
/// </summary>
internal enum LabelKind
{
    circle = 0xf111
}
