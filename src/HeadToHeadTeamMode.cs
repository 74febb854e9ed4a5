/// <summary>
/// The team-mode component for HeadToHead matches; construction only forwards the mode to its base.
/// </summary>
internal sealed class HeadToHeadTeamMode : DisposableComponent
{
    public HeadToHeadTeamMode(MultiplayerMode play) : base(play)
    {
    }
}
