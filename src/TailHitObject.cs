/*
 * An object at a single time, with its start equal to its end.
 */
using Microsoft.Xna.Framework;
internal sealed class TailHitObject : HitObject2
{
    internal TailHitObject(HitObjectManager manager, int time) : base(manager)
    {
        StartTime = time;
        EndTime = time;
    }
}
