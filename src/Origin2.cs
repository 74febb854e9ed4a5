/// <summary>
/// The clock a sprite's transformations run on.
/// </summary>
internal enum Origin2
{
    Default,
    Game,
    Audio,
    Gameplay,
    Repeat,
    TopLeft,
    Absolute,
    Standard,
    StandardSnapTopLeft
}
