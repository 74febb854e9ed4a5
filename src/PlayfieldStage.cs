internal sealed class PlayfieldStage : HitObjectFactory
{
    /// <summary>
    /// Everything comes from the base factory.
    /// </summary>
    public PlayfieldStage(HitObjectManager manager) : base(manager)
    {
    }
}
