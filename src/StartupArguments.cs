/// <summary>
/// Holds one startup file name, looked up from the string table.
/// </summary>
internal static class StartupArguments
{
    internal static string[] startupFiles = { StringTable.Lookup(1402563601) };
}
