/*
 * Base for gameplay hit objects: holds their timing, position and sprites, and judges hits against
 * the windows and radius of the owning HitObjectManager. CheckHit and JudgeAt turn a click into a
 * result. Judge records that result once and fades the decorations out, and Process turns an unhit
 * object into a miss after its last window. Subclasses override Process, CheckHit and ResetState,
 * and Dispose takes the decorations off the manager's renderer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

internal abstract partial class HitObject2 : fenvivik.GameplayElements.HitObjects.HitObjectBase, IDisposable, IComparable<HitObject2>, IComparable<int>
{
    internal bool IsHidden;

    private bool disposed;

    internal double ScaleFactor;

    /// <summary>
    /// Holds the last recorded judgement; it is None until the object is judged and again after
    /// ResetState.
    /// </summary>
    internal HitResult HitWindow;

    internal bool HasHitSound;

    internal int StackIndex;

    internal int Index;

    public Vector2 BasePosition;

    internal HitObjectManager Game;

    internal bool IsEndless;

    internal bool IsReversed;

    internal string SampleName;

    internal int Repeats;

    internal HitObjectItem HeadSprite;

    internal HitObjectItem TailSprite;

    internal CustomSet Judgement;

    internal bool IsHit;

    public int ColumnIndex;

    public int Lane;

    protected List<Sprite> Sprites;

    internal virtual HitResult GetHitResult() => JudgeAt(TimingHelper.CurrentTime);
    internal virtual HitObject2 getClassThis() => this;
    internal virtual void ApplyOffset(int offset) => MoveBy(offset);
    /// <summary>
    /// Shifts the object so that StartTime equals time: an object spanning 1000 to 1500, moved to
    /// 1200, spans 1200 to 1700.
    /// </summary>
    internal virtual void AdjustTime(int time) => MoveBy(time - StartTime);

    protected internal List<Sprite> Overlays = new List<Sprite>();

    internal List<Sprite> Decorations = new List<Sprite>();

    internal int LastHitIndex = -1;

    public bool IsEnabled = true;

    protected HitObject2(HitObjectManager manager)
    {
        this.Game = manager;
    }

    ~HitObject2()
    {
        this.Dispose(false);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Tail objects sort by end time. At equal start times a new-combo object comes first, because
    /// true compares above false and the operands are reversed.
    /// </summary>
    public int CompareTo(HitObject2 other)
    {
        if (this is TailHitObject || other is TailHitObject)
        {
            return this.EndTime.CompareTo(other.EndTime);
        }
        if (this.StartTime == other.StartTime)
        {
            return other.NewCombo.CompareTo(this.NewCombo);
        }
        return this.StartTime.CompareTo(other.StartTime);
    }

    /// <summary>
    /// Compares by EndTime, so a sorted list can be searched against a time.
    /// </summary>
    public int CompareTo(int time)
    {
        return this.EndTime.CompareTo(time);
    }

    /// <summary>
    /// Judges a hit made at a time against the manager's windows; outside the widest window nothing happens.
    /// </summary>
    internal HitResult JudgeAt(int time)
    {
        // Windows are tested narrowest first, so HitWindow300 must not exceed HitWindow100, which
        // must not exceed HitWindow50. Example with windows of 20, 60 and 100 and StartTime 1000:
        // a hit at 1070 is Hit50, one at 880 is None for being too early, and one at 1120 is Miss.
        int offset = System.Math.Abs(time - StartTime);
        if (offset <= Game.HitWindow300)
            return HitResult.Hit300;
        if (offset <= Game.HitWindow100)
            return HitResult.Hit100;
        if (offset <= Game.HitWindow50)
            return HitResult.Hit50;
        return time < StartTime ? HitResult.None : HitResult.Miss;
    }

    /// <summary>
    /// Records the judgement once; later hits on the same object are ignored.
    /// </summary>
    internal bool IsJudged;

    internal HitResult Judge(HitResult result)
    {
        // None never marks the object as judged, so a tap that comes too early leaves it open.
        if (IsJudged || result == HitResult.None)
            return HitResult.None;
        IsJudged = true;
        HitWindow = result;
        // A hit object fades out quickly once it is hit; a missed one keeps its own fade.
        if (result != HitResult.Miss)
        {
            int now = TimingHelper.CurrentTime;
            foreach (Sprite sprite in Decorations)
                sprite.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, now, now + 100, EasingType.None));
        }
        return result;
    }

    /// <summary>
    /// Shared per-frame step: an object not hit by the end of its last window is a miss.
    /// </summary>
    internal virtual void Process()
    {
        // Example: with EndTime 2000 and HitWindow50 of 100, the first frame after 2100 turns the
        // object into a miss.
        if (!IsJudged && TimingHelper.CurrentTime > EndTime + Game.HitWindow50)
            Judge(HitResult.Miss);
    }

    internal virtual void ResetState()
    {
        IsJudged = false;
        HitWindow = HitResult.None;
        LastHitIndex = -1;
    }

    internal virtual bool IsInside()
    {
        int now = TimingHelper.CurrentTime;
        // The object is in play from PreEmpt before its start until the widest window after its
        // end.
        return now >= StartTime - Game.PreEmpt && now <= EndTime + Game.HitWindow50;
    }

    /// <summary>
    /// Moves the object in time by an offset, keeping its length.
    /// </summary>
    protected void MoveBy(int offset)
    {
        StartTime += offset;
        EndTime += offset;
    }

    internal virtual HitResult CheckHit(Vector2 position)
    {
        // A click is judged only within HitObjectRadius of Position, and only while the object is
        // still unjudged.
        if (IsJudged || Vector2.Distance(position, Position) > Game.HitObjectRadius)
            return HitResult.None;
        return Judge(JudgeAt(TimingHelper.CurrentTime));
    }

    internal virtual void SetPosition(Vector2 position, bool moveBase)
    {
        Position = position;
        if (moveBase)
            BasePosition = position;
    }

    internal virtual void SetEndTime(int time, bool keepLength = false)
    {
        // With keepLength set, the start moves by the same amount: an object spanning 1000 to
        // 1500, set to end at 1800, spans 1300 to 1800.
        if (keepLength)
            StartTime += time - EndTime;
        EndTime = time;
    }

    /// <summary>
    /// Takes the object's sprites off its manager's renderer once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;
        disposed = true;
        // Sprites are removed from the renderer only on the Dispose() path; the finalizer path
        // leaves managed objects alone.
        if (disposing && Game != null && Game.Renderer != null)
        {
            foreach (Sprite sprite in Decorations)
                Game.Renderer.Remove(sprite);
        }
    }

    internal HitObject2 Clone()
    {
        // Shallow copy: the clone shares the Sprites, Overlays and Decorations lists with the
        // original.
        return (HitObject2)MemberwiseClone();
    }
}
