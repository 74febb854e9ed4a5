namespace fenvivik_common
{
    /// <summary>
    /// Which users' presence the server sends.
    /// </summary>
    public enum bReceiveUpdates
    {
        None = 0,
        All = 1,
        Friends = 2
    }
}
