using Microsoft.Xna.Framework;
internal sealed class TailHitObject : HitObject2
{
    internal TailHitObject(HitObjectManager manager, int time) : base(manager)
    {
        // A tail is a single instant, so start and end are the same time.
        StartTime = time;
        EndTime = time;
    }

    internal override HitResult GetHitResult()
    {
        return JudgeAt(TimingHelper.CurrentTime);
    }

    internal override HitObject2 getClassThis()
    {
        return this;
    }

    internal override void ResetState()
    {
        ResetDefault();
    }

    internal override void Process()
    {
        ProcessDefault();
    }

    internal override void ApplyOffset(int offset)
    {
        StartTime += offset;
        EndTime += offset;
    }

    internal override bool IsInside()
    {
        return IsInsideDefault();
    }

    internal override HitResult CheckHit(Vector2 position)
    {
        return CheckHitDefault(position);
    }

    /// <summary>
    /// Moves the object to start at a time, keeping its length.
    /// </summary>
    internal override void AdjustTime(int time)
    {
        ApplyOffset(time - StartTime);
    }
}
