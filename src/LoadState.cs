/// <summary>
/// Whether a sprite's remote image is still to come or is missing.
/// </summary>
internal enum LoadState
{
    None,
    Missing
}
