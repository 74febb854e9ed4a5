/// <summary>
/// Where an online beatmap listing was asked for: a plain search, or a match (its id in the arguments).
/// </summary>
internal enum LinkId
{
    None,
    Multi
}
