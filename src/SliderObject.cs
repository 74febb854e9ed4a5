using System;
using System.Collections.Generic;
using System.ExtensionMethods;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Sprites;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Helpers;
using fenvivik.GameplayElements;
using System.Windows.Forms;
using fenvivik.Audio;
using fenvivik.Input;
using fenvivik.Graphics;

internal partial class SliderObject : TimedHitObject
{
    internal readonly AnimatedSprite2 HeadSprite2;
    internal readonly Sprite HeadOverlay;
    internal readonly Sprite HeadGlow;
    internal readonly List<Spinner> Sections;
    internal readonly AnimatedSprite2 BodySprite;
    protected SpriteManager2 Timer;
    internal CurveType CurveType;
    internal Sprite EndMarker;
    private RenderTargetBuffer renderBuffer;
    internal List<Vector2> ControlPoints;
    internal List<PathSegment> CurvePoints;
    private List<PathSegment> cachedSegments;
    private List<PathSegment> drawnSegments;
    private Dictionary<int, int> segmentStarts;
    private Dictionary<int, int> segmentEnds;
    private PathSegment lastSegment;
    private int segmentIndex;
    private int drawnCount;
    private int lastDrawTime;
    private int bufferWidth;
    private int bufferHeight;
    private bool bufferDirty;
    internal double TravelRatio;
    internal List<double> SegmentLengths;
    internal HitCircle ComboInfo;
    private Vector2 endPosition;
    private Vector2 trackPosition;

    /// <summary>
    /// Builds a slider. The control points always begin with the start position, and an empty or
    /// null list becomes that single point.
    /// </summary>
    internal SliderObject(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType type, int segmentCount, double spatialLength, List<Vector2> points, List<HitObjectSoundType> sliderSoundTypes, int comboOffset) : base(manager)
    {
        CurveType = type;
        OriginalCurve = type;
        StackIndex = comboOffset;

        Timer = Game.Renderer;

        StartTime = startTime;
        EndTime = startTime;
        Position = position;
        BasePosition = position;
        EndPosition = position;
        SoundType = soundType;
        if (points == null)
        {
            ControlPoints = new List<Vector2>();
            ControlPoints.Add(Position);
        }
        else
        {
            ControlPoints = points;
            if (ControlPoints.Count > 0)
            {
                // The start position is prepended only when it differs, so lists that already
                // begin there get no duplicate.
                if (ControlPoints[0] != Position)
                {
                    ControlPoints.Insert(0, Position);
                }
            }
            else
            {
                ControlPoints.Add(Position);
            }
        }
        // The segment count is clamped to at least 1, which keeps the division in PositionAtTime
        // from hitting zero.
        SegmentCount = Math.Max(1, segmentCount);
        HasNoSoundTypes = (sliderSoundTypes == null || sliderSoundTypes.Count == 0);
        if (!HasNoSoundTypes)
        {
            SoundTypes = sliderSoundTypes;
            // Sample lists hold one entry more than the segment count. For example, 2 segments
            // give 3 entries, one for each edge.
            SegmentSamples = new List<HitObjectItem>(segmentCount + 1);
            RepeatSamples = new List<HitObjectItem>(segmentCount + 1);
        }
        SpatialLength = spatialLength;
        IsHit = true;
        Sections = new List<Spinner>();
        Type = HitObjectType.Slider;
        if (newCombo)
        {
            Type |= HitObjectType.NewCombo;
        }
        // Sprites are created only when a renderer exists, so objects without one carry no
        // sprites.
        if (Timer != null)
        {
            __naad534e1cfd7d1063063539f();
            BodySprite = new AnimatedSprite2(TextureLoader.LoadAnimation("sliderb0", SkinSource.All, true), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.99f, false, Color.TransparentWhite, this);
            BodySprite.ResetAnimation();
            pTexture[] temp = TextureLoader.LoadAnimation("sliderfollowcircle", SkinSource.All, false);
            // The follow circle takes its skin colour and extra sprites only when the texture
            // comes from the Fenvivik skin.
            bool isFenvivikSkin = temp[0].Source == SkinSource.Fenvivik;
            HeadSprite2 = new AnimatedSprite2(temp, SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.99f, false, isFenvivikSkin ? SkinResources.mde("SliderFollowCircle", true) : Color.White, this);
            HeadSprite2.hag = true;
            if (isFenvivikSkin)
            {
                HeadOverlay = new Sprite(TextureLoader.Load("hit200-0", SkinSource.All, null), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 1f, false, Color.White, null)
                {
                    Additive = true
                };
                HeadGlow = new Sprite(TextureLoader.Load("sliderfollowcircle-fg", SkinSource.All, null), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.98f, false, new Color(5, 5, 5), null);
            }

            // The end marker is placed at the depth for EndTime+10, so it sits apart from the
            // slider's other sprites.
            EndMarker = new Sprite(null, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Repeat, Position, SpriteManager2.GetDepth((float)(EndTime + 10)), false, Color.White, null)
            {
                IsSelected = false
            };
        }
    }

    /// <summary>
    /// The static buffer pool is set up and rfv runs once. It is also registered with GameBase so
    /// that it runs again later.
    /// </summary>
    static SliderObject()
    {
        bufferPool = new Stack<RenderTargetBuffer>();
        rfv();
        GameBase.AddResizeHandler(rfv);
    }

    public override Vector2 EndPosition
    {
        get
        {
            return endPosition;
        }
        set
        {
            endPosition = value;
        }
    }

    private static Stack<RenderTargetBuffer> bufferPool;
    internal bool IsTicked;
    private bool isTracking;
    private Vector2 lastCursorPosition;
    internal bool IsStacked;
    private bool wasTracking;
    private int lastTickTime;
    private bool isHeld;
    private MouseButtons heldButtons;
    internal int RepeatCount;
    private int lastRepeat;
    internal bool HasTicks;
    private int tickCount;
    internal int Repeats2;
    internal bool[] TickHits;

    public override int ComboNumber
    {
        get
        {
            return ComboInfo.ComboNumber;
        }
        set
        {
            ComboInfo.ComboNumber = value;
        }
    }

    /// <summary>
    /// The path is built on first use. Times outside the slider fall back to the base position.
    /// </summary>
    public override Vector2 PositionAtTime(int time)
    {
        if (this.CurvePoints == null)
        {
            this.__ndbb8aba5cf1ab5e83c029f9b(true);
        }

        if (time < StartTime || time > EndTime)
        {
            return base.PositionAtTime(time);
        }
        // Progress is counted in segments. Odd segments run backwards, so the ball bounces. For
        // example, 1.25 segments gives 0.75 of the length.
        float num3 = (float)(time - StartTime) / ((float)Length / (float)SegmentCount);
        if (num3 % 2f > 1)
        {
            num3 = 1 - num3 % 1;
        }
        else
        {
            num3 %= 1;
        }
        // Progress is turned into a distance along the path before the position lookup.
        float arg = (float)(SpatialLength * num3);
        return lmf(arg);
    }

    internal List<int> TickIndexes = new List<int>();
    internal List<int> RepeatIndexes = new List<int>();
    public List<HitObjectSoundType> SoundTypes = new List<HitObjectSoundType>();
    public List<HitObjectItem> SegmentSamples = new List<HitObjectItem>();
    public List<HitObjectItem> RepeatSamples = new List<HitObjectItem>();

    [Serializable]
    private sealed class DelegateCache
    {
        public static Action<Sprite> ApplyToSprite;
        public static readonly DelegateCache Instance = new DelegateCache();
        public static Predicate<HitCircle> MatchCombo;
        public static Predicate<Transformation> MatchSegment;
        public static VoidDelegate OnHitCallback;
        public static Action<HitCircle> ApplyToCombo;
        public static Predicate<Transformation> MatchRemoved;
        public static Action<Spinner> ApplyToSlice;
        public static Predicate<Transformation> MatchTail;
        public static Action<Spinner> ApplyToTail;
    }

    private sealed class IndexHolder
    {
        public int Index;
    }

    private sealed class TimeHolder
    {
        public double Time;
        public SliderObject Slider;
    }

    private sealed class SegmentHolder
    {
        public SliderObject Slider;
        public float Offset;
        public int Index;
        public Predicate<double> Match;
    }

    private sealed class PointHolder
    {
        public Vector2 Point;
    }

    internal double TimeOffset;
    private Vector2 ballPosition;
    internal bool IsReversed2;
    internal CurveType OriginalCurve;
    private float snakeProgress;
    internal bool HasNoSoundTypes = true;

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
