internal sealed partial class FrameProfiler
{
	private readonly ThreadRunner runner;
	private Callback callback;
	internal double MinFrameMs;
	internal double MaxFrameMs;
	internal double AverageFrameMs;
	internal double LastFrameMs;
	/// <summary>
	/// Holds the last 120 frames as (timestamp ms, frame length ms) pairs.
	/// </summary>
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
	/// Holds total milliseconds per stage, summed over every completed outermost Begin/End pair;
	/// nothing in this class resets it.
	/// </summary>
	internal System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.AtomicValue<double>> SceneTimes = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.AtomicValue<double>>();
	internal System.Collections.Generic.Stack<LoopStage> ScopeStack = new System.Collections.Generic.Stack<LoopStage>();
	internal System.Collections.Concurrent.ConcurrentDictionary<Counter, fenvivik.Helpers.AtomicValue<int>> SceneCounts = new System.Collections.Concurrent.ConcurrentDictionary<Counter, fenvivik.Helpers.AtomicValue<int>>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.HighPerformanceCircularBuffer<double>> stageHistory = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.HighPerformanceCircularBuffer<double>>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.ThreadSafeRunningAverage> stageAverages = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, fenvivik.Helpers.ThreadSafeRunningAverage>();
	/// <summary>
	/// stageStartTimes and stageDepths together let Begin/End pairs nest per stage, so that only
	/// the outermost pair is timed.
	/// </summary>
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, double> stageStartTimes = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, double>();
	private System.Collections.Concurrent.ConcurrentDictionary<LoopStage, int> stageDepths = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, int>();
	private fenvivik_common.Helpers.Logger logger = fenvivik_common.Helpers.Logger.GetLogger(fenvivik_common.Helpers.LoggingTarget.Performance, true);
	internal System.Collections.Concurrent.ConcurrentDictionary<int, int> ThreadCounts = new System.Collections.Concurrent.ConcurrentDictionary<int, int>();
	internal int[] ThreadBuckets = new int[3];
	internal System.Collections.Generic.List<(int g, long v)> Samples = new System.Collections.Generic.List<(int g, long v)>();
	/// <summary>
	/// Holds the last 120 frame lengths; AverageFrameMs is the mean of whatever this buffer holds.
	/// </summary>
	private fenvivik.Helpers.HighPerformanceCircularBuffer<double> frameTimes = new fenvivik.Helpers.HighPerformanceCircularBuffer<double>(120);
	/// <summary>
	/// These stay -1 until the matching stage first ends, which tells "never measured" apart from 0
	/// ms.
	/// </summary>
	internal double LastUpdateMs = -1;
	internal double LastDrawMs = -1;
	internal double LastSwapMs = -1;
	internal System.Collections.Concurrent.ConcurrentDictionary<LoopStage, System.Diagnostics.StackTrace> CallerTraces = new System.Collections.Concurrent.ConcurrentDictionary<LoopStage, System.Diagnostics.StackTrace>();
	public FrameProfiler(double limit)
	{
		OnFrameLimitChanged(true);
		frameLimit = limit;
		// The subscription keeps frameLimitEnabled in step with the setting from now on.
		ConfigBindings.EnableCursorRotation.ValueChanged += OnFrameLimitChanged;
		frameHistory = new fenvivik.Helpers.HighPerformanceCircularBuffer<System.ValueTuple<double, double>>(120);
		InitializeSamples();
	}

	/// <summary>
	/// This overload never assigns frameLimit, so it stays 0 and the frameLimit &gt; 0 check in
	/// EndFrame never counts long frames.
	/// </summary>
	public FrameProfiler(ThreadRunner threadRunner)
	{
		runner = threadRunner;
		ConfigBindings.EnableCursorRotation.ValueChanged += OnHostFrameLimitChanged;
		frameHistory = new fenvivik.Helpers.HighPerformanceCircularBuffer<System.ValueTuple<double, double>>(120);
		InitializeSamples();
		_ = fenvivik.GameBase.ohp;
	}

	private void OnFrameLimitChanged(object sender, System.EventArgs e = null)
	{
		// Frame limiting counts as enabled only with a positive limit and the setting switched on.
		frameLimitEnabled = frameLimit > 0 && ConfigBindings.EnableCursorRotation.Value;
	}

	private void OnHostFrameLimitChanged(object sender, System.EventArgs e)
	{
		frameLimitEnabled = ConfigBindings.EnableCursorRotation.Value;
	}

	/// <summary>
	/// Starts a fresh one-second window for the per-second figures.
	/// </summary>
	private void InitializeSamples()
	{
		Samples.Clear();
		accumulatedFrames = 0;
		accumulatedUpdateTime = 0;
		accumulatedDrawTime = 0;
		lastResetTime = Now();
	}

	/// <summary>
	/// Converts raw Stopwatch ticks to milliseconds. For example, a timestamp of 25,000,000 at a
	/// frequency of 10,000,000 gives 2500 ms.
	/// </summary>
	private static double Now() => System.Diagnostics.Stopwatch.GetTimestamp() * 1000.0 / System.Diagnostics.Stopwatch.Frequency;

	/// <summary>
	/// The callback runs at the end of every frame.
	/// </summary>
	internal void Add(Callback frameCallback) => callback += frameCallback;

	internal void Remove(Callback frameCallback) => callback -= frameCallback;

	/// <summary>
	/// The counter is created at 0 on first use and then incremented through the atomic wrapper.
	/// </summary>
	internal void Add(Counter counter) => SceneCounts.GetOrAdd(counter, _ => new fenvivik.Helpers.AtomicValue<int>(0)).Update(v => v + 1);

	internal void Begin(LoopStage stage)
	{
		// Only the outermost Begin records a start time. Begin, Begin, End, End gives one timing,
		// from the first Begin to the last End.
		int depth = stageDepths.AddOrUpdate(stage, 1, (_, d) => d + 1);
		if (depth == 1)
			stageStartTimes[stage] = Now();
	}

	internal void End(LoopStage stage)
	{
		// The depth is clamped at 0, so a stray End never drives it negative. Timing is recorded
		// only when the depth returns to 0 and a start exists, and TryRemove consumes that start
		// so it cannot be recorded twice.
		if (stageDepths.AddOrUpdate(stage, 0, (_, d) => System.Math.Max(0, d - 1)) != 0 || !stageStartTimes.TryRemove(stage, out double start))
			return;

		// Each finished timing feeds the running total, a 120-entry history and a 120-sample
		// running average for its stage.
		double elapsed = Now() - start;
		SceneTimes.GetOrAdd(stage, _ => new fenvivik.Helpers.AtomicValue<double>(0)).Update(v => v + elapsed);
		stageHistory.GetOrAdd(stage, _ => new fenvivik.Helpers.HighPerformanceCircularBuffer<double>(120)).Add(elapsed);
		stageAverages.GetOrAdd(stage, _ => new fenvivik.Helpers.ThreadSafeRunningAverage(120)).Add(elapsed);

		switch (stage)
		{
			case LoopStage.Update:
				LastUpdateMs = elapsed;
				accumulatedUpdateTime += elapsed;
				TotalUpdates++;
				break;
			case LoopStage.Draw:
				LastDrawMs = elapsed;
				accumulatedDrawTime += elapsed;
				TotalDraws++;
				// The end of Draw closes the frame, so frame lengths are measured from one Draw
				// end to the next.
				EndFrame();
				break;
			case LoopStage.SwapBuffer:
				LastSwapMs = elapsed;
				break;
		}
	}

	/// <summary>
	/// Records the frame time since the previous frame and refreshes the per-second figures once a
	/// second.
	/// </summary>
	private void EndFrame()
	{
		double now = Now();
		// The first frame only stores a timestamp, because there is no earlier frame to measure
		// against.
		if (LastTimestamp > 0)
		{
			LastFrameMs = now - LastTimestamp;
			frameTimes.Add(LastFrameMs);
			frameHistory.Add((now, LastFrameMs));
			MinFrameMs = TotalFrames == 0 ? LastFrameMs : System.Math.Min(MinFrameMs, LastFrameMs);
			MaxFrameMs = System.Math.Max(MaxFrameMs, LastFrameMs);
			AverageFrameMs = System.Linq.Enumerable.Average(frameTimes);
			// A long frame is one that lasts more than twice the target frame time. With a limit
			// of 240, the threshold is 2000 / 240 ≈ 8.33 ms.
			if (frameLimitEnabled && frameLimit > 0 && LastFrameMs > 2000 / frameLimit)
				LongFrames++;
		}
		LastTimestamp = now;
		TotalFrames++;
		accumulatedFrames++;

		// The figures refresh once at least a second has passed. For example, 150 frames over 1.25
		// s gives 120 per second, and then the window restarts.
		if (now - lastResetTime >= 1000)
		{
			double seconds = (now - lastResetTime) / 1000;
			UpdatesPerSecond = accumulatedFrames / seconds;
			DrawsPerSecond = accumulatedFrames / seconds;
			InitializeSamples();
		}

		// Callbacks run after all of this frame's figures are updated, so handlers read current
		// values.
		callback?.Invoke();
	}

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
