using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal partial class RotationSpinner : SpinnerObject
{
    protected Sprite Background;

    private bool started = false;

    protected Transformation fadeEffect;

    private double lastAngle = 0.0;

    private int rotationCount = 0;

    private double angularVelocity = 0.0;

    internal int Repeat;

    private double totalRotation = 0.0;

    private int lastTime = 0;

    protected Sprite Arrow;

    protected DigitSprite Track;

    private Sprite glow;

    private Sprite topLayer;

    private Sprite middleLayer;

    private Sprite middleLayer2;

    private Sprite bottomLayer;

    private Sprite approachCircle;

    private Sprite clearText;

    private Sprite spinText;

    private Sprite rpmBackground;

    private DigitSprite bonusCounter;

    internal double TimeScale;

    protected double Progress;

    private int spinsCompleted;

    private SpinnerState state;

    private float rotationSpeed;

    protected Vector2 CurrentPoint;

    protected int Spokes = 45;

    /// <summary>
    /// One 60 Hz frame, in milliseconds.
    /// </summary>
    private double frameTime = 16.666666666666668;

    /// <summary>
    /// Sprites and transforms are built only when a renderer exists, so headless scoring still sets
    /// up timing.
    /// </summary>
    internal RotationSpinner(HitObjectManager manager, int startTime, int endTime, HitObjectSoundType soundType) : base(manager, startTime, endTime, soundType)
    {
        if (manager.Renderer != null)
        {
            this.LoadSprites();
        }
        this.InitializeTiming();
        if (manager.Renderer != null)
        {
            this.LoadTransforms();
        }
    }

    /// <summary>
    /// A spinner always reports combo number 1, and assignments to it are ignored.
    /// </summary>
    public override int ComboNumber
    {
        get
        {
            return 1;
        }
        set
        {
        }
    }

    /// <summary>
    /// The spinner does not move, so its end position is its position.
    /// </summary>
    public override Vector2 EndPosition
    {
        get
        {
            return this.Position;
        }
        set
        {
            this.Position = value;
        }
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
