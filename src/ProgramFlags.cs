/// <summary>
/// Holds a single global flag, isEnabled, which starts false.
/// </summary>
internal sealed class ProgramFlags
{
    public static bool isEnabled;
}
