/// <summary>
/// A DisposableComponent built for a multiplayer mode.
/// </summary>
internal sealed class SettingsPanel : DisposableComponent
{
    bool isOpen;

    public SettingsPanel(MultiplayerMode mode)
        : base(mode)
    {
    }
}
