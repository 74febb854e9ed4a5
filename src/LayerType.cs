internal enum LayerType
{
    /// <summary>
    /// Four layer kinds with implicit values 0 to 3.
    /// </summary>
    Background,
    Fail,
    Pass,
    Foreground
}
