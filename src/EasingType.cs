/// <summary>
/// Easing choices for sprite animations; CheckBox2's fades pass None.
/// </summary>
internal enum EasingType
{
    None,
    In,
    Out,
    OutQuint,
    OutBack,
    Single,
    Loop
}
