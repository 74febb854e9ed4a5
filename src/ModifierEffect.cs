/// <summary>
/// A timed value attached to a drawable.
/// </summary>
internal class ModifierEffect
{
    internal int Time;
    internal int Value;

    internal ModifierEffect(int time, int value)
    {
        Time = time;
        Value = value;
    }
}
