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
using LocalisationManager = fenvivik_common.Helpers.LocalisationManager;

internal sealed partial class EditorMode2 : ContainerComponent
{
	private bool toolbarActive;

	internal static EditorMode2 Instance;

	internal readonly Color BlueTint = new Color(50, 128, 255, 225);

	internal readonly Color YellowTint = new Color(255, 255, 0, 225);

	internal readonly Color RedTint = new Color(255, 0, 0, 225);

	internal readonly Color MagentaTint = new Color(200, 0, 200, 225);

	internal readonly Color WhiteTint = new Color(255, 255, 255, 220);

	internal readonly Color PurpleTint = new Color(144, 64, 144, 225);

	internal readonly Color GrayTint = new Color(160, 160, 160, 225);

	internal readonly Color WhiteOpaque = new Color(255, 255, 255, 255);

	internal readonly int ButtonSize = 35;

	internal readonly int SmallSpacing = 20;

	internal readonly int LargeSpacing = 25;

	internal double ScrollSpeed = 250.0;

	internal int GridSpacing = 10;

	internal int PlayfieldWidth = GameBase.oiy.dfs() - 220;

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

	internal yb Cursor;

	private static bool firstLoad;

	private GotoTime gotoTimeForm;

	private bool formOpen;

	internal int SavedVolume;

	internal co ActiveTool;

	internal int SelectionStart;

	internal int SelectionEnd;

	internal int SelectionTime;

	internal SpriteManager2 ContentLayer;

	internal Rectangle TimelineBounds;

	internal bool IsKeyHeld;

	internal bool IsOverProgress;

	internal aci SkinManager;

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

	private static EditStage lastEditMode;

	internal bool IsSnapping;

	internal bool IsGridVisible;

	internal bool IsPlaying;

	internal int CurrentSnap;

	private bool exiting;

	private readonly Color backgroundColour = Color.White;

	private BeatmapPickerForm beatmapPicker;

	internal EditorMode2(fenvivik.Framework.Game c)
		: base(c)
	{
		// The menu control is shared across editor instances, so it is only created on first entry
		// and reused afterwards.
		if (GameBase.ogc == null)
		{
			GameBase.ogc = new EditMenuControl();
		}
		// Action records and tools reach the editor through this static, and Dispose clears it
		// again.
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
		GameBase.ogf.ohg.kjm(this, 20);
		GameBase.ogf.ohh.kjm(this, 20);
		ReplayRecorder.bil(HUD: false);
		Beatmap beatmap = BeatmapManager.qun();
		// With no current beatmap there is nothing to edit, so the editor exits before any layer
		// or handler is set up.
		if (beatmap == null)
		{
			NotificationHub.huh(LocalisationManager.GetString(FenvivikString.Editor_NoBeatmapFolderOrFenvivikFile), Color.Red);
			ExitEditor(success: false);
			return;
		}
		BeatmapManager.fqx(beatmap);
		global::Overlay.eam = 30;
		ContentLayer = new SpriteManager2(subtractive: true);
		Tracker = new SelectableTimeline(oldStyle: true);
		ChangeHistory = new ChangeManager(this);
		ChangeHistory.OnUndoAllowChanged += HandleUndoAllowChanged;
		ChangeHistory.OnRedoAllowChanged += HandleRedoAllowChanged;
		ModState.nrf();
		// Double time is stripped so playback in the editor runs at the chart's own rate.
		ModState.CurrentMods = (fenvivik.Helpers.Obfuscated<Mods>)((Mods)ModState.CurrentMods & ~Mods.DoubleTime);
		Player.ery = null;
		GameBase.ogc.jab(this);
		InitializePanels();
		try
		{
			// Without a stream the audio file is renamed to a fixed name, with a counter appended
			// while that name is taken, and title and artist are then read from the track's tags.
			if (!beatmap.hasStream)
			{
				TimingHelper.iff();
				string text = Path.GetExtension(beatmap.audioPath);
				if (string.IsNullOrEmpty(text))
				{
					text = StringTable.Lookup(1402489628);
				}
				string text2 = StringTable.Lookup(1402499267) + text;
				// The rename is skipped when the file already has the target name, so reopening
				// does not pick a numbered variant.
				if (beatmap.audioPath != text2)
				{
					int num = 1;
					while (beatmap.FileExists2(text2))
					{
						text2 = StringTable.Lookup(1402499319) + num + text;
						num++;
					}
					// The stored path changes only when the move succeeds, so a failed move keeps
					// the old, still valid path.
					if (beatmap.TryMoveFile(beatmap.audioPath, text2))
					{
						beatmap.audioPath = text2;
					}
				}
				TimingHelper.ier(beatmap, honorOffset: true, toggle: false, setFirstPlayedTime: true, original: false);
				// Title and Artist keep an ASCII-only form while the Unicode fields keep the tag
				// text unchanged.
				beatmap.Title = fenvivik_common.Helpers.GeneralHelper.AsciiOnly(TimingHelper.idf);
				beatmap.TitleUnicode = TimingHelper.idf;
				beatmap.Artist = fenvivik_common.Helpers.GeneralHelper.AsciiOnly(TimingHelper.idg);
				beatmap.ArtistUnicode = TimingHelper.idg;
			}
			else
			{
				TimingHelper.ier(beatmap, honorOffset: false, toggle: false, setFirstPlayedTime: true, original: false);
			}
		}
		catch (ConfigurationException)
		{
			NotificationHub.huh(LocalisationManager.GetString(FenvivikString.Editor_MusicFileNotFound), Color.Red);
			ExitEditor(success: false);
			return;
		}
		// A failed load has already dealt with its own exit, so initialisation stops here.
		if (!this.LoadBeatmap(beatmap, false, false))
		{
			return;
		}
		// Playback rate is clamped to the range 0.1 to 8 before being applied.
		this.LoadBeatmap(FactorialTable.ctj(beatmap.playbackRate, 0.1f, 8f));
		SetupLayers();
		// The mode-specific layer is chosen from the play mode, and every mode not listed falls
		// back to the standard slider editor.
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
		// Times handed over from the statistics overlay replace the tracker's values and mark the
		// state as open; the handover is cleared either way so it is only used once.
		if (StatisticsOverlay.RecentTimes != null && StatisticsOverlay.RecentTimes != Tracker.ComboNumbers)
		{
			Tracker.ComboNumbers = StatisticsOverlay.RecentTimes;
			ChangeHistory.stateOpen = true;
		}
		StatisticsOverlay.RecentTimes = null;
		PlayMode = beatmap.GetPlayMode();
		ToolbarLayerInstance = new TimingEditor(this);
		Composer = new EditorComposer(this);
		InputState.ldm(GameState.KeyDown, HandleKeyDown, MatrixElement.Debounce, InputMode.Take);
		InputState.ldm(GameState.Drag, LoadBeatmap, MatrixElement.Debounce, InputMode.Take);
		InputState.ldm(GameState.MouseUp, HandleMouseUp, MatrixElement.Debounce, InputMode.Take);
		InputState.ldm(GameState.MouseDown, HandleMouseDown, MatrixElement.Debounce, InputMode.Take);
		KeyboardHandler.dgd(LoadBeatmap);
		InputState.ldm(GameState.MouseWheel, HandleMouseWheel, MatrixElement.Debounce, InputMode.Take);
		InputState.ldm(GameState.KeyPress, HandleKeyPress, MatrixElement.Debounce, InputMode.Take);
		InputState.ldm(GameState.KeyRelease, HandleKeyRelease, MatrixElement.Debounce, InputMode.Take);
		// These two bindings use Block rather than Debounce so drag start and end see every key
		// press and release.
		InputState.ldm(GameState.KeyPress, HandleDragStart, MatrixElement.Block, InputMode.Take);
		InputState.ldm(GameState.KeyRelease, HandleDragEnd, MatrixElement.Block, InputMode.Take);
		// This subscription is undone in Dispose; leaving it in place would keep calling into a
		// disposed editor.
		TimingHelper.iet(new TimingHelper.aap(this.LoadBeatmap));
		ModeLayer.__nbe213b7e29608fa653d05393();
		ToolbarLayerInstance.__nbe213b7e29608fa653d05393();
		Composer.__nbe213b7e29608fa653d05393();
		GameBase.ogc.jab(100.0);
		GameBase.ogc.jac(SliderEditor.VisibilityMap[HitSounds.GridSnap]);
		base.Initialize();
		TimingHelper.ier(100, toggle: false);
		// A chart with no timing points opens on the Timing stage, since notes cannot be placed
		// without timing; otherwise the last stage is reused, defaulting to HitObject.
		if (TimingHelper.qzi().Count == 0)
		{
			this.LoadBeatmap(EditStage.Timing);
		}
		else
		{
			this.LoadBeatmap((lastEditMode == EditStage.Nothing) ? EditStage.HitObject : lastEditMode);
		}
		GameBase.ogc.jab(EditMode);
		// A pending seek request has priority and is consumed here, then a stored index, and
		// otherwise playback starts at zero.
		if (GameBase.ojm || GameBase.ojn > 0)
		{
			TimingHelper.ier(GameBase.ojn, honorOffset: false, toggle: false);
			GameBase.ojn = 0;
			GameBase.ojm = false;
		}
		else if (beatmap.collectionIndex > 0)
		{
			TimingHelper.ier(beatmap.collectionIndex, honorOffset: false, toggle: false);
		}
		else
		{
			TimingHelper.ier(0, honorOffset: false, toggle: false);
		}
		SeekTo(TimingHelper.qze());
		GameBase.ogc.jab(TimingHelper.qzj());
		NotificationHub.hui();
		GameBase.ohx.fzi = false;
	}

	protected override void Dispose(bool c)
	{
		GameBase.ogf.ohg.kjm(this, 0);
		GameBase.ogf.ohh.kjm(this, 0);
		TimingHelper.ifc();
		Beatmap currentBeatmap = Tracker.Beatmap;
		// Sibling beatmaps are marked unparsed before reloading from file and reset afterwards, so
		// the manager re-reads them rather than keep edited in-memory state.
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
			BeatmapManager.fqv(list);
		}
		if (activeEditor != null)
		{
			activeEditor.__n18adeb4386a5d44ecdb89b6a();
		}
		// The instance is cleared before the layers are disposed, so static lookups stop finding a
		// half-torn-down editor.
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
		GameBase.oix.gbx(1f);
		Input2.SetDefaultCursor();
		if (ToolbarLayerInstance != null)
		{
			ToolbarLayerInstance.__n3765e58740f1ddc45888c452();
		}
		if (ModeLayer != null)
		{
			ModeLayer.__n3765e58740f1ddc45888c452();
		}
		if (Composer != null)
		{
			Composer.__n3765e58740f1ddc45888c452();
		}
		SampleImport.ResetSamples();
		ConfigBindings.ScreenOffsetX.Value = SavedVolume;
		ReleaseResources();
		TimingHelper.ieu(new TimingHelper.aap(this.LoadBeatmap));
		KeyboardHandler.dge(LoadBeatmap);
		base.Dispose(c);
	}

	public override void Update()
	{
		// Initialisation can exit early and leave these unset, so updating is skipped until both
		// exist.
		if (Canvas == null || activeEditor == null)
		{
			return;
		}
		base.Update();
		Canvas.ebc();
		if (!GameBase.ogf.IsActive)
		{
			HasFocus = false;
		}
		ModeLayer.cjk();
		activeEditor.__n87bf33e93fee642e3bbfe620();
		UpdateToolbars();
		IsKeyHeld = (GameBase.oix.gcf(InputState.mouseDelta) && GameBase.oju == null);
		IsOverProgress = (TimelineBounds.Contains(InputState.mousePosition) && GameBase.oju == null);
		IsOverToolbar = progressBounds.Contains(InputState.mousePosition);
		if (!HasFocus)
		{
			ActiveTool = co.None;
		}
		// Scrubbing seeks about once every 125 ms, or whenever the value is zero, rather than
		// every frame. Example: mouse at 300 px in a 600 px bar of a 120000 ms track gives a seek
		// to 60000.
		if (ActiveTool == co.Scrub && !PlayfieldState.bmq() && (GameBase.ogz % 125 < 16 || TimingHelper.ide == 0))
		{
			TimingHelper.ier((int)(TimingHelper.qza() * ((float)(InputState.mousePosition.X - progressBounds.Left) / (float)progressBounds.Width)), false, false);
		}
		// The overlay and clock accept input only while the toolbar is active or the editor
		// reports false from this check.
		if (toolbarActive || !activeEditor.__n6836d47ea7252bca03aebd9c())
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
		if (GameBase.ogp)
		{
			bool flag = TimingHelper.qzy();
			// Slide animations run only when the play state changes, so they are not restarted
			// every frame.
			if (flag != wasPlaying)
			{
				wasPlaying = flag;
				if (flag)
				{
					playingIndicator.Transformations.RemoveAll((Transformation t) => t.Action == TransformType.Fade);
					playingIndicator.Transformations.Add(new Transformation(TransformType.Fade, 0f, 0.9f, GameBase.ogz, GameBase.ogz + 160, EasingType.Out));
					playingIndicator.Transformations.Add(new Transformation(TransformType.MovementX, -40f, 0f, GameBase.ogz, GameBase.ogz + 160, EasingType.Out));
					playingGlow.nid(0.4f, 100);
					playingGlow.Transformations.RemoveAll((Transformation t) => t.Action == TransformType.Fade);
					playingGlow.Transformations.Add(new Transformation(TransformType.MovementX, -40f, 0f, GameBase.ogz, GameBase.ogz + 160, EasingType.Out));
				}
				else
				{
					playingIndicator.nib(100, 0);
					playingIndicator.Transformations.RemoveAll((Transformation t) => t.Action == TransformType.Fade);
					playingIndicator.Transformations.Add(new Transformation(TransformType.MovementX, 0f, -40f, GameBase.ogz, GameBase.ogz + 160, EasingType.Out));
					playingGlow.nib(100, 0);
					playingGlow.Transformations.RemoveAll((Transformation t) => t.Action == TransformType.Fade);
					playingGlow.Transformations.Add(new Transformation(TransformType.MovementX, 0f, -40f, GameBase.ogz, GameBase.ogz + 160, EasingType.Out));
				}
			}
			// While playing, once its animations finish the glow opacity follows the level value,
			// so a higher value makes it dimmer.
			if (flag && playingGlow.Transformations.Count == 0)
			{
				playingGlow.Opacity = 0.4f - (float)TimingHelper.iek * 0.6f;
			}
		}
		if (IsOverToolbar && !IsBlockingInput() && !activeEditor.__n6836d47ea7252bca03aebd9c())
		{
			// A fade-in is started only when none is running, so hovering does not keep restarting
			// it.
			if (toolbarBackground.Transformations.Count == 0)
			{
				toolbarBackground.nia(200, 0);
				toolbarIcon4.nia(200, 0);
				toolbarIcon2.nia(200, 0);
				toolbarIcon1.nia(200, 0);
				toolbarIcon3.nia(200, 0);
			}
			toolbarActive = false;
		}
		else if (!toolbarArea.Contains(InputState.mousePosition) && toolbarBackground.Opacity == 1f)
		{
			toolbarBackground.nib(200, 0);
			toolbarIcon4.nib(200, 0);
			toolbarIcon2.nib(200, 0);
			toolbarIcon1.nib(200, 0);
			toolbarIcon3.nib(200, 0);
			toolbarActive = false;
		}
		else if (toolbarBackground.IsLoopable)
		{
			ModeLayer.cjk();
			toolbarActive = true;
		}
		else
		{
			toolbarActive = false;
		}
		if (GameBase.ogp)
		{
			if (TimingHelper.ico >= 0)
			{
				// Time is split as minutes, seconds and milliseconds. Example: 83456 ms gives 1,
				// 23 and 456.
				timeText.__n7afbaa3b12fb82fa972bfbd4(string.Format(StringTable.Lookup(1402501723), TimingHelper.ico / 60000, TimingHelper.ico % 60000 / 1000, Math.Max(0, TimingHelper.ico) % 1000));
			}
			else
			{
				// A negative time is formatted from its absolute value with a separate format.
				timeText.__n7afbaa3b12fb82fa972bfbd4(string.Format(StringTable.Lookup(1402499306), -TimingHelper.ico / 60000, -TimingHelper.ico % 60000 / 1000, Math.Max(0, -TimingHelper.ico) % 1000));
				percentText.__n7afbaa3b12fb82fa972bfbd4(StringTable.Lookup(1402499213));
			}
			if (TimingHelper.ico < 0)
			{
				percentText.__n7afbaa3b12fb82fa972bfbd4(StringTable.Lookup(1402499213));
			}
			else if (TimingHelper.ico > TimingHelper.qza())
			{
				percentText.__n7afbaa3b12fb82fa972bfbd4(StringTable.Lookup(1402499201));
			}
			else
			{
				percentText.__n7afbaa3b12fb82fa972bfbd4(string.Format(StringTable.Lookup(1402499253), (float)TimingHelper.ico / (float)TimingHelper.qza() * 100f));
			}
		}
		// The marker is placed in proportion to time over track length and can move past the bar's
		// ends when time falls outside that range.
		progressMarker.Velocity = new Vector2((float)progressBounds.Left + (float)TimingHelper.ico / (float)TimingHelper.qza() * (float)progressBounds.Width, progressBounds.Top + progressBounds.Height / 2);
	}

	public override void Draw()
	{
		if (Canvas == null || activeEditor == null)
		{
			return;
		}
		base.Draw();
		Canvas.qpp();
		Canvas.ebb();
		// The tracker is not drawn on the Timing stage or in mania.
		if (EditMode != EditStage.Timing && PlayMode != PlayModes.FenvivikMania)
		{
			Tracker.jps();
		}
		if (Cursor != null)
		{
			Cursor.hxh();
		}
		HudLayer.qwb();
		DrawOverlays();
		DrawMarkers();
		FooterLayer.qwb();
		activeEditor.__nf942738f800a3fef22254bb1();
		Overlay.qwb();
	}
}
