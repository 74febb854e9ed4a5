/// <summary>
/// Abstract base for a steppable task that can be toggled on or off and reports running state,
/// completion and integer progress.
/// </summary>
internal abstract class IStateProvider
{
    internal abstract bool IsRunning();

    internal abstract void Process();

    internal abstract void SetActive(bool active);

    internal abstract bool IsComplete();

    internal abstract int GetProgress();

    protected IStateProvider()
    {
    }
}
