internal sealed partial class SlidingPanel : fenvivik.Framework.GameComponent
{
	private MatrixElement mode;
	private InputMode inputMode = InputMode.Fade;
	internal bool AllowScroll = true;
	internal bool IsMoving;
	internal float TargetOpacity;
	private readonly Sprite hitArea;
	internal bool ShowScrollbar = true;
	internal bool AllowDrag = true;
	internal System.Collections.Generic.List<SpriteManager2> Children = new System.Collections.Generic.List<SpriteManager2>();
	internal bool IsOpen;
	private bool dragging;
	private Microsoft.Xna.Framework.Vector2 dragStart;
	private Microsoft.Xna.Framework.Vector2 dragOrigin;
	internal fenvivik.Graphics.Primitives.RectangleF Area;
	private float contentHeight;
	internal Microsoft.Xna.Framework.Vector2 Offset;
	internal float ScrollLimit;
	internal int LastUpdateTime;
	internal Microsoft.Xna.Framework.Vector2 TargetPosition;
	internal float Velocity;
	public float Depth = 1f;
	internal SpriteManager2 FrontBuffer;
	internal SpriteManager2 BackBuffer;
	private bool scrollable;
	private fenvivik_common.Helpers.VoidDelegate onStopped;
	private fenvivik_common.Helpers.VoidDelegate onScrolled;
	internal bool Locked;
	private bool scrollEnabled;
	private Microsoft.Xna.Framework.Vector2 lastMousePosition;
	internal Microsoft.Xna.Framework.Vector2 ScrollOffset = Microsoft.Xna.Framework.Vector2.Zero;
	private float friction = -0.98f;
	private bool wasDragging;
	internal double SpeedFactor = 2;
	private double lastDragTime;
	private bool pendingReset;
	/// <summary>
	/// Converts the integer rectangle to float and passes it to the main constructor.
	/// </summary>
	internal SlidingPanel(Microsoft.Xna.Framework.Rectangle rectangleF, Microsoft.Xna.Framework.Vector2 offset, bool lossless, float depth = 0, MatrixElement dt = MatrixElement.SlidingWindow) : this(new fenvivik.Graphics.Primitives.RectangleF(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height), offset, lossless, depth, dt)
	{
	}

	internal SlidingPanel(fenvivik.Graphics.Primitives.RectangleF rectangleF, Microsoft.Xna.Framework.Vector2 offset, bool lossless, float depth = 0, MatrixElement dt = MatrixElement.SlidingWindow) : base(fenvivik.GameBase.Instance)
	{
		mode = dt;
		qqj();
		FrontBuffer = new SpriteManager2(lossless);
		BackBuffer = new SpriteManager2(lossless);
		// A transparent clickable sprite placed in the front buffer, so it takes clicks without
		// being seen.
		hitArea = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Default, Anchor.TopLeft, Origin2.Default, Microsoft.Xna.Framework.Vector2.Zero, 1.1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite) { IsClickable = true, HoverEffect = new Transformation(Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.YellowGreen, 0, 0), hah = true, Scale = 1.6f };
		FrontBuffer.Add(hitArea);
		// Depth, offset and area are applied after the buffers exist, since they may reach into
		// them.
		emf(depth);
		emj(offset);
		emf(rectangleF);
	}

	protected override void Dispose(bool disposing)
	{
		qql();
		FrontBuffer.Dispose();
		BackBuffer.Dispose();
		// Child managers are disposed here, so none may be shared with another owner.
		Children.ForEach(child => child.Dispose());
		base.Dispose(disposing);
	}

	public override void Initialize()
	{
	}

	public override void Update()
	{
		if (qqi())
		{
			// Scrolling is allowed only while scrollEnabled is set and one of the two checks
			// passes.
			emh(scrollEnabled && (emk() || __n0df7ef46aebb3fb55ce64f9d()));
			if (!emf())
				emg(true);
		}
		else
		{
			// When the check fails, both flags are forced off so no state is left over.
			emh(false);
			emg(false);
		}

		// Stops early once velocity is within 0.01 of zero and the position has reached the
		// target, so an idle panel does no work.
		if (System.Math.Abs(Velocity) <= 0.01f && qqq() == TargetPosition)
			return;

		LastUpdateTime = fenvivik.GameBase.Time;
		float step = qqn();
		// The step is scaled by the frame time factor, so movement follows elapsed time rather
		// than frame count.
		emk(new Microsoft.Xna.Framework.Vector2(TargetPosition.X, TargetPosition.Y + step * (float)fenvivik.GameBase.FrameRatio), 0f);

		// onStopped fires only after a settled, non-dragging frame and only when a handler is set.
		if (System.Math.Abs(step) <= 0.01f && !__n0df7ef46aebb3fb55ce64f9d() && qqq() == TargetPosition && onStopped != null)
			onStopped();
	}
}
