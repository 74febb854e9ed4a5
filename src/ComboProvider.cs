/// <summary>
/// Where a panel's colour comes from: its beatmap's state, or a colour set on it.
/// </summary>
internal enum ComboProvider
{
    Beatmap,
    Custom
}
