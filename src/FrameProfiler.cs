internal sealed partial class FrameProfiler
{
	private readonly ThreadRunner runner;
	private Callback callback;
	internal double MinFrameMs;
	internal double MaxFrameMs;
	internal double AverageFrameMs;
	internal double LastFrameMs;
	private fenvivik.Helpers.HighPerformanceCircularBuffer<System.ValueTuple<double, double>> frameHistory;
	private int frameIndex;
	private int sampleIndex;
	private double accumulatedUpdateTime;
	private double accumulatedDrawTime;
	private int accumulatedFrames;
	private double lastResetTime;
	internal double UpdatesPerSecond;
	internal double DrawsPerSecond;
	internal long TotalUpdates;
	internal long TotalDraws;
	internal long TotalFrames;
	internal long SkippedFrames;
	internal long LongFrames;
	internal int ThreadCount;
	internal int ActiveThreads;
	internal bool IsRecording;
	internal long RecordStartTicks;
	private bool frameLimitEnabled;
	private double frameLimit;
	internal System.Diagnostics.StackTrace CallerTrace;
	internal string CallerName;
	internal double LastTimestamp;
	internal System.Diagnostics.Stopwatch UpdateWatch = new System.Diagnostics.Stopwatch();
	internal System.Diagnostics.Stopwatch DrawWatch = new System.Diagnostics.Stopwatch();
	/// <summary>
	/// Concurrent maps let several threads record stage times without a shared lock.
	/// </summary>
	internal System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.AtomicValue<double>> SceneTimes = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.AtomicValue<double>>();
	/// <summary>
	/// A plain Stack is not thread-safe, so pushes and pops must stay on one thread.
	/// </summary>
	internal System.Collections.Generic.Stack<LoopStage> ScopeStack = new System.Collections.Generic.Stack<LoopStage>();
	internal System.Collections.Concurrent.ConcurrentDictionary<Counter, fenvivik.Helpers.AtomicValue<int>> SceneCounts = new System.Collections.Concurrent.ConcurrentDictionary<Counter, fenvivik.Helpers.AtomicValue<int>>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.HighPerformanceCircularBuffer<double>> stageHistory = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.HighPerformanceCircularBuffer<double>>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.ThreadSafeRunningAverage> stageAverages = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.ThreadSafeRunningAverage>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, double> stageStartTimes = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, double>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, int> stageDepths = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, int>();
	private fenvivik_common.Helpers.Logger logger = fenvivik_common.Helpers.Logger.GetLogger(fenvivik_common.Helpers.LoggingTarget.Performance, true);
	internal System.Collections.Concurrent.ConcurrentDictionary<int, int> ThreadCounts = new System.Collections.Concurrent.ConcurrentDictionary<int, int>();
	/// <summary>
	/// Fixed at three buckets; an index of 3 or more throws.
	/// </summary>
	internal int[] ThreadBuckets = new int[3];
	internal System.Collections.Generic.List<(int g, long v)> Samples = new System.Collections.Generic.List<(int g, long v)>();
	/// <summary>
	/// Keeps only the latest 120 frame times, so any figure taken from it covers at most 120
	/// frames.
	/// </summary>
	private fenvivik.Helpers.HighPerformanceCircularBuffer<double> frameTimes = new fenvivik.Helpers.HighPerformanceCircularBuffer<double>(120);
	/// <summary>
	/// -1 marks that no update has been timed yet; a real duration is never negative.
	/// </summary>
	internal double LastUpdateMs = -1;
	internal double LastDrawMs = -1;
	internal double LastSwapMs = -1;
	internal System.Collections.Concurrent.ConcurrentDictionary<LoopStage, System.Diagnostics.StackTrace> CallerTraces = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, System.Diagnostics.StackTrace>();
	public FrameProfiler(double limit)
	{
		// Runs before frameLimit is assigned, so the handler sees the field still at zero rather
		// than the passed limit.
		OnFrameLimitChanged(true);
		// Set after the initial change callback above; later handler calls see this value.
		frameLimit = limit;
		ConfigBindings.EnableCursorRotation.ValueChanged += OnFrameLimitChanged;
		// Holds the last 120 entries of pairs of doubles; older entries are overwritten once full.
		frameHistory = new fenvivik.Helpers.HighPerformanceCircularBuffer<System.ValueTuple<double, double>>(120);
		InitializeSamples();
	}

	/// <summary>
	/// This overload never sets frameLimit, so it stays at zero.
	/// </summary>
	public FrameProfiler(ThreadRunner threadRunner)
	{
		runner = threadRunner;
		ConfigBindings.EnableCursorRotation.ValueChanged += OnHostFrameLimitChanged;
		frameHistory = new fenvivik.Helpers.HighPerformanceCircularBuffer<System.ValueTuple<double, double>>(120);
		InitializeSamples();
		// Reads the static only for its side effect of touching GameBase; the value is dropped.
		_ = fenvivik.GameBase.ohp;
	}

	/// <summary>
	/// Values are explicit, so renumbering would change any stored or sent screen codes.
	/// </summary>
	public enum GameScreen
	{
		None = 0,
		Menu = 1,
		Edit = 2,
		Play = 3,
		Exit = 4,
		SelectEdit = 5,
		SelectPlay = 6,
		SelectDrawings = 7,
		Rank = 8,
		Update = 9,
		Busy = 10,
		Unknown = 11,
		Lobby = 12,
		MatchSetup = 13,
		SelectMulti = 14,
		RankingVs = 15,
		OnlineSelection = 16,
		OptionsOffsetWizard = 17,
		RankingTagCoop = 18,
		RankingTeam = 19,
		BeatmapImport = 20,
		PackageUpdater = 21,
		Benchmark = 22,
		Tourney = 23,
		Charts = 24,
		All = 25
	}
}
