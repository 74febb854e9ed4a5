/*
 * Drives the beatmap selection list. Beatmap changes, sort changes, search edits and worker items
 * set ShouldRefresh, and the next Update rebuilds Items from the loaded beatmaps that pass the
 * search box text, sorts them and reselects the current beatmap. Each Update builds or hides panel
 * sprites for the visible window on even frames, eases ScrollPosition toward the selected row,
 * applies a pending selection and then lays out visible panels when needsLayout is set. Selecting
 * a panel lists its top ten scores and raises the selection callbacks, and confirming it makes it
 * current and changes game mode. The constructor registers input handlers and subscriptions that
 * Dispose removes.
 */
using System;
using System.Collections.Generic;
using Amib.Threading;
using fenvivik;
using fenvivik.Framework;
using fenvivik.GameModes.Select;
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
	/// <summary>
	/// First and last row index, both inclusive, that have live sprites; an empty list gives an end
	/// of -1.
	/// </summary>
	internal int VisibleStart;
	internal int VisibleEnd;
	/// <summary>
	/// Panels in sort order; selectedIndex, pendingIndex and the visible window all index into it,
	/// and RefreshItems replaces its contents wholesale.
	/// </summary>
	internal List<HitObjectDrawable> Items = new List<HitObjectDrawable>();
	internal bool IsSearchActive;
	private int itemCount;
	private List<double> itemOffsets = new List<double>();
	private double lastScrollTarget = -1;
	internal readonly SpriteManager2 SpriteManager;
	/// <summary>
	/// Incremented when a work item is queued and, from the worker thread, when it runs; volatile
	/// because two threads write these counters.
	/// </summary>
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
	/// <summary>
	/// Beatmaps waiting for the worker; locked on itself because the worker thread clears it.
	/// </summary>
	private LinkedList<Beatmap> pendingBeatmaps = new LinkedList<Beatmap>();
	/// <summary>
	/// Starts true so the first Update builds the list.
	/// </summary>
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
	/// <summary>
	/// -1 means no panel selected; pendingIndex -1 means no selection is waiting.
	/// </summary>
	private int selectedIndex = -1;
	private int hoveredIndex = -1;
	private int pendingIndex = -1;
	private int lastIndex = -1;
	private int dragIndex = -1;
	private double scrollDamping = 0.9959999918937683;

	internal BeatmapTreeComponent(Game game) : base(game)
	{
		// One background worker thread runs queued items one at a time; an idle thread exits after
		// 1000 ms.
		STPStartInfo sTPStartInfo = new STPStartInfo();
		sTPStartInfo.MaxWorkerThreads = 1;
		sTPStartInfo.AreThreadsBackground = true;
		sTPStartInfo.IdleTimeout = 1000;
		sTPStartInfo.ThreadPriority = System.Threading.ThreadPriority.Normal;
		workerPool = new SmartThreadPool(sTPStartInfo);
		BeatmapManager.Subscribe(new EventHandler(OnBeatmapsChanged));
		// Each registration here is matched in Dispose by a new delegate over the same method and
		// target, which compares equal, so the removal finds it.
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
		// The comparer wraps CompareBeatmaps, which reads SortMode on every comparison, so a new
		// sort setting applies at the next Items.Sort.
		beatmapComparer = new BeatmapItemComparer(new Comparison<Beatmap>(CompareBeatmaps));
	}

	protected override void Dispose(bool disposing)
	{
		workerPool.Shutdown(false, 0);
		workerPool.Dispose();
		BeatmapManager.Unsubscribe(new EventHandler(OnBeatmapsChanged));
		InputState.UnregisterHandler(new InputHandlerDelegate(OnNextPressed));
		InputState.UnregisterHandler(new InputHandlerDelegate(OnPreviousPressed));
		InputState.UnregisterHandler(new InputHandlerDelegate(OnConfirmPressed));
		InputState.UnregisterHandler(new InputHandlerDelegate(OnRandomPressed));
		KeyboardHandler.RemoveStateFilter(new KeyboardHandler.KeyStateFilter(OnKeyState));
		JoystickInputHandler.RemoveCallback(new JoystickInputHandler.KeyInputCallback(OnJoystickInput));
		BeatmapManager.Unsubscribe(new BeatmapManager.BeatmapListChangedHandler(OnBeatmapListChanged));
		if (SpriteManager != null)
		{
			SpriteManager.Dispose();
		}
		searchBox?.Dispose();
		// Initialize attached this handler to the shared config binding; left attached, that event
		// would keep this component reachable.
		SortMode.ValueChanged -= OnSortChanged;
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
		// Sprite creation and hiding run on even frames only; frameCount advances once per Update.
		if (frameCount % 2 == 0)
		{
			UpdateVisibility();
		}
		// The rebuild comes before scrolling so the scroll target uses the selection chosen by the
		// rebuild.
		if (ShouldRefresh)
		{
			RefreshItems();
		}
		UpdateScroll();
		// Applies a selection recorded in pendingIndex; SelectIndex resets it to -1, so it runs
		// once.
		if (pendingIndex >= 0 && frameCount % 2 == 0)
		{
			SelectIndex(pendingIndex);
		}
		// Layout runs last, after scrolling and selection have set needsLayout, so positions match
		// this frame's ScrollPosition.
		UpdateLayout();
		frameCount++;
		base.Update();
	}

	/// <summary>
	/// Height of one panel row; ListTop is where row 0 sits at zero scroll.
	/// </summary>
	private const double RowHeight = 58;
	private const float ListTop = 60f;
	private BeatmapListView searchBox;
	private BackOverlay backButton;
	private string lastSearch = string.Empty;

	public override void Initialize()
	{
		searchBox = new BeatmapListView(16, new Microsoft.Xna.Framework.Vector2(230f, 20f), 40, DrawLayer.Left);
		searchBox.SetHideOnComplete(false);
		// Focus changes call refreshSearch, which flags a rebuild only when the text differs from
		// the last search.
		searchBox.AddChangeHandler(new TextBox2.FocusChangedHandler(refreshSearch));
		SpriteManager.Add<Sprite>(searchBox.Children);
		searchBox.SetFocus(true);
		backButton = new BackOverlay(new EventHandler(OnBackClicked), true, false);
		SpriteManager.Add<Sprite>(backButton.Elements);
		// The dropdown lists every TreeSortMode, starts on the saved value and writes choices to
		// SortMode, whose ValueChanged then flags a rebuild.
		sortList = new CollapsibleSection(SpriteManager, SortMode.Value.ToString(), new Microsoft.Xna.Framework.Vector2(10f, 60f), 110f, 0.9f);
		foreach (TreeSortMode mode in Enum.GetValues(typeof(TreeSortMode)))
			sortList.Add(mode.ToString(), mode);
		sortList.SetSelected(SortMode.Value, true);
		sortList.AddChangedHandler((s, e) => SortMode.Value = (TreeSortMode)sortList.Tag);
		SortMode.ValueChanged += OnSortChanged;
		base.Initialize();
	}

	private CollapsibleSection sortList;

	/// <summary>
	/// Another sort order rebuilds the list in it.
	/// </summary>
	private void OnSortChanged(object sender, EventArgs e) => ShouldRefresh = true;

	internal readonly List<TextSprite> localScores = new List<TextSprite>();

	/// <summary>
	/// The scores of the selected beatmap, best first, at the left: the local ones, or the online
	/// ones from the server when the Ranking View setting asks for another ranking.
	/// </summary>
	private void ShowLocalScores(Beatmap beatmap)
	{
		// Non-local rankings ask for online scores, whose callback redraws the list; the line
		// below shows an empty list for them.
		if (ConfigBindings.RankingView.Value != RankingType.Local)
			beatmap.RequestOnlineScores(true, false, ConfigBindings.RankingView.Value, b => ShowScores(b.onlineScores));
		ShowScores(ConfigBindings.RankingView.Value == RankingType.Local ? ResourceCache.GetScores(beatmap.fileHash) : new List<Score>());
	}

	private void ShowScores(List<Score> scores)
	{
		// Lines for the previously selected beatmap are removed before the new ones are made.
		foreach (TextSprite line in localScores)
			SpriteManager.Remove(line);
		localScores.Clear();
		// At most ten rows, 18 units apart from y 220; row 3 sits at 220 + 3 * 18 = 274.
		for (int i = 0; i < scores.Count && i < 10; i++)
		{
			TextSprite line = new TextSprite(scores[i].TotalScore.ToString("N0") + "  " + scores[i].MaxCombo + "x  " + scores[i].GetRank() + "  " + scores[i].PlayerName, 12f, new Microsoft.Xna.Framework.Vector2(10f, 220f + i * 18f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White);
			// Copied to a local inside the loop so each click handler opens the menu for its own
			// score, not for the value the loop variable ends on.
			Score score = scores[i];
			line.IsClickable = true;
			line.AddClickHandler((s, e) => new ToolbarMenu(score));
			localScores.Add(line);
			SpriteManager.Add(line);
		}
	}

	private void OnBackClicked(object sender, EventArgs e)
	{
		// Multiplayer selection returns to match setup; every other select mode returns to the
		// menu.
		GameBase.ChangeMode(GameBase.CurrentMode == FenvivikModes.SelectMulti ? FenvivikModes.MatchSetup : FenvivikModes.Menu);
	}

	/// <summary>
	/// Typing in the search box rebuilds the list on the next update.
	/// </summary>
	private void refreshSearch(TextBox2 sender, bool committed)
	{
		// lastSearch is the text the last rebuild used, so a focus change with unchanged text does
		// not rebuild.
		if (sender.GetText() != lastSearch)
			ShouldRefresh = true;
	}

	private void OnBeatmapsChanged(object sender, EventArgs e)
	{
		ShouldRefresh = true;
	}

	private void OnBeatmapListChanged(object sender, List<Beatmap> beatmaps)
	{
		ShouldRefresh = true;
	}

	/// <summary>
	/// A beatmap changed on disk (saved in the editor): its panel is rebuilt on the worker's turn.
	/// </summary>
	internal void WipeBeatmapMarkersAndRefetch(Beatmap beatmap, WorkItemPriority priority)
	{
		// Locked because the worker thread clears this list.
		lock (pendingBeatmaps)
			pendingBeatmaps.AddLast(beatmap);
		pendingTasks++;
		// The worker only clears the queue, counts the item and flags a rebuild; the rebuild
		// itself runs in the next Update on the game thread.
		workerPool.QueueWorkItem(delegate
		{
			lock (pendingBeatmaps)
				pendingBeatmaps.Clear();
			completedTasks++;
			ShouldRefresh = true;
		}, priority);
	}

	private bool OnNextPressed(object sender, EventArgs e)
	{
		if (Items.Count == 0)
			return false;
		// Wraps round: from the last panel, and from no selection (-1 + 1 = 0), Next lands on
		// panel 0.
		SelectIndex(selectedIndex + 1 < Items.Count ? selectedIndex + 1 : 0);
		return true;
	}

	private bool OnPreviousPressed(object sender, EventArgs e)
	{
		if (Items.Count == 0)
			return false;
		// From panel 0 or from no selection (-1) it wraps to the last panel.
		SelectIndex(selectedIndex > 0 ? selectedIndex - 1 : Items.Count - 1);
		return true;
	}

	private bool OnRandomPressed(object sender, EventArgs e)
	{
		if (Items.Count == 0)
			return false;
		SelectIndex(RandomSource.Next(0, Items.Count));
		return true;
	}

	/// <summary>
	/// The selected beatmap becomes the current one and the game moves on: Edit from SelectEdit,
	/// back to the match from SelectMulti, otherwise Play.
	/// </summary>
	private bool OnConfirmPressed(object sender, EventArgs e)
	{
		// Nothing happens before a rebuild has set AllowSelection, or when no valid panel is
		// selected.
		if (!AllowSelection || selectedIndex < 0 || selectedIndex >= Items.Count)
			return false;
		BeatmapManager.SetCurrent(Items[selectedIndex].SourceBeatmap);
		switch (GameBase.CurrentMode)
		{
			case FenvivikModes.SelectEdit:
				GameBase.ChangeMode(FenvivikModes.Edit);
				break;
			case FenvivikModes.SelectMulti:
				GameBase.ChangeMode(FenvivikModes.MatchSetup);
				break;
			default:
				GameBase.ChangeMode(FenvivikModes.Play);
				break;
		}
		return true;
	}

	private bool OnKeyState(object sender, Microsoft.Xna.Framework.Input.Keys key, bool pressed)
	{
		// Key releases, and presses while any FadeOverlay is open, are not handled here.
		if (!pressed || FadeOverlay.Open.Count > 0)
			return false;
		lastInputTime = GameBase.Time;
		switch (key)
		{
			case Microsoft.Xna.Framework.Input.Keys.Down:
				return OnNextPressed(sender, EventArgs.Empty);
			case Microsoft.Xna.Framework.Input.Keys.Up:
				return OnPreviousPressed(sender, EventArgs.Empty);
			case Microsoft.Xna.Framework.Input.Keys.Enter:
				return OnConfirmPressed(sender, EventArgs.Empty);
			case Microsoft.Xna.Framework.Input.Keys.F2:
				return OnRandomPressed(sender, EventArgs.Empty);
			case Microsoft.Xna.Framework.Input.Keys.F1:
				new ModSelectionOverlay(ActiveModFlags.All);
				return true;
			case Microsoft.Xna.Framework.Input.Keys.Escape:
				// Escape first clears a non-empty search; only with an empty box does it leave the
				// screen.
				if (searchBox != null && searchBox.GetText().Length > 0)
					searchBox.SetText(string.Empty);
				else
					OnBackClicked(sender, EventArgs.Empty);
				return true;
		}
		return false;
	}

	private void OnJoystickInput(object sender, List<Microsoft.Xna.Framework.Input.Keys> keys)
	{
		// Each key goes through the keyboard path as a press, so joystick and keyboard share the
		// same bindings.
		foreach (Microsoft.Xna.Framework.Input.Keys key in keys)
			OnKeyState(sender, key, true);
	}

	/// <summary>
	/// Orders beatmaps by the sort setting; ties fall back to title, then difficulty name.
	/// </summary>
	private int CompareBeatmaps(Beatmap a, Beatmap b) => Compare(a, b, SortMode.Value);

	internal static int Compare(Beatmap a, Beatmap b, TreeSortMode mode)
	{
		// A mode with no case leaves c at 0, so ordering falls through to title and then
		// difficulty name.
		int c = 0;
		switch (mode)
		{
			case TreeSortMode.Artist:
				c = string.Compare(a.Artist, b.Artist, StringComparison.OrdinalIgnoreCase);
				break;
			case TreeSortMode.BPM:
				c = a.GetMainBpm().CompareTo(b.GetMainBpm());
				break;
			case TreeSortMode.Creator:
				c = string.Compare(a.creator, b.creator, StringComparison.OrdinalIgnoreCase);
				break;
			case TreeSortMode.Date:
				c = a.lastWriteTime.CompareTo(b.lastWriteTime);
				break;
			case TreeSortMode.Difficulty:
				c = a.GetDifficultyRating().CompareTo(b.GetDifficultyRating());
				break;
			case TreeSortMode.Length:
				c = a.totalTimeSeconds.CompareTo(b.totalTimeSeconds);
				break;
			case TreeSortMode.Rank:
				c = a.rankFenvivik.CompareTo(b.rankFenvivik);
				break;
		}
		// Ties break on title, ignoring case: equal BPM with titles "Alpha" and "beta" puts Alpha
		// first, and equal titles then compare difficulty names.
		if (c == 0)
			c = string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase);
		return c != 0 ? c : string.Compare(a.difficultyName, b.difficultyName, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Every word of the search must appear in the artist, title, creator, difficulty, source or tags.
	/// </summary>
	internal static bool MatchesSearch(Beatmap beatmap, string search)
	{
		// Fields are joined with spaces and lower-cased once; a null field adds nothing, and since
		// search words contain no spaces no word can match across two fields.
		string haystack = (beatmap.Artist + " " + beatmap.ArtistUnicode + " " + beatmap.Title + " " + beatmap.TitleUnicode + " " + beatmap.creator + " " + beatmap.difficultyName + " " + beatmap.source + " " + beatmap.Tags).ToLowerInvariant();
		// Each word is a substring test: "blue zen" matches a title "Blue Zenith"; a search of
		// only spaces gives no words, so every beatmap passes.
		foreach (string word in search.ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			if (haystack.IndexOf(word, StringComparison.Ordinal) < 0)
				return false;
		return true;
	}

	private void DisposeItems(List<HitObjectDrawable> items)
	{
		foreach (HitObjectDrawable item in items)
		{
			foreach (Sprite s in item.sprites)
				SpriteManager.Remove(s);
			item.Dispose();
		}
		// Empties the list in place, so passing Items clears the live list.
		items.Clear();
	}

	/// <summary>
	/// Rebuilds the panels from the loaded beatmaps that pass the search, in sort order, keeping
	/// the current beatmap selected.
	/// </summary>
	private void RefreshItems()
	{
		// Cleared first, so a change raised during the rebuild schedules another one.
		ShouldRefresh = false;
		IsRefreshing = true;
		refreshStarted?.Invoke();
		// A missing search box or null text counts as no search.
		lastSearch = searchBox != null ? searchBox.GetText() ?? string.Empty : string.Empty;
		IsSearchActive = lastSearch.Length > 0;
		DisposeItems(Items);
		if (BeatmapManager.loadedBeatmaps != null)
			foreach (Beatmap b in BeatmapManager.loadedBeatmaps.ToArray())
				if (!IsSearchActive || MatchesSearch(b, lastSearch))
					Items.Add(new HitObjectDrawable(b, null, null));
		Items.Sort(beatmapComparer);
		itemCount = Items.Count;
		// The old index pointed into the discarded list, so it is reset before anything is
		// selected.
		selectedIndex = -1;
		Beatmap current = BeatmapManager.GetCurrent();
		// FindIndex gives -1 when the current beatmap was filtered out or none is set; Math.Max
		// then picks panel 0, and an empty list gives -1 so nothing is selected.
		int keep = Items.FindIndex(item => item.SourceBeatmap == current);
		pendingIndex = Items.Count == 0 ? -1 : Math.Max(0, keep);
		if (pendingIndex >= 0)
			SelectIndex(pendingIndex);
		AllowSelection = true;
		needsLayout = true;
		IsRefreshing = false;
		refreshFinished?.Invoke();
	}

	internal void SelectIndex(int index)
	{
		// Any waiting selection is dropped, even when index is out of range.
		pendingIndex = -1;
		if (index < 0 || index >= Items.Count)
			return;
		// The old index is checked against the current Items, since a rebuild may have shortened
		// the list.
		if (selectedIndex >= 0 && selectedIndex < Items.Count)
			Items[selectedIndex].IsSelectedObject = false;
		lastIndex = selectedIndex;
		selectedIndex = index;
		Items[index].IsSelectedObject = true;
		needsLayout = true;
		// Scores and callbacks run after the flags are set, so handlers see the new selection.
		ShowLocalScores(Items[index].SourceBeatmap);
		beatmapChanged?.Invoke(this, Items[index].SourceBeatmap);
		itemSelected?.Invoke(this, Items[index]);
	}

	internal HitObjectDrawable SelectedItem => selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null;

	/// <summary>
	/// Scrolls so the selected panel sits in the middle of the screen, easing a little each frame.
	/// </summary>
	private void UpdateScroll()
	{
		// Centres the row within the 480 units below ListTop: (480 - 60 - 58) / 2 = 181, so row 10
		// targets 580 - 181 = 399; rows near the top clamp to 0.
		double target = selectedIndex < 0 ? 0 : selectedIndex * RowHeight - (480 - ListTop - RowHeight) / 2;
		if (target < 0)
			target = 0;
		lastScrollTarget = target;
		double delta = target - ScrollPosition;
		isScrolling = Math.Abs(delta) > scrollEpsilon;
		if (!isScrolling)
			return;
		// Moves a fifth of the gap per frame and snaps once the gap is under one unit, so a gap of
		// 100 becomes 80 and the ease ends rather than creeping.
		ScrollPosition += Math.Abs(delta) < 1 ? delta : delta * 0.2;
		needsLayout = true;
	}

	/// <summary>
	/// Only panels on screen have sprites; they are made when they scroll in and hidden when they leave.
	/// </summary>
	private void UpdateVisibility()
	{
		// One extra row on each side: ScrollPosition 399 gives 399 / 58 = 6, minus 1 = 5, and (399
		// + 420) / 58 = 14, plus 1 = 15, so rows 5 to 15.
		VisibleStart = Math.Max(0, (int)(ScrollPosition / RowHeight) - 1);
		VisibleEnd = Math.Min(Items.Count - 1, (int)((ScrollPosition + 480 - ListTop) / RowHeight) + 1);
		visibleCount = Math.Max(0, VisibleEnd - VisibleStart + 1);
		visibleIndices.Clear();
		for (int i = 0; i < Items.Count; i++)
		{
			HitObjectDrawable item = Items[i];
			bool visible = i >= VisibleStart && i <= VisibleEnd;
			if (visible)
			{
				visibleIndices.Add(i);
				// Sprites are built the first time a panel scrolls in, so its click handler is
				// attached once per panel.
				if (item.Circle == null)
				{
					SpriteManager.Add<Sprite>(item.GetSprites());
					item.Circle.AddClickHandler((s, e) => OnItemClicked(item));
					needsLayout = true;
				}
			}
			// Never-built panels are skipped; built ones off screen are hidden, not freed.
			if (item.Circle != null)
				item.SetVisible(visible);
		}
	}

	private void OnItemClicked(HitObjectDrawable item)
	{
		// Looked up by reference because indices change on every rebuild; a panel from a discarded
		// list gives -1 and is ignored.
		int index = Items.IndexOf(item);
		if (index < 0)
			return;
		// Clicking the selected panel confirms it; another panel is only selected.
		if (index == selectedIndex)
			OnConfirmPressed(this, EventArgs.Empty);
		else
			SelectIndex(index);
	}

	private void UpdateLayout()
	{
		if (!needsLayout)
			return;
		needsLayout = false;
		foreach (int i in visibleIndices)
		{
			// visibleIndices comes from the last even frame, so a rebuild since then can leave
			// indices past the end.
			if (i >= Items.Count)
				continue;
			// Row 10 at scroll 399 sits at y = 60 + 580 - 399 = 241.
			Items[i].Origin = new OpenTK.Vector2d(230, ListTop + i * RowHeight - ScrollPosition);
			Items[i].UpdatePosition(OpenTK.Vector2d.Zero);
		}
	}

	private delegate DateTime DateSelector(Beatmap beatmap);

	internal delegate void BeatmapChangedHandler(object sender, Beatmap beatmap);

	private delegate string NameSelector(Beatmap beatmap);

	internal delegate void ItemEventHandler(object sender, HitObjectDrawable item);
}
