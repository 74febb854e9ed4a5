using System;
using System.Collections.Generic;
using Amib.Threading;
using fenvivik;
using fenvivik.Framework;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Helpers;
using fenvivik.Input;
using fenvivik_common.Helpers;

internal sealed partial class BeatmapTreeComponent : DrawableGameComponent
{
	private IComparer<HitObjectDrawable> beatmapComparer;
	internal Bindable<TreeGroupMode> GroupMode;
	internal Bindable<TreeSortMode> SortMode;
	private float baseAlpha = 0.6f;
	internal int VisibleStart;
	internal int VisibleEnd;
	internal List<HitObjectDrawable> Items = new List<HitObjectDrawable>();
	internal bool IsSearchActive;
	private int itemCount;
	private List<double> itemOffsets = new List<double>();
	private double lastScrollTarget = -1;
	internal readonly SpriteManager2 SpriteManager;
	private volatile int pendingTasks;
	private volatile int completedTasks;
	internal bool IsRefreshing;
	private bool isScrolling;
	internal bool AllowSelection;
	private bool isDragging;
	private double dragStart;
	internal double ScrollPosition;
	private int visibleCount;
	private int groupCount;
	private bool needsLayout;
	private bool needsSort;
	private int scrollDirection;
	private double scrollVelocity;
	private float scrollEpsilon = 0.0001f;
	private List<int> visibleIndices = new List<int>();
	private LinkedList<Beatmap> pendingBeatmaps = new LinkedList<Beatmap>();
	internal bool ShouldRefresh = true;
	private BeatmapChangedHandler beatmapChanged;
	private ItemEventHandler itemSelected;
	private ItemEventHandler itemActivated;
	private ItemEventHandler itemHovered;
	private ItemEventHandler itemRightClicked;
	private ItemEventHandler itemRemoved;
	private VoidDelegate refreshStarted;
	private VoidDelegate refreshFinished;
	private SmartThreadPool workerPool;
	private double lastUpdateTime;
	private double lastInputTime;
	private int frameCount;
	private int selectedIndex = -1;
	private int hoveredIndex = -1;
	private int pendingIndex = -1;
	private int lastIndex = -1;
	private int dragIndex = -1;
	/// <summary>
	/// Per-update damping factor for scroll velocity; values just under 1 make momentum fade
	/// slowly.
	/// </summary>
	private double scrollDamping = 0.9959999918937683;

	internal BeatmapTreeComponent(Game game) : base(game)
	{
		// A single background worker runs tree tasks one at a time; idle threads exit after 1000
		// ms and do not keep the process alive.
		STPStartInfo sTPStartInfo = new STPStartInfo();
		sTPStartInfo.MaxWorkerThreads = 1;
		sTPStartInfo.AreThreadsBackground = true;
		sTPStartInfo.IdleTimeout = 1000;
		sTPStartInfo.ThreadPriority = System.Threading.ThreadPriority.Normal;
		workerPool = new SmartThreadPool(sTPStartInfo);
		BeatmapManager.Subscribe(new EventHandler(OnBeatmapsChanged));
		InputState.RegisterHandler(GameState.Next, new InputHandlerDelegate(OnNextPressed), MatrixElement.Normal, InputMode.Default);
		InputState.RegisterHandler(GameState.Previous, new InputHandlerDelegate(OnPreviousPressed), MatrixElement.Normal, InputMode.Default);
		InputState.RegisterHandler(GameState.Confirm, new InputHandlerDelegate(OnConfirmPressed), MatrixElement.Normal, InputMode.Default);
		InputState.RegisterHandler(GameState.Random, new InputHandlerDelegate(OnRandomPressed), MatrixElement.Normal, InputMode.Default);
		KeyboardHandler.AddStateFilter(new KeyboardHandler.KeyStateFilter(OnKeyState));
		JoystickInputHandler.AddCallback(new JoystickInputHandler.KeyInputCallback(OnJoystickInput));
		BeatmapManager.Subscribe(new BeatmapManager.BeatmapListChangedHandler(OnBeatmapListChanged));
		SpriteManager = new SpriteManager2(true);
		GroupMode = ConfigBindings.TreeGroupSetting;
		SortMode = ConfigBindings.TreeSortSetting;
		beatmapComparer = new BeatmapItemComparer(new Comparison<Beatmap>(CompareBeatmaps));
	}

	/// <summary>
	/// The pool is shut down first so no task touches items while they are disposed below.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		workerPool.Shutdown(false, 0);
		workerPool.Dispose();
		// Unsubscribing with new delegate instances only works if the managers compare delegates
		// by target and method, as standard delegate equality does.
		BeatmapManager.Unsubscribe(new EventHandler(OnBeatmapsChanged));
		KeyboardHandler.RemoveStateFilter(new KeyboardHandler.KeyStateFilter(OnKeyState));
		JoystickInputHandler.RemoveCallback(new JoystickInputHandler.KeyInputCallback(OnJoystickInput));
		BeatmapManager.Unsubscribe(new BeatmapManager.BeatmapListChangedHandler(OnBeatmapListChanged));
		if (SpriteManager != null)
		{
			SpriteManager.Dispose();
		}
		// Items are disposed after the sprite manager and pool are gone, then the base component.
		DisposeItems(Items);
		base.Dispose(disposing);
	}

	public override void Draw()
	{
		base.Draw();
		SpriteManager.Draw();
	}

	public override void Update()
	{
		_ = GameBase.Instance;
		// Visibility is recomputed only on even frames to halve the cost.
		if (frameCount % 2 == 0)
		{
			UpdateVisibility();
		}
		// Refresh runs before scrolling and layout so this frame's layout sees the new items.
		if (ShouldRefresh)
		{
			RefreshItems();
		}
		UpdateScroll();
		// A pending selection is applied only on even frames, matching the visibility pass so it
		// uses up-to-date visible ranges.
		if (pendingIndex >= 0 && frameCount % 2 == 0)
		{
			SelectIndex(pendingIndex);
		}
		UpdateLayout();
		// The frame counter advances after every frame's checks, which gives the even-frame gating
		// above.
		frameCount++;
		base.Update();
	}

	private delegate DateTime DateSelector(Beatmap beatmap);

	internal delegate void BeatmapChangedHandler(object sender, Beatmap beatmap);

	private delegate string NameSelector(Beatmap beatmap);

	internal delegate void ItemEventHandler(object sender, HitObjectDrawable item);
}
