internal enum MatrixElement
{
    /// <summary>
    /// M11 to M33 take 0 to 8 row by row, and the later names continue from 9.
    /// </summary>
    M11,
    M12,
    M13,
    M21,
    M22,
    M23,
    M31,
    M32,
    M33,
    Normal,
    Medium,
    High,
    Overlay,
    Block,
    Debounce,
    Standard,
    Centre,
    Horizontal,
    Vertical,
    PanelPane,
    SlidingWindow
}
