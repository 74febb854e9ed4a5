/// <summary>
/// Selects how the game window occupies the screen: windowed, borderless or fullscreen.
/// </summary>
public enum WindowResolutionMode
{
    Windowed,
    Borderless,
    Fullscreen
}
