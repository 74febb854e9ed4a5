/// <summary>
/// Window hit-test answers (WM_NCHITTEST results): which part of a form a point is on.
/// </summary>
internal enum DialogAction
{
    Nowhere = 0,
    Client = 1,
    Caption = 2
}
