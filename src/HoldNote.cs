/*
 * A lane note held from StartTime to EndTime. Press judges the head but only stores a non-miss
 * result and locks the note; Release or Process then produce the final judgement through the base
 * Judge. When the stage is not hidden, the constructor fills the existing NumberLabel and two new
 * animated sprites with skin textures. The two new sprites join Decorations, so they fade on a hit
 * and leave the renderer on Dispose.
 */
using fenvivik.GameplayElements.HitObjects;

internal class HoldNote : LaneMarker
{
    internal HitObjectSoundType HitSound;

    internal HitObjectSoundType FinishSound;

    internal HitObjectItem HoldHead;

    internal HitObjectItem HoldBody;

    internal HitObjectItem HoldTail;

    internal HitObjectItem HoldCap;

    internal bool IsBodyVisible;

    internal AnimatedSprite2 NumberSprite;

    internal AnimatedSprite2 LabelSprite;

    internal bool IsLocked;

    internal bool IsCapped;

    internal int StartIndex;

    internal int EndIndex;

    internal int Spacing;

    private bool isReleased;

    internal int LoopIndex = -1;

    public HoldNote(HitObjectManager manager, int column, int startTime, int endTime, HitObjectSoundType soundType) : base(manager, column, startTime, soundType)
    {
        // From here on, the skin texture names and flip lookups use (int)ComboTexture in place of
        // the column argument.
        column = (int)this.ComboTexture;
        this.SoundType = soundType;
        this.FinishSound = soundType;
        this.HitSound = soundType;
        this.LinkedSprite = ObjectState.Active;
        this.EndTime = endTime;
        this.Opacity = this.EndTime - this.StartTime;
        this.IsBodyVisible = true;
        if (!manager.Scoring.IsHidden())
        {
            this.NumberLabel.SetFrames(this.LoadLabelTexture(string.Format(StringTable.Lookup(1402555015), column), this.ComboTexture.GetFont() + StringTable.Lookup(1402516218)));
            this.NumberLabel.SetFlipVertical(manager.Scoring.skin.IsFlippedForColumn(column, StringTable.Lookup(1402516218), this.NumberLabel.IsFlippedVertical()));
            this.AddSprite(this.NumberLabel);

            // Falls back to the first label's frames when this texture lookup returns null; its
            // flip is the opposite of the skin's answer.
            this.LabelSprite = new AnimatedSprite2(this.LoadLabelTexture(string.Format(StringTable.Lookup(1402555059), column), this.ComboTexture.GetFont() + StringTable.Lookup(1402475308)) ?? this.NumberLabel.Frames, SpriteType.Native, this.NumberLabel.Origin, Origin2.Audio, this.Position, 0.7975f, false, Microsoft.Xna.Framework.Graphics.Color.White);
            this.LabelSprite.Opacity = this.NumberLabel.Opacity;
            this.LabelSprite.SetFlipVertical(!manager.Scoring.skin.IsFlippedForColumn(column, StringTable.Lookup(1402475308), true));
            this.AddSprite(this.LabelSprite);
            this.Decorations.Add(this.LabelSprite);

            this.NumberSprite = new AnimatedSprite2(this.LoadLabelTexture(string.Format(StringTable.Lookup(1402554975), column), this.ComboTexture.GetFont() + StringTable.Lookup(1402516180)), SpriteType.Native, this.NumberLabel.Origin, Origin2.Audio, this.Position, 0.795f, false, Microsoft.Xna.Framework.Graphics.Color.White);
            this.NumberSprite.Opacity = this.NumberLabel.Opacity;
            this.NumberSprite.SetFrameDelay(30d);
            this.NumberSprite.AutoAdvance = false;
            this.NumberSprite.SetFlipVertical(manager.Scoring.skin.IsFlippedForColumn(column, StringTable.Lookup(1402516180), true));
            this.AddSprite(this.NumberSprite);
            this.Decorations.Add(this.NumberSprite);
        }
    }

    private HitResult headResult;

    /// <summary>
    /// Pressing in the head's window starts the hold; the judgement comes at the release or the end.
    /// </summary>
    internal HitResult Press(int time)
    {
        HitResult result = JudgeAt(time);
        // A press that is too early gets None from JudgeAt and leaves the note open; a second
        // press while the note is held is ignored.
        if (IsJudged || IsLocked || result == HitResult.None)
            return HitResult.None;
        // A press after the widest window is an immediate miss.
        if (result == HitResult.Miss)
            return Judge(HitResult.Miss);
        headResult = result;
        IsLocked = true;
        // A good head press is judged later, so None is returned here.
        return HitResult.None;
    }

    /// <summary>
    /// A release near the end keeps the head's judgement, an early one lowers it to the release's own, a release far too early misses.
    /// </summary>
    internal HitResult Release(int time)
    {
        if (!IsLocked || IsJudged)
            return HitResult.None;
        IsLocked = false;
        isReleased = true;
        // early is how far before EndTime the key came up; a release at or after the end gives a
        // negative value and counts as Hit300. Example with windows of 20, 60 and 100 and EndTime
        // 3000: a release at 2950 gives Hit100 for the tail.
        int early = EndTime - time;
        HitResult tail = early <= Game.HitWindow300 ? HitResult.Hit300 : early <= Game.HitWindow100 ? HitResult.Hit100 : early <= Game.HitWindow50 ? HitResult.Hit50 : HitResult.Miss;
        // Keeps whichever of the head and tail HitResult values is smaller.
        return Judge(tail < headResult ? tail : headResult);
    }

    /// <summary>
    /// Held through the end keeps the head's judgement; never pressed is a miss.
    /// </summary>
    internal override void Process()
    {
        if (IsJudged)
            return;
        // The base Process is not called, so this override alone decides misses; an unpressed note
        // misses once HitWindow50 has passed after its start.
        if (IsLocked && TimingHelper.CurrentTime >= EndTime)
        {
            IsLocked = false;
            Judge(headResult);
        }
        else if (!IsLocked && !isReleased && TimingHelper.CurrentTime > StartTime + Game.HitWindow50)
            Judge(HitResult.Miss);
    }

    internal override void ResetState()
    {
        // A reset note can be pressed again from scratch.
        base.ResetState();
        IsLocked = false;
        isReleased = false;
        headResult = HitResult.None;
    }
}
