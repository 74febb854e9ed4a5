/*
 * Extends ExceptionFeedback with timing fields. Serialization is opt-in, so only members marked
 * JsonProperty, here TickScale, are written to JSON.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class PerformanceStatistics : ExceptionFeedback
{
    private double secondsSinceEpoch;
    private double secondsSinceSystemStarted;

    private string tickSourceName = string.Empty;
    private string systemTickSourceName = string.Empty;

    /// <summary>
    /// Captured once, when the object is created.
    /// </summary>
    private string clockText = fenvivik.GameBase.SessionClock.ToString();

    private int millisecondsRemaining;
    private int secondsRemaining;
    private int minutesRemaining;
    private long totalThousandthsRemaining;
    private long totalMillisecondsRemaining;
    private long totalTicksRemaining;
    private double totalHoursRemaining;
    private double totalMinutesRemaining;
    private double totalSecondsRemaining;
    private bool isCorrupted;
    private int counter;

    internal PerformanceStatistics()
    {
        // Uses the game's shared duration timer.
        TickSource = fenvivik.GameBase.DurationTimer;
        // Converts timer ticks to milliseconds: a 10,000,000 Hz timer gives 0.0001 ms per tick.
        TickScale = 1000.0 / fenvivik.GameBase.GetTimerFrequency();
    }

    /// <summary>
    /// The clock whose ticks are measured, and milliseconds per tick.
    /// </summary>
    internal System.Diagnostics.Stopwatch TickSource;

    [JsonProperty]
    internal double TickScale;
}
