namespace fenvivik_common
{
    /// <summary>
    /// What the user is doing, as shown to other users.
    /// </summary>
    public enum bStatus
    {
        Idle = 0,
        Playing = 1,
        Editing = 2,
        Submitting = 3,
        Multiplayer = 4
    }
}
