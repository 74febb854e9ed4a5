using Microsoft.Xna.Framework;
internal sealed class TailHitObject : HitObject2
{
    internal TailHitObject(HitObjectManager manager, int time) : base(manager)
    {
        // A tail is a single instant, so start and end are the same time.
        StartTime = time;
        EndTime = time;
    }

    internal override HitResult GetHitResult() => JudgeAt(TimingHelper.CurrentTime);
    internal override HitObject2 getClassThis() => this;
    internal override void ResetState() => ResetDefault();
    internal override void Process() => ProcessDefault();
    internal override void ApplyOffset(int offset) => MoveBy(offset);
    internal override bool IsInside() => IsInsideDefault();
    internal override HitResult CheckHit(Vector2 position) => CheckHitDefault(position);
    internal override void AdjustTime(int time) => MoveBy(time - StartTime);
}
