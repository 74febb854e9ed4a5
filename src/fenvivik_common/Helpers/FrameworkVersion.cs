namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Each value is the runtime's major version.
    /// </summary>
    public enum FrameworkVersion
    {
        Framework40 = 4
    }
}
