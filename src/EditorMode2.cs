/*
 * Runs the beatmap editor screen. Initialize loads the current beatmap and its audio, fills the
 * Tracker, builds a mode-specific ModeLayer beside the TimingEditor and EditorComposer, registers
 * input handlers and picks the starting stage and time. ChangeStage then routes Update, Draw and
 * mouse input to the tool for that stage. Edits pass through ChangeHistory, which is committed
 * before saves, stage changes and AI checks, and IsDirty tracks unsaved work. Dispose rereads the
 * beatmap from its file, restores the settings changed on entry and releases the layers and
 * dialogs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Framework;
using fenvivik.GameModes.Edit;
using fenvivik.GameModes.Edit.Forms;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Graphics;
using fenvivik.Graphics.Drawables;
using fenvivik.Graphics.Notifications;
using fenvivik.Graphics.Skinning;
using fenvivik.Input;
using fenvivik.Input.Handlers;
using fenvivik_common;
using fenvivik_common.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Un4seen.Bass;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using LocalisationManager = fenvivik_common.Helpers.LocalisationManager;

internal sealed partial class EditorMode2 : ContainerComponent
{
	/// <summary>
	/// Set by the toolbar hover logic in Update. While it is true, the Overlay stays interactive
	/// even when the active tool holds the mouse.
	/// </summary>
	private bool toolbarActive;

	/// <summary>
	/// Holds the open editor; the constructor sets it and Dispose clears it. SaveOpenBeatmap does
	/// nothing while it is null.
	/// </summary>
	internal static EditorMode2 Instance;

	internal readonly Color BlueTint = new Color(50, 128, 255, 225);

	internal readonly Color YellowTint = new Color(255, 255, 0, 225);

	internal readonly Color RedTint = new Color(255, 0, 0, 225);

	internal readonly Color MagentaTint = new Color(200, 0, 200, 225);

	internal readonly Color WhiteTint = new Color(255, 255, 255, 220);

	internal readonly Color PurpleTint = new Color(144, 64, 144, 225);

	internal readonly Color GrayTint = new Color(160, 160, 160, 225);

	internal readonly Color WhiteOpaque = new Color(255, 255, 255, 255);

	/// <summary>
	/// Toolbar cell size. InitializePanels lays out five cells side by side, so toolbarArea is 175
	/// by 35.
	/// </summary>
	internal readonly int ButtonSize = 35;

	/// <summary>
	/// SmallSpacing and LargeSpacing place the progress bar 20 from the left, with its top 25 above
	/// the window bottom and a height of 20.
	/// </summary>
	internal readonly int SmallSpacing = 20;

	internal readonly int LargeSpacing = 25;

	internal double ScrollSpeed = 250.0;

	internal int GridSpacing = 10;

	/// <summary>
	/// This is also the progress bar's width, so the bar spans from x 20 to the window width minus
	/// 200.
	/// </summary>
	internal int PlayfieldWidth = GameBase.Window.GetWidth() - 220;

	internal Overlay Canvas;

	internal HitObjectManager Tracker;

	internal ChangeManager ChangeHistory;

	internal bool IsDirty;

	internal bool HasFocus;

	private Sprite toolbarBackground;

	private Sprite toolbarIcon1;

	private Sprite toolbarIcon2;

	private Sprite toolbarIcon3;

	internal PlayModes PlayMode;

	private static Rectangle toolbarArea;

	internal EditStage EditMode;

	private static Color orangeHighlight;

	private static Color whiteTranslucent;

	private static Color blueSelection;

	private static Color whiteHalf;

	private static Color redWarning;

	private static Color greenHighlight;

	private static Color yellowHighlight;

	private static Color whiteFaint;

	private static Color whiteDim;

	/// <summary>
	/// Holds the playback rate passed to OnRateChanged. It starts at 1 and, being static, carries
	/// over between editor sessions.
	/// </summary>
	private static float zoomFactor;

	private bool isLoaded;

	private Sprite[] modeButtons;

	private Sprite playingIndicator;

	private Sprite playingGlow;

	private bool wasPlaying;

	internal bool IsDragging;

	internal bool IsSelecting;

	private Sprite progressBackground;

	private Sprite progressMarker;

	private Rectangle progressBounds;

	private Sprite toolbarIcon4;

	private bool progressVisible;

	private TextSprite timeText;

	private TextSprite percentText;

	private Sprite progressBar;

	internal SpriteManager2 Overlay;

	internal SpriteManager2 HudLayer;

	internal SpriteManager2 FooterLayer;

	internal EditorCursor Cursor;

	private static bool firstLoad;

	private GotoTime gotoTimeForm;

	private bool formOpen;

	/// <summary>
	/// Holds the ScreenOffsetX value read in SetupLayers. Dispose writes it back, so changes made
	/// while the editor is open do not outlast it.
	/// </summary>
	internal int SavedVolume;

	internal EditorPointerTool ActiveTool;

	internal int SelectionStart;

	internal int SelectionEnd;

	internal int SelectionTime;

	internal SpriteManager2 ContentLayer;

	internal Rectangle TimelineBounds;

	internal bool IsKeyHeld;

	internal bool IsOverProgress;

	internal EditorSkinState SkinManager;

	internal bool IsOverToolbar;

	private EditorToolBase activeEditor;

	internal SliderEditor ModeLayer;

	internal EditorComposer Composer;

	internal TimingEditor ToolbarLayerInstance;

	private RotateBy rotateForm;

	private ScaleBy scaleForm;

	private Polygon polygonForm;

	private ConvertToStream convertToStreamForm;

	private SampleImport sampleImportForm;

	/// <summary>
	/// Static, so the next editor session reopens the stage last used. None means no stage has been
	/// chosen yet.
	/// </summary>
	private static EditStage lastEditMode;

	internal bool IsSnapping;

	internal bool IsGridVisible;

	internal bool IsPlaying;

	internal int CurrentSnap;

	/// <summary>
	/// Makes ExitEditor run only once; any later call returns at once.
	/// </summary>
	private bool exiting;

	private readonly Color backgroundColour = Color.White;

	private BeatmapPickerForm beatmapPicker;

	internal EditorMode2(fenvivik.Framework.Game c)
		: base(c)
	{
		// One EditMenuControl is shared across editor instances and is created only on first use.
		if (GameBase.EditMenu == null)
		{
			GameBase.EditMenu = new EditMenuControl();
		}
		Instance = this;
	}

	static EditorMode2()
	{
		orangeHighlight = new Color(255, 146, 18, 140);
		whiteTranslucent = new Color(255, 255, 255, 140);
		blueSelection = new Color(58, 110, 170, 240);
		whiteHalf = new Color(255, 255, 255, 128);
		redWarning = new Color(180, 20, 20, 150);
		greenHighlight = new Color(156, 255, 0, 100);
		yellowHighlight = new Color(255, 247, 17, 150);
		whiteFaint = new Color(255, 255, 255, 25);
		whiteDim = new Color(255, 255, 255, 75);
		zoomFactor = 1f;
	}

	public override void Initialize()
	{
		GameBase.Instance.ohg.Set(this, 20);
		GameBase.Instance.ohh.Set(this, 20);
		ReplayRecorder.Reset(HUD: false);
		Beatmap beatmap = BeatmapManager.GetCurrent();
		// With no current beatmap the editor exits at once. Update and Draw then stay inert
		// because Canvas and activeEditor are never set.
		if (beatmap == null)
		{
			NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.Editor_NoBeatmapFolderOrFenvivikFile), Color.Red);
			ExitEditor(success: false);
			return;
		}
		BeatmapManager.SetCurrent(beatmap);
		global::Overlay.eam = 30;
		ContentLayer = new SpriteManager2(true);
		Tracker = new SelectableTimeline(true);
		ChangeHistory = new ChangeManager(this);
		ChangeHistory.OnUndoAllowChanged += HandleUndoAllowChanged;
		ChangeHistory.OnRedoAllowChanged += HandleRedoAllowChanged;
		ModState.KeepOnlySpeedMods();
		// After only speed mods are kept, DoubleTime is removed as well.
		ModState.CurrentMods = (fenvivik.Helpers.Obfuscated<Mods>)((Mods)ModState.CurrentMods & ~Mods.DoubleTime);
		Player.CurrentHitObjectManager = null;
		GameBase.EditMenu.SetEditor(this);
		// Creates the Overlay, HudLayer and FooterLayer sprites that Update and Draw touch on
		// every frame.
		InitializePanels();
		try
		{
			// For a beatmap without a stream, the audio file is given a fixed string-table name
			// plus its extension. If that name is taken, a second stem with a counter 1, 2, … is
			// tried until one is free, and audioPath changes only when the move succeeds.
			if (!beatmap.hasStream)
			{
				TimingHelper.ExportSnapshotLabels();
				string text = Path.GetExtension(beatmap.audioPath);
				if (string.IsNullOrEmpty(text))
				{
					// A file with no extension gets a default extension from the string table.
					text = StringTable.Lookup(1402489628);
				}
				string text2 = StringTable.Lookup(1402499267) + text;
				if (beatmap.audioPath != text2)
				{
					int num = 1;
					while (beatmap.FileExists2(text2))
					{
						text2 = StringTable.Lookup(1402499319) + num + text;
						num++;
					}
					if (beatmap.TryMoveFile(beatmap.audioPath, text2))
					{
						beatmap.audioPath = text2;
					}
				}
				// The audio plays with its offset honoured. The tag title and artist then fill the
				// Unicode fields as read and the plain fields in ASCII-only form.
				TimingHelper.Play(beatmap, honorOffset: true, toggle: false, setFirstPlayedTime: true, original: false);
				beatmap.Title = fenvivik_common.Helpers.GeneralHelper.AsciiOnly(TimingHelper.TagTitle);
				beatmap.TitleUnicode = TimingHelper.TagTitle;
				beatmap.Artist = fenvivik_common.Helpers.GeneralHelper.AsciiOnly(TimingHelper.TagArtist);
				beatmap.ArtistUnicode = TimingHelper.TagArtist;
			}
			else
			{
				TimingHelper.Play(beatmap, honorOffset: false, toggle: false, setFirstPlayedTime: true, original: false);
			}
		}
		catch (ConfigurationException)
		{
			// A ConfigurationException is reported as a missing music file and the editor exits.
			NotificationHub.ShowMessage(LocalisationManager.GetString(FenvivikString.Editor_MusicFileNotFound), Color.Red);
			ExitEditor(success: false);
			return;
		}
		// When LoadBeatmap returns false, it has already shown the error and exited.
		if (!this.LoadBeatmap(beatmap, false, false))
		{
			return;
		}
		// The beatmap's playback rate goes through Clamp with bounds 0.1 and 8 before reaching
		// OnRateChanged.
		this.OnRateChanged(FactorialTable.Clamp(beatmap.playbackRate, 0.1f, 8f));
		SetupLayers();
		// Taiko, Catch and Mania each get their own layer typed as SliderEditor; every other mode
		// uses SliderEditor itself.
		switch (beatmap.GetPlayMode())
		{
		case PlayModes.Taiko:
			ModeLayer = new StatusPanel(this);
			break;
		case PlayModes.CatchTheBeat:
			ModeLayer = new ModePlayfield(this);
			break;
		case PlayModes.FenvivikMania:
			ModeLayer = new ResultsScreen3(this);
			break;
		default:
			ModeLayer = new SliderEditor(this);
			break;
		}
		// Times waiting in StatisticsOverlay.RecentTimes replace the bookmarks when they differ,
		// and the history is marked open. The field is then cleared so the times are taken only
		// once.
		if (StatisticsOverlay.RecentTimes != null && StatisticsOverlay.RecentTimes != Tracker.ComboNumbers)
		{
			Tracker.ComboNumbers = StatisticsOverlay.RecentTimes;
			ChangeHistory.stateOpen = true;
		}
		StatisticsOverlay.RecentTimes = null;
		PlayMode = beatmap.GetPlayMode();
		ToolbarLayerInstance = new TimingEditor(this);
		Composer = new EditorComposer(this);
		// Every handler is registered with InputMode.Take. KeyPress and KeyRelease each get a
		// second handler under Block that only toggles IsSelecting.
		InputState.RegisterHandler(GameState.KeyDown, HandleKeyDown, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.Drag, OnDrag, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.MouseUp, HandleMouseUp, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.MouseDown, HandleMouseDown, MatrixElement.Debounce, InputMode.Take);
		KeyboardHandler.AddFilter(OnKeyPressed);
		InputState.RegisterHandler(GameState.MouseWheel, HandleMouseWheel, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.KeyPress, HandleKeyPress, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.KeyRelease, HandleKeyRelease, MatrixElement.Debounce, InputMode.Take);
		InputState.RegisterHandler(GameState.KeyPress, HandleDragStart, MatrixElement.Block, InputMode.Take);
		InputState.RegisterHandler(GameState.KeyRelease, HandleDragEnd, MatrixElement.Block, InputMode.Take);
		TimingHelper.AddRateChangedHandler(new TimingHelper.RateChangedHandler(this.OnRateChanged));
		// The three tools are initialized after the input handlers are in place and before
		// ChangeStage activates one of them.
		ModeLayer.Initialize();
		ToolbarLayerInstance.Initialize();
		Composer.Initialize();
		GameBase.EditMenu.SetPlaybackRate(100.0);
		GameBase.EditMenu.SetGridSnap(SliderEditor.VisibilityMap[HitSounds.GridSnap]);
		base.Initialize();
		TimingHelper.Seek(100, toggle: false);
		// A beatmap with no timing points opens on the Timing stage. Otherwise the editor opens
		// the last session's stage, or Compose the first time.
		if (TimingHelper.GetTimingPoints().Count == 0)
		{
			this.ChangeStage(EditStage.Timing);
		}
		else
		{
			this.ChangeStage((lastEditMode == EditStage.None) ? EditStage.Compose : lastEditMode);
		}
		GameBase.EditMenu.SetStage(EditMode);
		// A seek requested elsewhere wins and is consumed, so it applies only once. Otherwise a
		// positive collectionIndex is used as the start time, and failing that, 0.
		if (GameBase.EditorSeekPending || GameBase.EditorSeekTime > 0)
		{
			TimingHelper.Seek(GameBase.EditorSeekTime, honorOffset: false, toggle: false);
			GameBase.EditorSeekTime = 0;
			GameBase.EditorSeekPending = false;
		}
		else if (beatmap.collectionIndex > 0)
		{
			TimingHelper.Seek(beatmap.collectionIndex, honorOffset: false, toggle: false);
		}
		else
		{
			TimingHelper.Seek(0, honorOffset: false, toggle: false);
		}
		SeekTo(TimingHelper.CurrentTime);
		GameBase.EditMenu.SetTimeSignature(TimingHelper.GetTimeSignature());
		NotificationHub.Refresh();
		GameBase.NextScreenFlags.fzi = false;
	}

	protected override void Dispose(bool c)
	{
		GameBase.Instance.ohg.Set(this, 0);
		GameBase.Instance.ohh.Set(this, 0);
		TimingHelper.ResetRate();
		// The edited beatmap is reread from its file, so unsaved edits are dropped. Loaded
		// beatmaps in its SaveBeatmaps are marked unparsed before the reload, set to submission
		// status None after it, and then refreshed together.
		Beatmap currentBeatmap = Tracker != null ? Tracker.Beatmap : null;
		if (currentBeatmap != null)
		{
			List<Beatmap> list = BeatmapManager.loadedBeatmaps.FindAll((Beatmap candidate) => currentBeatmap.SaveBeatmaps.Contains(candidate));
			foreach (Beatmap item in list)
			{
				item.isParsed = false;
			}
			currentBeatmap.LoadFromFile();
			foreach (Beatmap item2 in list)
			{
				item2.submissionStatus = SubmissionStatus.None;
			}
			BeatmapManager.RefreshChangedBeatmaps(list);
		}
		if (activeEditor != null)
		{
			activeEditor.Leave();
		}
		Instance = null;
		if (ContentLayer != null)
		{
			ContentLayer.Dispose();
		}
		if (Overlay != null)
		{
			Overlay.Dispose();
		}
		if (FooterLayer != null)
		{
			FooterLayer.Dispose();
		}
		if (HudLayer != null)
		{
			HudLayer.Dispose();
		}
		if (Tracker != null)
		{
			Tracker.Dispose();
		}
		GameBase.Window.SetFieldScale(1f);
		Input2.SetDefaultCursor();
		if (ToolbarLayerInstance != null)
		{
			ToolbarLayerInstance.Close();
		}
		if (ModeLayer != null)
		{
			ModeLayer.Close();
		}
		if (Composer != null)
		{
			Composer.Close();
		}
		SampleImport.ResetSamples();
		// Writes back the ScreenOffsetX value saved on entry.
		ConfigBindings.ScreenOffsetX.Value = SavedVolume;
		ReleaseResources();
		TimingHelper.RemoveRateChangedHandler(new TimingHelper.RateChangedHandler(this.OnRateChanged));
		KeyboardHandler.RemoveFilter(OnKeyPressed);
		base.Dispose(c);
	}

	public override void Update()
	{
		// Nothing runs until LoadBeatmap has set Canvas and ChangeStage has set activeEditor;
		// after a failed Initialize both stay null.
		if (Canvas == null || activeEditor == null)
		{
			return;
		}
		base.Update();
		Canvas.Update();
		// Losing window focus clears HasFocus, which a few lines below also ends any scrub in
		// progress.
		if (!GameBase.IsActive)
		{
			HasFocus = false;
		}
		ModeLayer.RemoveHiddenFromSelection();
		activeEditor.Update();
		UpdateToolbars();
		// IsKeyHeld and IsOverProgress require that no top dialog is open. IsOverToolbar tests
		// progressBounds, the progress bar, not toolbarArea.
		IsKeyHeld = (GameBase.Window.IsOverPlayfield(InputState.mouseDelta) && GameBase.TopDialog == null);
		IsOverProgress = (TimelineBounds.Contains(InputState.mousePosition) && GameBase.TopDialog == null);
		IsOverToolbar = progressBounds.Contains(InputState.mousePosition);
		if (!HasFocus)
		{
			ActiveTool = EditorPointerTool.None;
		}
		// Scrubbing seeks only during the first 16 ms of each 125 ms of game time, or when the
		// time is 0. The mouse's share across the bar sets the time: with left 20 and width 800, a
		// mouse at 420 gives half the length. Outside the bar the share goes below 0 or above 1
		// and is passed on unchanged.
		if (ActiveTool == EditorPointerTool.Scrub && !PlayfieldState.IsDialogOpen() && (GameBase.Time % 125 < 16 || TimingHelper.CurrentTime == 0))
		{
			TimingHelper.Seek((int)(TimingHelper.GetLength() * ((float)(InputState.mousePosition.X - progressBounds.Left) / (float)progressBounds.Width)), false, false);
		}
		// The Overlay takes clicks unless the active tool holds the mouse while the toolbar is not
		// active. The tool's Clock follows the same rule.
		if (toolbarActive || !activeEditor.HoldsMouse())
		{
			Overlay.IsInteractive = true;
			if (activeEditor.Clock != null)
			{
				activeEditor.Clock.IsInteractive = true;
			}
		}
		else
		{
			Overlay.IsInteractive = false;
			if (activeEditor.Clock != null)
			{
				activeEditor.Clock.IsInteractive = false;
			}
		}
		if (GameBase.IsWindowShown)
		{
			bool flag = TimingHelper.IsPlaying();
			// Only a change of play state animates. Starting slides the indicator and glow in from
			// −40 over 160 ms and fades the indicator to 0.9; stopping fades both out in 100 ms
			// and slides them back.
			if (flag != wasPlaying)
			{
				wasPlaying = flag;
				if (flag)
				{
					playingIndicator.Transformations.RemoveAll((Transformation t) => t.Type == TransformType.Fade);
					playingIndicator.Transformations.Add(new Transformation(TransformType.Fade, 0f, 0.9f, GameBase.Time, GameBase.Time + 160, EasingType.Out));
					playingIndicator.Transformations.Add(new Transformation(TransformType.MovementX, -40f, 0f, GameBase.Time, GameBase.Time + 160, EasingType.Out));
					playingGlow.FadeTo(0.4f, 100);
					playingGlow.Transformations.RemoveAll((Transformation t) => t.Type == TransformType.Fade);
					playingGlow.Transformations.Add(new Transformation(TransformType.MovementX, -40f, 0f, GameBase.Time, GameBase.Time + 160, EasingType.Out));
				}
				else
				{
					playingIndicator.FadeOut(100, 0);
					playingIndicator.Transformations.RemoveAll((Transformation t) => t.Type == TransformType.Fade);
					playingIndicator.Transformations.Add(new Transformation(TransformType.MovementX, 0f, -40f, GameBase.Time, GameBase.Time + 160, EasingType.Out));
					playingGlow.FadeOut(100, 0);
					playingGlow.Transformations.RemoveAll((Transformation t) => t.Type == TransformType.Fade);
					playingGlow.Transformations.Add(new Transformation(TransformType.MovementX, 0f, -40f, GameBase.Time, GameBase.Time + 160, EasingType.Out));
				}
			}
			// While playing with no pending transformations, the glow pulses with the beat: 0.4 at
			// beat progress 0 and 0.1 at 0.5.
			if (flag && playingGlow.Transformations.Count == 0)
			{
				playingGlow.Opacity = 0.4f - (float)TimingHelper.BeatProgress * 0.6f;
			}
		}
		// Hovering the progress bar fades the toolbar in, provided no dialog, drag or selection is
		// under way and the tool does not hold the mouse. The fade starts only once the background
		// has no transformations queued. Leaving toolbarArea fades the toolbar out, but only from
		// full opacity.
		if (IsOverToolbar && !IsBlockingInput() && !activeEditor.HoldsMouse())
		{
			if (toolbarBackground.Transformations.Count == 0)
			{
				toolbarBackground.FadeIn(200, 0);
				toolbarIcon4.FadeIn(200, 0);
				toolbarIcon2.FadeIn(200, 0);
				toolbarIcon1.FadeIn(200, 0);
				toolbarIcon3.FadeIn(200, 0);
			}
			toolbarActive = false;
		}
		else if (!toolbarArea.Contains(InputState.mousePosition) && toolbarBackground.Opacity == 1f)
		{
			toolbarBackground.FadeOut(200, 0);
			toolbarIcon4.FadeOut(200, 0);
			toolbarIcon2.FadeOut(200, 0);
			toolbarIcon1.FadeOut(200, 0);
			toolbarIcon3.FadeOut(200, 0);
			toolbarActive = false;
		}
		else if (toolbarBackground.IsLoopable)
		{
			ModeLayer.RemoveHiddenFromSelection();
			toolbarActive = true;
		}
		else
		{
			toolbarActive = false;
		}
		if (GameBase.IsWindowShown)
		{
			if (TimingHelper.CurrentTime >= 0)
			{
				// Shows minutes, seconds and milliseconds; for example, 83456 shows 1, 23 and 456.
				// Negative times use the negated value and a different format.
				timeText.SetText(string.Format(StringTable.Lookup(1402501723), TimingHelper.CurrentTime / 60000, TimingHelper.CurrentTime % 60000 / 1000, Math.Max(0, TimingHelper.CurrentTime) % 1000));
			}
			else
			{
				timeText.SetText(string.Format(StringTable.Lookup(1402499306), -TimingHelper.CurrentTime / 60000, -TimingHelper.CurrentTime % 60000 / 1000, Math.Max(0, -TimingHelper.CurrentTime) % 1000));
				percentText.SetText(StringTable.Lookup(1402499213));
			}
			if (TimingHelper.CurrentTime < 0)
			{
				percentText.SetText(StringTable.Lookup(1402499213));
			}
			else if (TimingHelper.CurrentTime > TimingHelper.GetLength())
			{
				percentText.SetText(StringTable.Lookup(1402499201));
			}
			else
			{
				// Shows the percent of the length; for example, 30000 of 120000 gives 25. Before 0
				// and past the end, fixed texts are shown instead.
				percentText.SetText(string.Format(StringTable.Lookup(1402499253), (float)TimingHelper.CurrentTime / (float)TimingHelper.GetLength() * 100f));
			}
		}
		// Velocity serves as position here: the marker sits at the time's share across the bar, on
		// its vertical middle.
		progressMarker.Velocity = new Vector2((float)progressBounds.Left + (float)TimingHelper.CurrentTime / (float)TimingHelper.GetLength() * (float)progressBounds.Width, progressBounds.Top + progressBounds.Height / 2);
	}

	public override void Draw()
	{
		if (Canvas == null || activeEditor == null)
		{
			return;
		}
		// Layers are drawn back to front: storyboard, hit objects (skipped on the Timing stage and
		// in Mania), cursor, HUD, content, bookmarks, footer and the tool, with the Overlay on
		// top.
		base.Draw();
		Canvas.DrawBackground();
		Canvas.DrawForeground();
		if (EditMode != EditStage.Timing && PlayMode != PlayModes.FenvivikMania)
		{
			Tracker.DrawObjects();
		}
		if (Cursor != null)
		{
			Cursor.Draw();
		}
		HudLayer.Draw();
		DrawOverlays();
		DrawMarkers();
		FooterLayer.Draw();
		activeEditor.Draw();
		Overlay.Draw();
	}

	/// <summary>
	/// Returns the tracker's ComboNumbers list itself, so bookmark changes edit the tracker's data
	/// directly.
	/// </summary>
	internal List<int> BookmarkList => Tracker.ComboNumbers;

	internal EditorComposer layerControl => Composer;

	/// <summary>
	/// The mode change from the stage buttons, keys and menu: the tool of the stage becomes the
	/// active one.
	/// </summary>
	internal void ChangeStage(EditStage stage)
	{
		// The old tool is deactivated and pending history is committed before the switch, so a
		// change begun in one stage is recorded before another tool runs. The three tools must
		// already exist; Initialize creates them before the first call.
		if (activeEditor != null)
		{
			activeEditor.Deactivate();
		}
		ChangeHistory?.CommitChange(false, false);
		EditMode = stage;
		lastEditMode = stage;
		// Timing uses the TimingEditor and Design uses the Composer; Compose and any other stage
		// use the mode layer.
		switch (stage)
		{
		case EditStage.Timing:
			activeEditor = ToolbarLayerInstance;
			break;
		case EditStage.Design:
			activeEditor = Composer;
			break;
		default:
			activeEditor = ModeLayer;
			break;
		}
		activeEditor.Activate();
		GameBase.EditMenu?.SetStage(stage);
	}

	/// <summary>
	/// Puts the beatmap's objects, bookmarks and storyboard into the editor's tracker; false when
	/// it cannot be read, after leaving the editor.
	/// </summary>
	internal bool LoadBeatmap(Beatmap beatmap, bool keepHistory, bool keepTime)
	{
		try
		{
			// Canvas comes from the storyboard loaded here, and setting it lets Update and Draw
			// start once a tool is active.
			Tracker.Load(beatmap);
			Tracker.LoadStoryboard();
			Canvas = Tracker.Storyboard;
			if (ChangeHistory != null)
			{
				ChangeHistory.BindEditorLayers();
				// Without keepHistory the undo history starts empty; without keepTime playback
				// moves to 0.
				if (!keepHistory)
				{
					ChangeHistory.ClearHistory();
				}
			}
			if (!keepTime)
			{
				SeekTo(0);
			}
			isLoaded = true;
			return true;
		}
		catch (Exception e)
		{
			// Any exception is shown as a message and the editor exits, so callers must stop when
			// this returns false.
			NotificationHub.ShowMessage(e.Message, Color.Red);
			ExitEditor(success: false);
			return false;
		}
	}

	/// <summary>
	/// The playback rate, kept as the audio's rate changes.
	/// </summary>
	internal void OnRateChanged(float rate)
	{
		zoomFactor = rate;
	}

	/// <summary>
	/// Dragging on the progress bar scrubs through the song.
	/// </summary>
	internal bool OnDrag(object sender, EventArgs e)
	{
		if (activeEditor == null)
		{
			return false;
		}
		// A drag that starts over the progress bar becomes a scrub and is consumed. Any other drag
		// is marked and passed on.
		if (IsOverToolbar)
		{
			ActiveTool = EditorPointerTool.Scrub;
			return true;
		}
		IsDragging = true;
		return false;
	}

	/// <summary>
	/// Editor keys: undo and redo, save, stages, play and pause; the others go to the active tool.
	/// </summary>
	internal bool OnKeyPressed(object sender, Keys key)
	{
		// Keys are ignored when there is no tool or while a dialog holds input. Without focus they
		// still work in Edit mode, because both conditions must hold for keys to be ignored.
		if (activeEditor == null || formOpen || !HasFocus && GameBase.Mode != FenvivikModes.Edit)
		{
			return false;
		}
		bool control = KeyboardHandler.ControlPressed;
		// Ctrl+Shift combinations are tried as dialogs first, so Ctrl+Shift+S scales rather than
		// saves and Ctrl+Shift+B opens the difficulty picker. Keys that OpenDialog does not take
		// fall through: Ctrl+Shift+P adds a timing point with the Shift flag true.
		if (control && InputState.pressedKeys.Contains(Keys.LeftShift) && OpenDialog(key))
		{
			return true;
		}
		switch (key)
		{
		case Keys.Z:
			if (!control) return false;
			Undo();
			return true;
		case Keys.Y:
			if (!control) return false;
			Redo();
			return true;
		case Keys.S:
			if (!control) return false;
			Save();
			return true;
		case Keys.B:
			if (!control) return false;
			AddBookmark(TimingHelper.CurrentTime);
			return true;
		case Keys.P:
			if (!control) return false;
			ToolbarLayerInstance.AddTimingPoint(InputState.pressedKeys.Contains(Keys.LeftShift));
			return true;
		case Keys.Delete:
			ModeLayer.DeleteSelection();
			return true;
		case Keys.F1:
			ChangeStage(EditStage.Compose);
			return true;
		case Keys.F2:
			ChangeStage(EditStage.Design);
			return true;
		case Keys.F3:
			ChangeStage(EditStage.Timing);
			return true;
		case Keys.Space:
			// Passes the current play state as pause, so Space toggles playback.
			SetMusic(TimingHelper.IsPlaying());
			return true;
		case Keys.Escape:
			// Escape leaves with success, which autosaves any unsaved changes.
			ExitEditor(success: true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes the open beatmap to its file first when asked, so what is read next is current.
	/// </summary>
	internal static void SaveOpenBeatmap(bool save)
	{
		if (save && Instance != null)
			Instance.Save();
	}

	/// <summary>
	/// Slider velocity from a distance spacing: the spacing times the velocity per beat.
	/// </summary>
	internal static double SpacingToDistance(double spacing, double sliderVelocity, double beatLength)
	{
		// For example, spacing 1.0, velocity 1.4 and beat length 500 give 0.7.
		return spacing * sliderVelocity * beatLength / 1000.0;
	}

	/// <summary>
	/// The inverse of the spacing conversion above.
	/// </summary>
	internal static double DistanceToSpacing(double distance, double sliderVelocity, double beatLength)
	{
		// A zero velocity or beat length gives 0 instead of dividing by zero. With 1.4 and 500, a
		// distance of 0.7 gives back 1.0.
		return sliderVelocity * beatLength == 0 ? 0 : distance * 1000.0 / (sliderVelocity * beatLength);
	}

	internal void AddBookmark(int time)
	{
		// The bookmark is recorded before it is added, so undo can remove it. The list is
		// re-sorted to stay in time order, and a time that is already bookmarked is added again.
		ChangeHistory.RecordObjectAction(ChangeType.Bookmark, ActionType.Add, time);
		BookmarkList.Add(time);
		BookmarkList.Sort();
		ChangeHistory.CommitChange(false, false);
		IsDirty = true;
	}

	internal void Undo()
	{
		ChangeHistory.Undo();
		// The mode layer refreshes after each undo step so its view matches the restored objects.
		ModeLayer?.Refresh();
	}

	internal void Redo()
	{
		ChangeHistory.Redo();
		ModeLayer?.Refresh();
	}

	/// <summary>
	/// Writes the edited objects, timing, bookmarks and events back to the .osu file.
	/// </summary>
	internal void Save()
	{
		// Pending changes are committed first so the history matches what is written. The file
		// written is the tracker's own beatmap.
		ChangeHistory.CommitChange(false, false);
		Beatmap beatmap = Tracker.Beatmap;
		Tracker.Save(beatmap);
		IsDirty = false;
	}

	internal void DoAutosave(bool quiet)
	{
		// Writes only when there are unsaved changes and a loaded beatmap. Unlike Save, it commits
		// no history and leaves IsDirty set.
		if (IsDirty && Tracker?.Beatmap != null)
		{
			Tracker.Save(Tracker.Beatmap);
		}
	}

	/// <summary>
	/// Pauses the song with true (an undo pauses it), plays it with false.
	/// </summary>
	internal void SetMusic(bool pause)
	{
		if (pause)
			TimingHelper.Pause();
		else
			TimingHelper.StartPlayback();
	}

	internal void stopPlaying()
	{
		SetMusic(true);
	}

	/// <summary>
	/// A dialog is about to edit the selection: playback stops and the input goes to the form.
	/// </summary>
	internal void PauseForDialog()
	{
		stopPlaying();
		// Setting formOpen makes OnKeyPressed ignore keys and IsBlockingInput return true until
		// SetDialogLock(true) clears it.
		formOpen = true;
	}

	internal void Lock()
	{
		PauseForDialog();
	}

	internal void SetDialogLock(bool release)
	{
		// Passing false takes the lock and keeps the current snapping state; passing true releases
		// it and always turns snapping off.
		formOpen = !release;
		IsSnapping = !release && IsSnapping;
	}

	/// <summary>
	/// The beat length at the current time, in milliseconds.
	/// </summary>
	internal int CurrentBeatLength()
	{
		// The beat length is truncated to whole milliseconds, so 461.54 becomes 461.
		return (int)TimingHelper.BeatLength();
	}

	internal void RecalculateFormSize(bool width, bool height)
	{
		// Both flags are ignored, and positions are always recomputed.
		Tracker.UpdatePositions();
	}

	internal void AddHitObject(HitObject2 hitObject, bool record, bool sort)
	{
		if (record)
		{
			// With record false the change bypasses the undo history; IsDirty is set either way.
			ChangeHistory.RecordObjectAction(ChangeType.HitObject, ActionType.Add, hitObject);
		}
		Tracker.Add(hitObject, false, sort);
		IsDirty = true;
	}

	internal void RemoveHitObject(HitObject2 hitObject, bool record)
	{
		if (record)
		{
			ChangeHistory.RecordObjectAction(ChangeType.HitObject, ActionType.Remove, hitObject);
		}
		// The object leaves the selection before the tracker, so the mode layer does not keep a
		// removed object selected.
		ModeLayer?.SelectedObjects.Remove(hitObject);
		Tracker.Remove(hitObject, false);
		IsDirty = true;
	}

	internal void ReadjustComboNumbering(bool all)
	{
		Tracker.Sort(all);
		Tracker.UpdateCombos(false);
	}

	internal void updateCombo()
	{
		Tracker.UpdateStacking();
		IsDirty = true;
	}

	internal void ApplyModsToRateAdjust(bool mods, bool objects)
	{
		// The mods flag is ignored; the objects flag also recomputes positions.
		Tracker.UpdateVariables();
		if (objects)
		{
			Tracker.UpdatePositions();
		}
		IsDirty = true;
	}

	internal void ChangedCommand()
	{
		Composer.objectListNeedsRefresh = true;
	}

	private void HandleUndoAllowChanged(bool allowed)
	{
		GameBase.EditMenu?.SetUndoEnabled(allowed);
	}

	private void HandleRedoAllowChanged(bool allowed)
	{
		GameBase.EditMenu?.SetRedoEnabled(allowed);
	}

	internal void ExitEditor(bool success)
	{
		if (exiting)
		{
			return;
		}
		exiting = true;
		// Only a successful exit with unsaved changes autosaves; a failed load leaves without
		// writing.
		if (success && IsDirty)
		{
			DoAutosave(false);
		}
		GameBase.ChangeMode(FenvivikModes.SelectEdit);
	}

	private void InitializePanels()
	{
		Overlay = new SpriteManager2(true);
		HudLayer = new SpriteManager2(true);
		FooterLayer = new SpriteManager2(true);
		// Every sprite starts as a 35×35 faint white pixel. The toolbar background and the four
		// icons sit at x 0, 35, 70, 105 and 140.
		Sprite Bar(float x) => new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(x, 0f), 0.9f, true, whiteFaint, null) { Size = new Vector2(ButtonSize, ButtonSize) };
		toolbarBackground = Bar(0f);
		toolbarIcon1 = Bar(ButtonSize);
		toolbarIcon2 = Bar(ButtonSize * 2);
		toolbarIcon3 = Bar(ButtonSize * 3);
		toolbarIcon4 = Bar(ButtonSize * 4);
		playingIndicator = Bar(0f);
		playingGlow = Bar(0f);
		progressBackground = Bar(0f);
		progressMarker = Bar(0f);
		progressBar = Bar(0f);
		toolbarArea = new Rectangle(0, 0, ButtonSize * 5, ButtonSize);
		// For a 1024×768 window, the progress bar sits at x 20 and y 743, 804 wide and 20 high,
		// and the timeline covers the top 80 pixels.
		progressBounds = new Rectangle(SmallSpacing, GameBase.Window.Height - LargeSpacing, PlayfieldWidth, SmallSpacing);
		TimelineBounds = new Rectangle(0, 0, GameBase.Window.GetWidth(), 80);
		timeText = new TextSprite(string.Empty, 12, new Vector2(2, GameBase.Window.Height - 40), 1f, true, WhiteOpaque);
		percentText = new TextSprite(string.Empty, 12, new Vector2(2, GameBase.Window.Height - 28), 1f, true, WhiteOpaque);
		// The toolbar and play indicator go in the HUD layer, and the progress bar parts and time
		// texts go in the footer, following their places in the Draw order.
		foreach (Sprite s in new[] { toolbarBackground, toolbarIcon1, toolbarIcon2, toolbarIcon3, toolbarIcon4, playingIndicator, playingGlow })
			HudLayer.Add(s);
		foreach (Drawable2 s in new Drawable2[] { progressBackground, progressBar, progressMarker, timeText, percentText })
			FooterLayer.Add(s);
	}

	private void SetupLayers()
	{
		// The value is taken before any edit so Dispose can restore it.
		SavedVolume = ConfigBindings.ScreenOffsetX.Value;
		HasFocus = true;
	}

	internal void SeekTo(int time)
	{
		TimingHelper.Seek(time);
	}

	private void ReleaseResources()
	{
		Canvas?.Dispose();
		// Nulling Canvas stops Update and Draw from doing any more work.
		Canvas = null;
		gotoTimeForm?.Dispose();
		rotateForm?.Dispose();
		scaleForm?.Dispose();
		polygonForm?.Dispose();
		convertToStreamForm?.Dispose();
		sampleImportForm?.Dispose();
	}

	private void UpdateToolbars()
	{
		// The fill width is the time's share of the length, kept within 0..1, with the length
		// taken as at least 1. For example, 50000 of 200000 fills a quarter of the bar.
		progressBar.Size = new Vector2(progressBounds.Width * Math.Max(0f, Math.Min(1f, (float)TimingHelper.CurrentTime / Math.Max(1, TimingHelper.GetLength()))), progressBounds.Height);
	}

	private bool IsBlockingInput()
	{
		// True while a dialog, a drag or a key-held selection is under way; while it is true, the
		// toolbar does not fade in.
		return formOpen || IsDragging || IsSelecting;
	}

	private void DrawOverlays()
	{
		ContentLayer.Draw();
	}

	private void DrawMarkers()
	{
		// Bookmarks are drawn on the progress bar at their share of the song.
		foreach (int time in BookmarkList)
		{
			progressMarker.Velocity = new Vector2(progressBounds.Left + (float)time / Math.Max(1, TimingHelper.GetLength()) * progressBounds.Width, progressBounds.Top);
		}
	}

	/// <summary>
	/// Key events are consumed only while a tool exists and the editor has focus.
	/// </summary>
	private bool HandleKeyDown(object sender, EventArgs e) => activeEditor != null && HasFocus;

	private bool HandleKeyPress(object sender, EventArgs e) => activeEditor != null && HasFocus;

	private bool HandleKeyRelease(object sender, EventArgs e) => activeEditor != null && HasFocus;

	private bool HandleMouseDown(object sender, EventArgs e)
	{
		// Any click gives the editor focus. A click on the progress bar starts scrubbing instead
		// of reaching the tool.
		HasFocus = true;
		if (IsOverToolbar)
		{
			ActiveTool = EditorPointerTool.Scrub;
			return true;
		}
		return activeEditor != null && activeEditor.MouseDown();
	}

	private bool HandleMouseUp(object sender, EventArgs e)
	{
		// Releasing the mouse ends scrubbing and dragging before the tool sees the release.
		ActiveTool = EditorPointerTool.None;
		IsDragging = false;
		return activeEditor != null && activeEditor.MouseUp();
	}

	/// <summary>
	/// Wheel up steps back one beat and wheel down steps forward, by at least 1 ms. With a 500 ms
	/// beat at time 10000, this goes to 9500 or 10500.
	/// </summary>
	private bool HandleMouseWheel(object sender, EventArgs e)
	{
		// The wheel steps through the song a beat at a time.
		SeekTo(TimingHelper.CurrentTime + (InputState.mouseWheelValue > 0 ? -1 : 1) * Math.Max(1, CurrentBeatLength()));
		return true;
	}

	private bool HandleDragStart(object sender, EventArgs e)
	{
		// Runs on KeyPress under Block and returns false, so the key is left unconsumed.
		IsSelecting = true;
		return false;
	}

	private bool HandleDragEnd(object sender, EventArgs e)
	{
		IsSelecting = false;
		return false;
	}
}

internal sealed partial class EditorMode2
{
	/// <summary>
	/// Created on the first AI Mod run and reused after that.
	/// </summary>
	private AiReportStore aiReports;

	/// <summary>
	/// AI Mod: every ruleset checks the edited beatmap and the reports are listed; picking one seeks to it.
	/// </summary>
	internal List<fenvivik.GameModes.Edit.AiMod.AiReport> RunAiMod(bool show)
	{
		// Pending history is committed first so the rules see the latest edits. The report form is
		// modeless: the editor is locked while it is open and released when it closes, and picking
		// a report seeks through SeekTo.
		ChangeHistory?.CommitChange(false, false);
		if (aiReports == null)
			aiReports = new AiReportStore();
		List<fenvivik.GameModes.Edit.AiMod.AiReport> reports = aiReports.RunAllRules(Tracker);
		if (show)
		{
			Form form = aiReports.CreateReportForm(SeekTo);
			PauseForDialog();
			form.FormClosed += (s, e) => ResumeEditing();
			form.Show();
		}
		return reports;
	}

	/// <summary>
	/// Ctrl+Shift with a key opens a dialog: R rotate, S scale, D polygon, I samples, A AI Mod, G go to time,
	/// C slider to stream, V volume, O editor options, E beatmap settings, U beatmap submission, B another difficulty of the set.
	/// </summary>
	private bool OpenDialog(Keys key)
	{
		// The dialogs are shown from the game loop, after the key event that asked for them.
		switch (key)
		{
		case Keys.R:
			GameBase.Scheduler.Add(() => ShowDialog(ref rotateForm), true);
			return true;
		case Keys.S:
			GameBase.Scheduler.Add(() => ShowDialog(ref scaleForm), true);
			return true;
		case Keys.D:
			GameBase.Scheduler.Add(() => ShowDialog(ref polygonForm), true);
			return true;
		case Keys.I:
			GameBase.Scheduler.Add(() => ShowDialog(ref sampleImportForm), true);
			return true;
		case Keys.A:
			// AI Mod runs at once rather than through the scheduler.
			RunAiMod(true);
			return true;
		case Keys.G:
			GameBase.Scheduler.Add(() => ShowDialog(ref gotoTimeForm, new GotoTime()), true);
			return true;
		case Keys.C:
			GameBase.Scheduler.Add(() => ShowDialog(ref convertToStreamForm, new ConvertToStream()), true);
			return true;
		case Keys.V:
			// V, O, E and U share openForm, so opening one of these disposes another that is still
			// held in that slot.
			GameBase.Scheduler.Add(() => ShowDialog<Form>(ref openForm, new fenvivik.GameModes.Edit.Forms.VolumeDialog()), true);
			return true;
		case Keys.O:
			GameBase.Scheduler.Add(() => ShowDialog<Form>(ref openForm, new EditorOptionsForm(this, EditorMode.General)), true);
			return true;
		case Keys.E:
			GameBase.Scheduler.Add(() => ShowDialog<Form>(ref openForm, new SettingsForm(false, EditMode == EditStage.Compose)), true);
			return true;
		case Keys.U:
			GameBase.Scheduler.Add(() => ShowDialog<Form>(ref openForm, new ImportForm(this, BeatmapManager.GetCurrent().beatmapId <= 0, BeatmapManager.GetCurrent().beatmapId > 0)), true);
			return true;
		case Keys.B:
			GameBase.Scheduler.Add(() => ShowDialog(ref beatmapPicker, new BeatmapPickerForm(false)), true);
			return true;
		}
		return false;
	}

	private Form openForm;

	/// <summary>
	/// Shows a fresh dialog of the kind over the game window until it closes, then gives input back.
	/// </summary>
	internal T ShowDialog<T>(ref T form) where T : Form, new()
	{
		return ShowDialog(ref form, new T());
	}

	internal T ShowDialog<T>(ref T form, T created) where T : Form
	{
		// The previous dialog in the slot is disposed before the new one takes its place.
		// ShowDialog blocks, owned by the game form, until the dialog closes, and editing then
		// resumes.
		form?.Dispose();
		form = created;
		form.ShowDialog(GameBase.Form);
		ResumeEditing();
		return form;
	}

	/// <summary>
	/// A dialog has closed: input goes back to the editor. The keys held to open it were let go over the
	/// dialog, and the focus goes back to the game.
	/// </summary>
	internal void ResumeEditing()
	{
		InputState.pressedKeys.Clear();
		GameBase.Form?.Activate();
		GameBase.GlControl?.Focus();
		// Releasing the lock lets OnKeyPressed take keys again and turns snapping off.
		SetDialogLock(true);
	}
}
