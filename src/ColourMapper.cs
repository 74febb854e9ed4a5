/// <summary>
/// Empty class that holds no state and has only a parameterless constructor.
/// </summary>
internal sealed class ColourMapper
{
    public ColourMapper()
    {
    }
}
