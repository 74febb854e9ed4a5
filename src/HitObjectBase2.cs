/// <summary>
/// An abstract hit object that only forwards its manager to HitObject2's constructor.
/// </summary>
internal abstract class HitObjectBase2 : HitObject2
{
    protected HitObjectBase2(HitObjectManager hitObjectManager) : base(hitObjectManager)
    {
    }
}
