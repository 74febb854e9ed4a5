/// <summary>
/// Empty class that has only a parameterless constructor and no state.
/// </summary>
internal sealed class Placeholder2
{
    public Placeholder2()
    {
    }
}
