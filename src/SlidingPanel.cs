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
	/// <summary>
	/// When not dragging, Velocity is multiplied by 0.98^FrameRatio each frame. A velocity of 10
	/// becomes 9.8 at FrameRatio 1, or about 9.6 at FrameRatio 2.
	/// </summary>
	private float friction = -0.98f;
	private bool wasDragging;
	internal double SpeedFactor = 2;
	private double lastDragTime;
	private bool pendingReset;
	internal SlidingPanel(Microsoft.Xna.Framework.Rectangle rectangleF, Microsoft.Xna.Framework.Vector2 offset, bool lossless, float depth = 0, MatrixElement dt = MatrixElement.SlidingWindow) : this(new fenvivik.Graphics.Primitives.RectangleF(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height), offset, lossless, depth, dt)
	{
	}

	internal SlidingPanel(fenvivik.Graphics.Primitives.RectangleF rectangleF, Microsoft.Xna.Framework.Vector2 offset, bool lossless, float depth = 0, MatrixElement dt = MatrixElement.SlidingWindow) : base(fenvivik.GameBase.Instance)
	{
		mode = dt;
		BindWheel();
		FrontBuffer = new SpriteManager2(lossless);
		BackBuffer = new SpriteManager2(lossless);
		// The hit area is a transparent clickable white pixel inside FrontBuffer; SetArea sizes it
		// to the panel.
		hitArea = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Default, Anchor.TopLeft, Origin2.Default, Microsoft.Xna.Framework.Vector2.Zero, 1.1f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite) { IsClickable = true, HoverEffect = new Transformation(Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.YellowGreen, 0, 0), hah = true, Scale = 1.6f };
		FrontBuffer.Add(hitArea);
		SetDepth(depth);
		// SetArea runs after this and calls SetContentSize again, so ScrollLimit is recomputed
		// with the real area height.
		SetContentSize(offset);
		SetArea(rectangleF);
	}

	protected override void Dispose(bool disposing)
	{
		// The wheel handler is removed first, so it cannot fire on a disposed panel. The panel
		// also disposes the children that were added to it.
		UnbindWheel();
		FrontBuffer.Dispose();
		BackBuffer.Dispose();
		Children.ForEach(child => child.Dispose());
		base.Dispose(disposing);
	}

	public override void Initialize()
	{
	}

	public override void Update()
	{
		if (UpdateDragAndHover())
		{
			// Scrolling needs BindWheel's flag, plus either content taller than the area or an
			// active drag.
			SetScrollable(scrollEnabled && (HasOverflow() || IsDragging()));
			if (!GetIsOpen())
				SetIsOpen(true);
		}
		else
		{
			SetScrollable(false);
			SetIsOpen(false);
		}

		// Once settled, Update returns early, which avoids calling ScrollTo and onScrolled every
		// frame.
		if (System.Math.Abs(Velocity) <= 0.01f && GetScrollOffset() == TargetPosition)
			return;

		LastUpdateTime = fenvivik.GameBase.Time;
		float step = NextScrollStep();
		// The step is scaled by FrameRatio and snapped with no easing. For example, a target of
		// 100 with a step of 5 at ratio 1 requests 105, which ScrollTo clamps to [0, ScrollLimit].
		ScrollTo(new Microsoft.Xna.Framework.Vector2(TargetPosition.X, TargetPosition.Y + step * (float)fenvivik.GameBase.FrameRatio), 0f);

		// onStopped fires once movement is negligible, no drag is active and the offset sits on
		// its target.
		if (System.Math.Abs(step) <= 0.01f && !IsDragging() && GetScrollOffset() == TargetPosition && onStopped != null)
			onStopped();
	}

	internal bool Visible = true;
	/// <summary>
	/// Wheel speed factor, and space kept below the content.
	/// </summary>
	internal float WheelSpeed = 1f;
	internal Microsoft.Xna.Framework.Vector2 BottomMargin;
	private float alpha = 1f;
	private bool masked;
	private fenvivik.Graphics.Primitives.RectangleF? mask;
	private float easeDuration;

	private void BindWheel()
	{
		scrollEnabled = true;
		InputState.RegisterHandler(GameState.MouseWheel, onWheel, mode, inputMode);
	}

	private void UnbindWheel()
	{
		InputState.UnregisterHandler(onWheel);
	}

	private bool onWheel(object sender, System.EventArgs e)
	{
		// The handler returns false and leaves Velocity alone when scrolling is off, the panel is
		// locked or the wheel did not move.
		if (!scrollable || !AllowScroll || Locked || InputState.mouseWheelValue == 0)
			return false;
		// A positive wheel value lowers Velocity and moves the content toward its top. With
		// defaults, each event adds ∓0.8 × 2 × 1 = ∓1.6.
		Velocity += (InputState.mouseWheelValue > 0 ? -0.8f : 0.8f) * (float)SpeedFactor * WheelSpeed;
		return true;
	}

	private Microsoft.Xna.Framework.Vector2 mouseInField()
	{
		float ratio = fenvivik.GameBase.Window.GetRatio();
		// The mouse position is divided by the window ratio, and the X offset is subtracted unless
		// FrontBuffer.IsExpanded. At ratio 2 with X offset 50, (400, 300) becomes (150, 150).
		return new Microsoft.Xna.Framework.Vector2(InputState.mousePosition.X / ratio - (FrontBuffer.IsExpanded ? 0f : fenvivik.GameBase.Window.GetXOffset()), InputState.mousePosition.Y / ratio);
	}

	/// <summary>
	/// Follows a drag that started inside the panel and tells whether the mouse is over it.
	/// </summary>
	private bool UpdateDragAndHover()
	{
		// A hidden or fully transparent panel cancels any drag and reports no hover.
		if (!Visible || alpha <= 0f)
		{
			dragging = false;
			return false;
		}
		Microsoft.Xna.Framework.Vector2 mouse = mouseInField();
		fenvivik.Graphics.Primitives.RectangleF visible = mask ?? Area;
		bool over = visible.Contains(mouse.X, mouse.Y);
		if (dragging && !InputState.leftButtonHeld)
		{
			dragging = false;
			wasDragging = true;
		}
		else if (!dragging && over && AllowDrag && AllowScroll && !Locked && InputState.leftButtonPressed)
		{
			dragging = true;
			dragStart = mouse;
			dragOrigin = ScrollOffset;
			lastDragTime = fenvivik.GameBase.Time;
		}
		if (dragging)
		{
			// During a drag, Velocity is the mouse's upward movement per frame-ratio unit, floored
			// at 0.01 to avoid dividing by zero. Moving up 10 at ratio 1 gives +10.
			Velocity = (lastMousePosition.Y - mouse.Y) / (float)System.Math.Max(fenvivik.GameBase.FrameRatio, 0.01);
			lastDragTime = fenvivik.GameBase.Time;
		}
		// The position is stored every call, so the first dragging frame measures from the
		// previous frame's position.
		lastMousePosition = mouse;
		// A drag that leaves the area still counts, which keeps the panel open until the button is
		// released.
		return over || dragging;
	}

	private bool IsDragging()
	{
		return dragging;
	}

	private bool HasOverflow()
	{
		return ScrollLimit > 0f;
	}

	private void SetScrollable(bool enabled)
	{
		scrollable = enabled;
	}

	internal void SetOnScrolled(fenvivik_common.Helpers.VoidDelegate handler)
	{
		onScrolled = handler;
	}

	internal void SetOnStopped(fenvivik_common.Helpers.VoidDelegate handler)
	{
		onStopped = handler;
	}

	private bool GetIsOpen()
	{
		return IsOpen;
	}

	private void SetIsOpen(bool open)
	{
		IsOpen = open;
	}

	/// <summary>
	/// This frame's scroll step: the drag or the wheel's momentum, which slows by the friction.
	/// </summary>
	private float NextScrollStep()
	{
		if (easeDuration > 0f && ScrollOffset != TargetPosition)
		{
			// f is the share of the remaining distance covered this frame. At FrameRatio 1 with a
			// duration of 100, f = 16.67 / 100 ≈ 0.17. It snaps when f reaches 1 or the gap drops
			// below 0.5.
			float f = System.Math.Min(1f, (float)(fenvivik.GameBase.FrameRatio * 1000.0 / 60.0) / easeDuration);
			ScrollOffset += (TargetPosition - ScrollOffset) * f;
			if (f >= 1f || System.Math.Abs(ScrollOffset.Y - TargetPosition.Y) < 0.5f)
				ScrollOffset = TargetPosition;
			applyOffset();
		}
		float step = Velocity;
		if (!dragging)
			Velocity *= (float)System.Math.Pow(-friction, fenvivik.GameBase.FrameRatio);
		return step;
	}

	private Microsoft.Xna.Framework.Vector2 GetScrollOffset()
	{
		return ScrollOffset;
	}

	/// <summary>
	/// Scrolls the content so that the given point is at the panel's top left, kept within the content.
	/// </summary>
	internal void ScrollTo(Microsoft.Xna.Framework.Vector2 position, float duration)
	{
		// Y is clamped to [0, ScrollLimit], and X is always reset to 0. With ScrollLimit 300, a
		// request for 320 gives 300.
		float y = System.Math.Max(0f, System.Math.Min(ScrollLimit, position.Y));
		// Hitting an edge clears momentum unless a drag is active, so velocity does not keep
		// pushing against the limit.
		if (y != position.Y && !dragging)
			Velocity = 0f;
		TargetPosition = new Microsoft.Xna.Framework.Vector2(0f, y);
		easeDuration = duration;
		// A zero or negative duration jumps straight to the target; otherwise NextScrollStep eases
		// toward it.
		if (duration <= 0f)
			ScrollOffset = TargetPosition;
		applyOffset();
	}

	internal void ScrollToBottom()
	{
		ScrollTo(new Microsoft.Xna.Framework.Vector2(0f, ScrollLimit), 0f);
	}

	internal void ResetLayout()
	{
		Velocity = 0f;
		dragging = false;
		ScrollTo(Microsoft.Xna.Framework.Vector2.Zero, 0f);
	}

	private void applyOffset()
	{
		// Every manager is drawn at the area's top left minus the scroll offset. An area at (100,
		// 50) with ScrollOffset (0, 30) gives (100, 20).
		Microsoft.Xna.Framework.Vector2 offset = new Microsoft.Xna.Framework.Vector2(Area.X, Area.Y) - ScrollOffset;
		FrontBuffer.Offset = BackBuffer.Offset = offset;
		foreach (SpriteManager2 child in Children)
			child.Offset = offset;
		hitArea.Velocity = ScrollOffset;
		// onScrolled fires after every offset change, including snaps and clamps.
		if (onScrolled != null)
			onScrolled();
	}

	private void applyMask()
	{
		// Clipping is applied only while masking is on. Turning it off stops further updates but
		// leaves clip rectangles already set.
		if (!masked)
			return;
		fenvivik.Graphics.Primitives.RectangleF clip = mask ?? Area;
		FrontBuffer.SetClipRectangle(clip);
		BackBuffer.SetClipRectangle(clip);
		foreach (SpriteManager2 child in Children)
			child.SetClipRectangle(clip);
	}

	internal void SetDepth(float top)
	{
		Depth = top;
	}

	internal void SetArea(fenvivik.Graphics.Primitives.RectangleF area)
	{
		Area = area;
		hitArea.Size = new Microsoft.Xna.Framework.Vector2(area.Width, area.Height);
		SetContentSize(Offset);
		applyMask();
	}

	/// <summary>
	/// The content's size; the panel scrolls over what exceeds its area, plus the space kept
	/// above (Depth) and below (BottomMargin) it.
	/// </summary>
	internal void SetContentSize(Microsoft.Xna.Framework.Vector2 size)
	{
		Offset = size;
		contentHeight = size.Y;
		// Content 500 with Depth 0, BottomMargin.Y 20 and an area 400 high gives ScrollLimit 120.
		// A result below 0 becomes 0.
		ScrollLimit = System.Math.Max(0f, contentHeight + Depth + BottomMargin.Y - Area.Height);
		// Applying the target again clamps it to the new limit.
		ScrollTo(TargetPosition, 0f);
	}

	internal void SetMask(bool enabled)
	{
		masked = enabled;
		applyMask();
	}

	internal void SetMask(fenvivik.Graphics.Primitives.RectangleF area)
	{
		mask = area;
		masked = true;
		applyMask();
	}

	internal void SetAlpha(float value)
	{
		// An alpha of 0 or less also disables hover, dragging and Draw.
		alpha = value;
		FrontBuffer.Opacity = BackBuffer.Opacity = value;
		foreach (SpriteManager2 child in Children)
			child.Opacity = value;
	}

	internal void Add(SpriteManager2 child)
	{
		Children.Add(child);
		// A new child takes the current offset and mask, so it lines up before the next scroll.
		child.Offset = FrontBuffer.Offset;
		applyMask();
	}

	internal void Draw()
	{
		if (!Visible || alpha <= 0f)
			return;
		// BackBuffer is drawn first, then the children, then FrontBuffer, which holds the hit
		// area.
		BackBuffer.Draw();
		foreach (SpriteManager2 child in Children)
			child.Draw();
		FrontBuffer.Draw();
	}
}
