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
        // Rebinds column to the combo texture value, so the lookups below use that value and not
        // the column argument.
        column = (int)this.ComboTexture;
        this.SoundType = soundType;
        this.FinishSound = soundType;
        this.HitSound = soundType;
        this.LinkedSprite = ObjectState.Active;
        this.EndTime = endTime;
        // Opacity is set to the hold length in milliseconds, end time minus start time.
        this.Opacity = this.EndTime - this.StartTime;
        this.IsBodyVisible = true;
        // The extra label and number sprites are built only when this scoring check is false.
        if (!manager.Scoring.eyt())
        {
            this.NumberLabel.SetFrames(this.byu(string.Format(StringTable.Lookup(1402555015), column), this.ComboTexture.mss() + StringTable.Lookup(1402516218)));
            this.NumberLabel.SetFlipVertical(manager.Scoring.exr.pox(column, StringTable.Lookup(1402516218), this.NumberLabel.IsFlippedVertical()));
            this.byu(this.NumberLabel);

            // When the lookup finds no label texture, the number label's texture is used instead.
            this.LabelSprite = new AnimatedSprite2(this.byu(string.Format(StringTable.Lookup(1402555059), column), this.ComboTexture.mss() + StringTable.Lookup(1402475308)) ?? this.NumberLabel.Frames, SpriteType.Native, this.NumberLabel.Origin, Origin2.Audio, this.Position, 0.7975f, false, Microsoft.Xna.Framework.Graphics.Color.White);
            this.LabelSprite.Opacity = this.NumberLabel.Opacity;
            // Its visibility is the inverse of the number sprite's setting for the same column.
            this.LabelSprite.SetFlipVertical(!manager.Scoring.exr.pox(column, StringTable.Lookup(1402475308), true));
            this.byu(this.LabelSprite);
            this.Decorations.Add(this.LabelSprite);

            this.NumberSprite = new AnimatedSprite2(this.byu(string.Format(StringTable.Lookup(1402554975), column), this.ComboTexture.mss() + StringTable.Lookup(1402516180)), SpriteType.Native, this.NumberLabel.Origin, Origin2.Audio, this.Position, 0.795f, false, Microsoft.Xna.Framework.Graphics.Color.White);
            this.NumberSprite.Opacity = this.NumberLabel.Opacity;
            // The number sprite is built at 30 and does not advance its frames on its own.
            this.NumberSprite.SetFrameDelay(30d);
            this.NumberSprite.AutoAdvance = false;
            this.NumberSprite.SetFlipVertical(manager.Scoring.exr.pox(column, StringTable.Lookup(1402516180), true));
            this.byu(this.NumberSprite);
            this.Decorations.Add(this.NumberSprite);
        }
    }
}
