/// <summary>
/// A ReplayPreview built for a player, adding nothing of its own.
/// </summary>
internal sealed class BasicOverlay : ReplayPreview
{
    public BasicOverlay(Player player)
        : base(player)
    {
    }
}
