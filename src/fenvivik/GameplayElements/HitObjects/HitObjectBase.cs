using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace fenvivik.GameplayElements.HitObjects
{
    /// <summary>
    /// Timing, placement and sound data shared by every hit object.
    /// </summary>
    public abstract class HitObjectBase
    {
        public int StartTime;
        public int EndTime;
        public Vector2 Position;
        public HitObjectType Type;
        public HitObjectSoundType SoundType;
        public Color Colour = Color.White;
        public int SegmentCount = 1;
        public double SpatialLength;

        public int Length
        {
            get { return EndTime - StartTime; }
        }

        public bool IsType(HitObjectType type)
        {
            return (Type & type) > 0;
        }

        public virtual bool NewCombo
        {
            get { return IsType(HitObjectType.NewCombo); }
            set { if (value) Type |= HitObjectType.NewCombo; else Type &= ~HitObjectType.NewCombo; }
        }

        public virtual int ComboNumber { get; set; }

        public virtual Vector2 EndPosition
        {
            get { return Position; }
            set { }
        }

        /// <summary>
        /// Where the object is at a time: its start before it ends, its end position after.
        /// </summary>
        public virtual Vector2 PositionAtTime(int time)
        {
            return time >= EndTime ? EndPosition : Position;
        }
    }
}
