/*
 * A slider hit object: a path through control points that a ball follows, possibly back and forth
 * several times, scored by ticks along the way. GenerateSegments turns the control points, with
 * the head always first, into line segments. SpliceSegments cuts or extends them to SpatialLength,
 * and the lengths are summed into SegmentLengths. Recalculate runs these in that order, sets the
 * end position and end time, and lays out the ball's motion with PlaceBall. PositionAtTime and
 * PositionAtDistance read that path and rebuild it when it is missing. CheckHit only marks the
 * head as pressed; Process records ticks and judges the whole slider after its end.
 */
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
    private BodyTrack bodyTrack;
    /// <summary>
    /// One batch renderer shared by every slider's body, made on the first draw.
    /// </summary>
    private static BatchRenderer bodyRenderer;

    internal SliderObject(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType type, int segmentCount, double spatialLength, List<Vector2> points, List<HitObjectSoundType> sliderSoundTypes, int comboOffset) : base(manager)
    {
        CurveType = type;
        OriginalCurve = type;
        StackIndex = comboOffset;

        // Game.Renderer is null when nothing is drawn; then no sprites are made and the sprite
        // fields stay null.
        Timer = Game.Renderer;

        StartTime = startTime;
        // EndTime equals the start until Recalculate(true) sets it from the length and speed.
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
            // The caller's list is kept, not copied, so inserting the head below changes that list
            // too.
            ControlPoints = points;
            if (ControlPoints.Count > 0)
            {
                // The head position is put in front when the first point differs from it, so the
                // path always starts at the head.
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
        // SegmentCount is the number of passes along the path and is at least 1; a count of 0 or
        // below becomes 1.
        SegmentCount = Math.Max(1, segmentCount);
        HasNoSoundTypes = (sliderSoundTypes == null || sliderSoundTypes.Count == 0);
        if (!HasNoSoundTypes)
        {
            SoundTypes = sliderSoundTypes;
            // Edge samples get room for segmentCount + 1 entries: the start, each repeat and the
            // end.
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
        if (Timer != null)
        {
            CreateHeadCircle();
            BodySprite = new AnimatedSprite2(TextureLoader.LoadAnimation("sliderb0", SkinSource.All, true), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.99f, false, Color.TransparentWhite, this);
            BodySprite.ResetAnimation();
            pTexture[] temp = TextureLoader.LoadAnimation("sliderfollowcircle", SkinSource.All, false);
            // The follow circle takes its skin colour and extra sprites only when the texture
            // comes from the Fenvivik skin.
            bool isFenvivikSkin = temp[0].Source == SkinSource.Fenvivik;
            HeadSprite2 = new AnimatedSprite2(temp, SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.99f, false, isFenvivikSkin ? SkinResources.GetSkinColour("SliderFollowCircle", true) : Color.White, this);
            HeadSprite2.hag = true;
            if (isFenvivikSkin)
            {
                HeadOverlay = new Sprite(TextureLoader.Load("hit200-0", SkinSource.All, null), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 1f, false, Color.White, null)
                {
                    Additive = true
                };
                HeadGlow = new Sprite(TextureLoader.Load("sliderfollowcircle-fg", SkinSource.All, null), SpriteType.Centre, Anchor.Centre, Origin2.Repeat, Position, 0.98f, false, new Color(5, 5, 5), null);
            }

            // Its depth comes from EndTime + 10, and EndTime is still the start time at this
            // point.
            EndMarker = new Sprite(null, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Repeat, Position, SpriteManager2.GetDepth((float)(EndTime + 10)), false, Color.White, null)
            {
                IsSelected = false
            };
        }
    }

    /// <summary>
    /// The static buffer pool is set up and ClearBufferPool runs once. It is also registered with GameBase so
    /// that it runs again later.
    /// </summary>
    static SliderObject()
    {
        bufferPool = new Stack<RenderTargetBuffer>();
        ClearBufferPool();
        GameBase.AddResizeHandler(ClearBufferPool);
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

    /// <summary>
    /// Shared by all sliders; only ClearBufferPool empties it.
    /// </summary>
    private static Stack<RenderTargetBuffer> bufferPool;
    internal bool IsTicked;
    private bool isTracking;
    private Vector2 lastCursorPosition;
    internal bool IsStacked;
    private bool wasTracking;
    private int lastTickTime;
    /// <summary>
    /// Set by CheckHit on a press at the head, and counted as one extra hit in Process.
    /// </summary>
    private bool isHeld;
    private MouseButtons heldButtons;
    internal int RepeatCount;
    /// <summary>
    /// Process uses it as the index of the next tick to record.
    /// </summary>
    private int lastRepeat;
    internal bool HasTicks;
    private int tickCount;
    internal int Repeats2;
    /// <summary>
    /// One entry per tick, made by the first Process call at or after the start.
    /// </summary>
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

    public override Vector2 PositionAtTime(int time)
    {
        if (this.CurvePoints == null)
        {
            this.Recalculate(true);
        }

        // Before the start or after the end the base class answers.
        if (time < StartTime || time > EndTime)
        {
            return base.PositionAtTime(time);
        }
        // num3 counts passes done: the elapsed time over the duration of one pass, and odd whole
        // parts run backwards. With Length 600 and two passes, each pass takes 300 ms, so 150 ms
        // gives 0.5 (halfway out) and 450 ms gives 1.5, which becomes 0.5 on the way back.
        float num3 = (float)(time - StartTime) / ((float)Length / (float)SegmentCount);
        if (num3 % 2f > 1)
        {
            num3 = 1 - num3 % 1;
        }
        else
        {
            num3 %= 1;
        }
        // The fraction of the path becomes a distance: half of a 300-unit path is 150 units.
        float arg = (float)(SpatialLength * num3);
        return PositionAtDistance(arg);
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

    /// <summary>
    /// Ticks fall every scoring-point distance along the path (at least the end); each counts when the
    /// cursor is within the follow radius of the ball at its time. At the end the head and ticks give the judgement.
    /// </summary>
    internal override void Process()
    {
        int now = TimingHelper.CurrentTime;
        if (IsJudged || now < StartTime)
            return;
        if (TickHits == null)
        {
            // There is one tick per scoring-point distance over all passes, and at least one: a
            // 300-unit path with two passes and a distance of 100 gives 6 ticks.
            tickCount = Math.Max(1, (int)(SpatialLength * SegmentCount / HitObjectManager.SliderScoringPointDistance));
            TickHits = new bool[tickCount];
            lastRepeat = 0;
        }
        // Tracking means the cursor is within 2.4 radii of the ball; after the end, the ball's
        // position at EndTime is used.
        isTracking = Vector2.Distance(InputState.gamefieldPosition, PositionAtTime(Math.Min(now, EndTime))) <= Game.HitObjectRadius * 2.4f;
        // Tick k (counting from 1) falls at StartTime + Length * k / tickCount, with the product
        // taken in long. Every tick passed since the last frame takes the current tracking state.
        while (lastRepeat < tickCount && StartTime + (long)Length * (lastRepeat + 1) / tickCount <= now)
            TickHits[lastRepeat++] = isTracking;
        if (now <= EndTime)
            return;
        int hits = isHeld ? 1 : 0;
        foreach (bool hit in TickHits)
            hits += hit ? 1 : 0;
        // The head press counts as one more possible hit. With 6 ticks, the head held and 5 ticks
        // tracked, the ratio is 6 / 7, about 0.86, giving Hit100; all 7 give Hit300, and none
        // gives Miss.
        double ratio = (double)hits / (tickCount + 1);
        Judge(ratio >= 1 ? HitResult.Hit300 : ratio >= 0.5 ? HitResult.Hit100 : ratio > 0 ? HitResult.Hit50 : HitResult.Miss);
    }

    /// <summary>
    /// A press on the head in its window starts the slider; the judgement itself comes at the end.
    /// </summary>
    internal override HitResult CheckHit(Vector2 position)
    {
        int now = TimingHelper.CurrentTime;
        // The head counts only once, for a press within the 50 window on either side of the start
        // and within one radius of the head.
        if (!isHeld && Math.Abs(now - StartTime) <= Game.HitWindow50 && Vector2.Distance(position, Position) <= Game.HitObjectRadius)
            isHeld = true;
        return HitResult.None;
    }

    /// <summary>
    /// Samples per Catmull span and per Bezier run.
    /// </summary>
    private const int BezierSteps = 24;

    internal void SetColour(Color colour)
    {
        Colour = colour;
        // ComboInfo exists only when sprites were made.
        if (ComboInfo != null)
            ComboInfo.SetColour(colour);
    }

    /// <summary>
    /// The head circle carries the combo number and the head's sprites.
    /// </summary>
    private void CreateHeadCircle()
    {
        ComboInfo = new HitCircle(Game, Position, StartTime, NewCombo, SoundType, StackIndex);
        // The head's sprites are added to the slider's own decorations.
        Decorations.AddRange(ComboInfo.Decorations);
    }

    /// <summary>
    /// Render targets are sized to the window, so the pool is emptied whenever it changes size.
    /// </summary>
    private static void ClearBufferPool()
    {
        while (bufferPool.Count > 0)
            bufferPool.Pop().Dispose();
    }

    /// <summary>
    /// The slider's speed in playfield units a second at its start.
    /// </summary>
    internal double Acceleration()
    {
        // Without a beatmap the speed is 0, which makes CalculateEndTime keep the current end.
        return Game.Beatmap != null ? Game.SliderVelocityAt(StartTime) : 0;
    }

    internal int CalculateEndTime()
    {
        double velocity = Acceleration();
        // End = start + passes × length × 1000 / speed; a 200-unit path with two passes at 400
        // units a second ends 1000 ms after the start.
        return velocity > 0 ? StartTime + (int)(SegmentCount * SpatialLength * 1000 / velocity) : EndTime;
    }

    /// <summary>
    /// The full path through the control points as line segments: straight for Linear, a circular arc through three
    /// points for PerfectCurve, Catmull-Rom through the points for Catmull, and for Bezier one curve per run of points,
    /// a repeated point starting a new run.
    /// </summary>
    internal void GenerateSegments()
    {
        List<Vector2> path = new List<Vector2>();
        List<Vector2> points = ControlPoints;
        // A PerfectCurve needs exactly three points that are not in a line; otherwise it drops
        // through to the last branch and is built as a Bezier.
        if (CurveType == CurveType.PerfectCurve && points.Count == 3 && ArcPoints(points[0], points[1], points[2], path))
        {
        }
        else if (CurveType == CurveType.Linear)
            path.AddRange(points);
        else if (CurveType == CurveType.Catmull)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                // The first and last spans reuse their own end point as the missing neighbour.
                Vector2 p0 = points[Math.Max(0, i - 1)], p1 = points[i], p2 = points[i + 1], p3 = points[Math.Min(points.Count - 1, i + 2)];
                for (int step = 0; step < BezierSteps; step++)
                    path.Add(CatmullRomAt(p0, p1, p2, p3, (float)step / BezierSteps));
            }
            // Each span samples t from 0 up to just below 1, so the last point is added here.
            path.Add(points[points.Count - 1]);
        }
        else
        {
            int start = 0;
            for (int i = 1; i <= points.Count; i++)
            {
                // A run ends at the end of the list or where a point repeats the one before it.
                // For A, B, B, C the runs are A-B and B-C, so the doubled point becomes a corner.
                if (i < points.Count && points[i] != points[i - 1])
                    continue;
                List<Vector2> run = points.GetRange(start, i - start);
                // Each run gives 25 samples, both ends included; the joint point then appears
                // twice, and the segment loop drops the zero-length step.
                for (int step = 0; step <= BezierSteps; step++)
                    path.Add(BezierAt(run, (float)step / BezierSteps));
                start = i;
            }
        }
        CurvePoints = new List<PathSegment>();
        for (int i = 1; i < path.Count; i++)
        {
            // Zero-length steps are skipped, so no segment has length 0 unless the fallback below
            // is used.
            if (path[i] != path[i - 1])
                CurvePoints.Add(new PathSegment(path[i - 1], path[i]));
        }
        if (CurvePoints.Count == 0)
            CurvePoints.Add(new PathSegment(Position, Position));
    }

    private static Vector2 CatmullRomAt(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        // Uniform Catmull-Rom: t = 0 gives p1 and t = 1 gives p2.
        return ((p1 * 2f) + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
    }

    private static Vector2 BezierAt(List<Vector2> points, float t)
    {
        Vector2[] work = points.ToArray();
        // De Casteljau on a copy: each round blends neighbours at t and shortens the list by one
        // until a single point is left.
        for (int n = work.Length - 1; n > 0; n--)
        {
            for (int i = 0; i < n; i++)
                work[i] = work[i] + (work[i + 1] - work[i]) * t;
        }
        return work[0];
    }

    /// <summary>
    /// Points along the circle through a, b and c from a to c by way of b; false when they are in a line.
    /// </summary>
    private static bool ArcPoints(Vector2 a, Vector2 b, Vector2 c, List<Vector2> path)
    {
        // d is zero exactly when the three points are in a line; below 0.001 they are treated as
        // in a line.
        float d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
        if (Math.Abs(d) < 0.001f)
            return false;
        float aa = a.X * a.X + a.Y * a.Y, bb = b.X * b.X + b.Y * b.Y, cc = c.X * c.X + c.Y * c.Y;
        // The centre of the circle through all three points.
        Vector2 centre = new Vector2((aa * (b.Y - c.Y) + bb * (c.Y - a.Y) + cc * (a.Y - b.Y)) / d, (aa * (c.X - b.X) + bb * (a.X - c.X) + cc * (b.X - a.X)) / d);
        float radius = Vector2.Distance(a, centre);
        double start = Math.Atan2(a.Y - centre.Y, a.X - centre.X), end = Math.Atan2(c.Y - centre.Y, c.X - centre.X);
        // The turn direction is the side b lies on of the chord a-c.
        bool clockwise = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) < 0;
        while (!clockwise && end < start) end += 2 * Math.PI;
        while (clockwise && end > start) end -= 2 * Math.PI;
        // The end angle was moved by whole turns so the sweep runs the way b lies. Steps come to
        // about one per 4 units of arc, at least 2: a half circle of radius 50 is about 157 units
        // long, giving 39 steps.
        int steps = Math.Max(2, (int)(Math.Abs(end - start) * radius / 4));
        for (int i = 0; i <= steps; i++)
        {
            double angle = start + (end - start) * i / steps;
            path.Add(centre + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius);
        }
        return true;
    }

    /// <summary>
    /// The path cut (or the last segment extended) to the spatial length; a length of 0 keeps the full path.
    /// </summary>
    internal List<PathSegment> SpliceSegments()
    {
        if (CurvePoints == null)
            GenerateSegments();
        List<PathSegment> result = new List<PathSegment>();
        double remaining = SpatialLength;
        for (int i = 0; i < CurvePoints.Count; i++)
        {
            // Clones keep CurvePoints itself unchanged.
            PathSegment segment = (PathSegment)CurvePoints[i].Clone();
            float length = Vector2.Distance(segment.Start, segment.End);
            // A segment is cut when it reaches the remaining length, and the last one is also
            // stretched to it. With segments of 100 and 100, a length of 150 cuts the second in
            // half, and a length of 250 stretches it to 150.
            if (SpatialLength > 0 && (length >= remaining || i == CurvePoints.Count - 1) && length > 0)
            {
                segment.End = segment.Start + (segment.End - segment.Start) * (float)(remaining / length);
                result.Add(segment);
                break;
            }
            result.Add(segment);
            remaining -= length;
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the path from the control points; with updateTiming the end time follows the length and speed.
    /// </summary>
    internal void Recalculate(bool updateTiming)
    {
        GenerateSegments();
        // A length of 0 or below is replaced by the full path's length before cutting.
        if (SpatialLength <= 0)
        {
            foreach (PathSegment segment in CurvePoints)
                SpatialLength += Vector2.Distance(segment.Start, segment.End);
        }
        CurvePoints = SpliceSegments();
        SegmentLengths = new List<double>(CurvePoints.Count);
        double total = 0;
        foreach (PathSegment segment in CurvePoints)
            SegmentLengths.Add(total += Vector2.Distance(segment.Start, segment.End));
        lastSegment = CurvePoints[CurvePoints.Count - 1];
        // After an odd number of passes the ball ends at the tail; after an even number it ends
        // back at the head.
        EndPosition = SegmentCount % 2 == 1 ? lastSegment.End : Position;
        if (updateTiming)
            EndTime = CalculateEndTime();
        if (BodySprite != null)
            PlaceBall();
    }

    /// <summary>
    /// The ball and follow circle show on the playfield from start to end, running the path and back on repeats;
    /// both start with a clear tint (alpha 0), so they take full alpha here. The body fades in with the head and out at the end.
    /// </summary>
    private void PlaceBall()
    {
        // pass is the time of one run along the path; total is kept above zero for the divisions
        // below.
        double pass = (double)(EndTime - StartTime) / SegmentCount, total = Math.Max(double.Epsilon, SegmentLengths[SegmentLengths.Count - 1]);
        if (bodyTrack == null)
            Decorations.Add(bodyTrack = new BodyTrack(this));
        bodyTrack.Transformations.Clear();
        // The body copies the first transformation of the head's number sprite, and fades out over
        // half of FadeInDuration after the end.
        bodyTrack.Transformations.Add(ComboInfo.NumberSprite.Transformations[0].Clone());
        bodyTrack.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, EndTime, EndTime + HitObjectManager.FadeInDuration / 2, EasingType.None));
        foreach (Sprite sprite in new Sprite[] { BodySprite, HeadSprite2 })
        {
            if (!Decorations.Contains(sprite))
                Decorations.Add(sprite);
            sprite.Field = SpriteType.Gamefield;
            sprite.Tint.A = 255;
            // Old movements are removed so that repeated recalculation does not stack them.
            sprite.Transformations.RemoveAll(t => t.Type == TransformType.Movement);
            for (int r = 0; r < SegmentCount; r++)
            {
                bool back = r % 2 == 1;
                for (int i = 0; i < CurvePoints.Count; i++)
                {
                    int j = back ? CurvePoints.Count - 1 - i : i;
                    // On a back pass the segments run in reverse and distances count from the
                    // tail. With totals [100, 150], 500 ms passes and r = 1, segment 1 covers 0 to
                    // 50 units back, moving from its end to its start between 500 and 666 ms after
                    // the start.
                    double a = j > 0 ? SegmentLengths[j - 1] : 0, b = SegmentLengths[j], from = back ? total - b : a, to = back ? total - a : b;
                    PathSegment s = CurvePoints[j];
                    sprite.Transformations.Add(new Transformation(back ? s.End : s.Start, back ? s.Start : s.End, StartTime + (int)(pass * (r + from / total)), StartTime + (int)(pass * (r + to / total))));
                }
            }
        }
    }

    /// <summary>
    /// The body: the path in the slider's colour as wide as its circles, drawn in its place among the sprites (under the head).
    /// </summary>
    private sealed class BodyTrack : Sprite
    {
        private readonly SliderObject slider;

        internal BodyTrack(SliderObject slider) : base(null, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, slider.Position, SpriteManager2.GetDepth(slider.StartTime + 1), false, Color.White, null)
        {
            this.slider = slider;
        }

        internal override void Draw(SpriteManager2 manager)
        {
            // The sprite's opacity and the manager's opacity, scale and alpha all dim the body; at
            // zero nothing is drawn.
            float alpha = Opacity * manager.Opacity * manager.Scale * (1f - manager.Alpha);
            if (alpha <= 0f)
                return;
            if (bodyRenderer == null)
                bodyRenderer = new BatchRenderer();
            Vector2 offset = manager.ToScreenOffset();
            // On every draw the segments are moved to screen space and shifted by the manager's
            // offset.
            slider.drawnSegments = slider.CurvePoints.ConvertAll(s => new PathSegment(FieldToScreen(s.Start) + offset, FieldToScreen(s.End) + offset));
            manager.GetBatch().Draw();
            Color c = slider.Colour;
            // The width is the circle diameter scaled by the window ratio, and the colour's own
            // alpha is multiplied by the computed alpha.
            bodyRenderer.DrawBatch(slider.drawnSegments, null, slider.Game.HitObjectRadius * 2f * GameBase.Window.GetRatio(), new Color(c.R, c.G, c.B, (byte)(alpha * c.A)));
        }
    }

    /// <summary>
    /// The point at a distance along the path.
    /// </summary>
    private Vector2 PositionAtDistance(float distance)
    {
        if (SegmentLengths == null)
            Recalculate(false);
        for (int i = 0; i < CurvePoints.Count; i++)
        {
            // The first segment whose running total reaches the distance is used, and the last
            // segment takes any larger distance. With totals [100, 150], a distance of 120 lands
            // 40% along segment 1.
            if (SegmentLengths[i] < distance && i < CurvePoints.Count - 1)
                continue;
            PathSegment segment = CurvePoints[i];
            double from = i > 0 ? SegmentLengths[i - 1] : 0, length = SegmentLengths[i] - from;
            // Distances past the end are clamped to the segment's end, and a zero-length segment
            // gives its start.
            return length > 0 ? segment.Start + (segment.End - segment.Start) * (float)Math.Min(1, (distance - from) / length) : segment.Start;
        }
        return Position;
    }

    /// <summary>
    /// After a sample change each edge (start, repeats, end) has a sample set and an addition set again.
    /// </summary>
    internal void FillEdgeSamples()
    {
        // The lists are padded with HitObjectItem.None to SegmentCount + 1 entries; two passes
        // need three (start, one repeat, end). Longer lists stay as they are.
        while (SegmentSamples.Count < SegmentCount + 1)
            SegmentSamples.Add(HitObjectItem.None);
        while (RepeatSamples.Count < SegmentCount + 1)
            RepeatSamples.Add(HitObjectItem.None);
    }
}
