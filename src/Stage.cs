/// <summary>
/// A sealed class with no fields, state or members at all.
/// </summary>
internal sealed class Stage
{
}
