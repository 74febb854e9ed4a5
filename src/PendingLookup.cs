/// <summary>
/// A beatmap lookup that the cache has asked for and not yet had answered.
/// </summary>
internal sealed class PendingLookup
{
}
