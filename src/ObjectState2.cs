/// <summary>
/// Holds a target hit result together with enabled and visible flags and a priority.
/// </summary>
internal sealed class ObjectState2
{
    public bool IsVisible;
    public bool IsEnabled;
    public int Priority;
    public HitResult Target;

    public ObjectState2(HitResult target, bool isEnabled, bool isVisible)
    {
        Target = target;
        IsEnabled = isEnabled;
        IsVisible = isVisible;
    }
}
