/// <summary>
/// Looks up the program's hidden strings. Each id reads as its own 32-digit token, which is unique
/// and usable as a file name, switch, key or Guid.
/// </summary>
internal static class StringTable
{
    internal static string Lookup(int id)
    {
        return id.ToString("D32");
    }
}
