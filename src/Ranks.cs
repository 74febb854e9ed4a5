/// <summary>
/// Play grades; Score.GetRank picks from X, S, A, B, C, D and F.
/// </summary>
internal enum Ranks
{
    XH,
    SH,
    X,
    S,
    A,
    B,
    C,
    D,
    F,
    N
}
