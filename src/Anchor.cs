/// <summary>
/// Window placement against the cursor in pForm; Custom moves nothing.
/// </summary>
internal enum Anchor
{
    TopLeft,
    Centre,
    CentreLeft,
    TopRight,
    BottomCentre,
    TopCentre,
    Custom,
    CentreRight,
    BottomLeft,
    BottomRight
}
