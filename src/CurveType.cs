internal enum CurveType
{
    /// <summary>
    /// Four curve kinds with implicit values 0 to 3.
    /// </summary>
    Catmull,
    Bezier,
    Linear,
    PerfectCurve
}
