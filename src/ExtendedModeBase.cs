/// <summary>
/// Keeps the base teardown without adding its own.
/// </summary>
internal sealed class ExtendedModeBase : GameplayModeBase
{
    private float scrollOffset;

    public ExtendedModeBase(Player player) : base(player)
    {
    }

    /// <summary>
    /// The override only forwards, so any cleanup here must still call base.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }
}
