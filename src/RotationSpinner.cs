/*
 * Spinner hit object that counts how far the cursor turns around its centre and judges that count
 * at the end. On each frame, Process passes the gamefield cursor to TrackRotation. TrackRotation
 * adds the absolute angle turned, then works out whole spins and the progress against TimeScale.
 * After EndTime, JudgeSpins turns that progress into a result. Sprites and fades exist only when
 * the manager has a renderer, so the same logic also runs without drawing.
 */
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

    private double frameTime = 16.666666666666668;

    internal RotationSpinner(HitObjectManager manager, int startTime, int endTime, HitObjectSoundType soundType) : base(manager, startTime, endTime, soundType)
    {
        // Sprites and their transforms are made only when there is a renderer; timing is set up
        // either way.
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

    public override int ComboNumber
    {
        get
        {
            // Always 1; writes are ignored.
            return 1;
        }
        set
        {
        }
    }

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

    internal override void Process()
    {
        // The first frame past EndTime adds no rotation and judges the spins counted so far.
        TrackRotation(InputState.gamefieldPosition, TimingHelper.CurrentTime);
        if (!IsJudged && TimingHelper.CurrentTime > EndTime)
            Judge(JudgeSpins());
    }

    /// <summary>
    /// Clicks don't judge a spinner; only the spins counted by Process do.
    /// </summary>
    internal override HitResult CheckHit(Vector2 position)
    {
        return HitResult.None;
    }

    private void LoadSprites()
    {
        Background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402502909), fenvivik.Graphics.Skinning.SkinSource.All, null), SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime), false, Microsoft.Xna.Framework.Graphics.Color.White, null);
        // Drawn at three times its scale, and turned by each frame's signed delta in
        // TrackRotation.
        Background.Scale = 3f;
        Decorations.Add(Background);
        // No line names the arrow's art, so it is a blank placeholder that carries the spinner's fades.
        Arrow = new Sprite(null, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position, SpriteManager2.GetDepth(StartTime), false, Microsoft.Xna.Framework.Graphics.Color.White, null);
        Decorations.Add(Arrow);
        // Spin counter placed 120 units below the centre and updated on every tracked frame.
        Track = new DigitSprite(string.Empty, SkinResources.DefaultSkin.FontHitCircle, SkinResources.DefaultSkin.FontHitCircleOverlap, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Position + new Vector2(0f, 120f), SpriteManager2.GetDepth(StartTime - 1), false, Microsoft.Xna.Framework.Graphics.Color.White);
        Decorations.Add(Track);
    }

    /// <summary>
    /// Spins needed for a clear: the manager's rotations a second over the spinner's length.
    /// </summary>
    private void InitializeTiming()
    {
        // Example: a ratio of 1.5 over 4000 ms needs 6 spins; a 500 ms spinner would need 0.75,
        // which is raised to the floor of 1.
        TimeScale = System.Math.Max(1.0, Game.SpinnerRotationRatio * Length / 1000.0);
        state = SpinnerState.Waiting;
        spinsCompleted = 0;
        totalRotation = 0;
    }

    private void LoadTransforms()
    {
        // Each decoration gets its own clone of the fade-in, then fades out over half of
        // FadeInDuration, starting at EndTime.
        fadeEffect = new Transformation(TransformType.Fade, 0f, 1f, StartTime - HitObjectManager.FadeInDuration, StartTime, EasingType.None);
        foreach (Sprite sprite in Decorations)
        {
            sprite.Transformations.Add(fadeEffect.Clone());
            sprite.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, EndTime, EndTime + HitObjectManager.FadeInDuration / 2, EasingType.None));
        }
    }

    /// <summary>
    /// Adds the angle the cursor turned about the centre since the last frame; a frame turns at most a quarter turn.
    /// </summary>
    internal void TrackRotation(Vector2 cursor, int time)
    {
        // Nothing counts outside the spinner's time or after it has been judged.
        if (time < StartTime || time > EndTime || IsJudged)
            return;
        Vector2 d = cursor - Position;
        double angle = System.Math.Atan2(d.Y, d.X);
        // The first tracked frame only records the angle, because there is no earlier angle to
        // compare with.
        if (state == SpinnerState.Waiting)
            state = SpinnerState.Spinning;
        else
        {
            double delta = angle - lastAngle;
            // Wraps the change into the range -π to π, so crossing the ±π seam counts as a small
            // turn: 170° to -170° is +20°, not -340°.
            if (delta > System.Math.PI) delta -= 2 * System.Math.PI;
            if (delta < -System.Math.PI) delta += 2 * System.Math.PI;
            delta = System.Math.Max(-System.Math.PI / 2, System.Math.Min(System.Math.PI / 2, delta));
            // Direction does not matter and reversals also count, because the absolute angle is
            // added.
            totalRotation += System.Math.Abs(delta);
            // Measured in radians per millisecond; a repeated timestamp keeps the previous value
            // instead of dividing by zero.
            angularVelocity = time > lastTime ? System.Math.Abs(delta) / (time - lastTime) : angularVelocity;
            if (Background != null)
                Background.Rotation += (float)delta;
        }
        lastAngle = angle;
        lastTime = time;
        // Example: with TimeScale 6, turning 8π gives 4 spins and a Progress of about 0.67.
        spinsCompleted = (int)(totalRotation / (2 * System.Math.PI));
        Progress = spinsCompleted / TimeScale;
        if (Progress >= 1 && state == SpinnerState.Spinning)
            state = SpinnerState.Cleared;
        if (Track != null)
            Track.SetText(spinsCompleted.ToString());
    }

    /// <summary>
    /// A full clear is a 300, most of one a 100, a start a 50, else a miss.
    /// </summary>
    internal HitResult JudgeSpins()
    {
        // Example: a Progress of 0.67 falls between 0.25 and 0.75 and gives Hit50.
        state = SpinnerState.Finished;
        if (Progress >= 1)
            return HitResult.Hit300;
        if (Progress >= 0.75)
            return HitResult.Hit100;
        if (Progress >= 0.25)
            return HitResult.Hit50;
        return HitResult.Miss;
    }
}
