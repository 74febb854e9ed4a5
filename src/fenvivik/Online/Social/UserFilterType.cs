namespace fenvivik.Online.Social
{
    /// <summary>
    /// Values are the filter ids of the chat user list, so Country is 2 and Near is 3.
    /// </summary>
    public enum UserFilterType
    {
        All,
        Friends,
        Country,
        Near
    }
}
