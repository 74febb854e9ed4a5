/// <summary>
/// The field a sprite's position is measured in; the numbered casts in the callers rely on the
/// order of the first nine.
/// </summary>
internal enum SpriteType
{
    Default,
    Standard,
    Native,
    TopLeft,
    TopCentre,
    TopRight,
    Centre,
    BottomCentre,
    BottomRight,
    Gamefield,
    Playfield,
    Stage,
    Storyboard,
    Overlay,
    Toolbar,
    Widescreen,
    NativeScreen,
    NativeScaled,
    NativeRight,
    StandardRight,
    Right,
    Left,
    Inverted,
    PlaySongSelection,
    Solid,
    Background,
    Back,
    Effect,
    Clickable,
    Window,
    Video
}
