/*
 * Base for spinner-typed objects: fixes the position and base position at (256, 192), sets the
 * spinner type, adds NewCombo for beatmap format 8 and older, stores the sound and colours the
 * object grey.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal abstract class SpinnerObject : HitObject2
{
    protected SpinnerObject(HitObjectManager manager, int startTime, int endTime, HitObjectSoundType soundType) : base(manager)
    {
        this.Position = new Vector2(256f, 192f);
        this.BasePosition = this.Position;
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.Type = HitObjectType.Spinner;
        if (this.Game.Beatmap.formatVersion <= 8)
        {
            this.Type |= HitObjectType.NewCombo;
        }
        this.SoundType = soundType;
        this.Colour = Microsoft.Xna.Framework.Graphics.Color.Gray;
    }
}
