/// <summary>
/// A hit object manager whose playfield factory returns a PlayfieldStage bound to this manager.
/// </summary>
internal class HitObjectWrapper : HitObjectManager
{
    internal HitObjectWrapper(bool loadSprites = true) : base(loadSprites)
    {
    }

    internal override HitObjectFactory CreatePlayfield()
    {
        return new PlayfieldStage(this);
    }
}
