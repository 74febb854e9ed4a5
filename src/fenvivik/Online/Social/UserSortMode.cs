namespace fenvivik.Online.Social
{
    /// <summary>
    /// Values are the tab ids of the chat user list.
    /// </summary>
    public enum UserSortMode
    {
        Name,
        Rank,
        Location,
        TimeZone,
        WorldMap
    }
}
