/// <summary>
/// A TimingAiMod with nothing added.
/// </summary>
internal sealed class ListPanel : TimingAiMod
{
    public ListPanel()
    {
    }
}
