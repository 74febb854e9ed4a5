/// <summary>
/// The judgement of a hit. Flags so a hit can also carry the combo-ending and bonus marks.
/// </summary>
[System.Flags]
internal enum HitResult
{
    None = 0,
    Miss = 1,
    Hit50 = 1 << 1,
    Hit100 = 1 << 2,
    Hit300 = 1 << 3,
    SliderTick = 1 << 4,
    SliderRepeat = 1 << 5,
    SpinnerSpin = 1 << 6,
    SpinnerBonus = 1 << 7,
    ComboEnd = 1 << 8,
    Geki = 1 << 9,
    Katu = 1 << 10,
    Ignore = 1 << 11
}
