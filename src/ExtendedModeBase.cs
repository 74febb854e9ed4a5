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
    /// Mania counts the combo over its stage.
    /// </summary>
    internal override void AddHud(SpriteManager2 hud)
    {
        Score = new ScrollOffsetPanel(hud);
        Scorer = new ScoreDisplayNode(hud, ClockTracker.Scoring);
    }

    /// <summary>
    /// The override only forwards, so any cleanup here must still call base.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }
}
