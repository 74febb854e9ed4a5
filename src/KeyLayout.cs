/// <summary>
/// Mania key layout; the value is the number of extra keys the layout binds after the column keys.
/// </summary>
internal enum KeyLayout
{
    Normal,
    Special,
    Split
}
