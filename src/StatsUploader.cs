/*
 * Collects exception reports in memory by category and uploads them in the background. ReportError
 * files a report with one of two collectors, keyed by table strings, and drops any other category.
 * A timer drains each collector every 5 seconds and queues one submission for each non-empty
 * category on a batch processor. The processor's callback posts each submission as JSON. A failed
 * post is written to the console, and the remaining submissions are still sent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using fenvivik.Helpers;

internal static partial class StatsUploader
{
    private static readonly Dictionary<string, UserStatsBase> statsByName;
    private static readonly BatchProcessor<StatsSubmission> submissionBatcher;
    private static Timer flushTimer;

    static StatsUploader()
    {
        // These two keys are the only categories ReportError accepts.
        statsByName = new Dictionary<string, UserStatsBase>
        {
            [StringTable.Lookup(1402495593)] = new UserStatsBase(),
            [StringTable.Lookup(1402561476)] = new TimedUserStats()
        };

        // Each submission in a batch is posted separately inside its own try, so one failed upload
        // does not stop the others.
        submissionBatcher = new BatchProcessor<StatsSubmission>(async submissions =>
        {
            foreach (StatsSubmission submission in submissions)
            {
                try
                {
                    Submit(submission);
                }
                catch (Exception e)
                {
                    Console.WriteLine(StringTable.Lookup(1402561072) + e.Message);
                }
            }
        }, 5, 100, TimeSpan.FromSeconds(5));

        // The first flush runs 5 seconds after the class is first used, then every 5 seconds after
        // that. Timer callbacks run on a thread-pool thread, which is why the collectors lock.
        flushTimer = new Timer(OnFlushTimer, null, 5000, 5000);
    }

    /// <summary>
    /// Queues the report under its category until the next flush.
    /// </summary>
    internal static void ReportError(ExceptionFeedback feedback, string category)
    {
        if (statsByName.TryGetValue(category, out UserStatsBase stats))
            stats.Add(feedback);
    }

    private static void OnFlushTimer(object state)
    {
        foreach (KeyValuePair<string, UserStatsBase> pair in statsByName)
        {
            Dictionary<string, ExceptionFeedback> taken = pair.Value.Take();
            if (taken.Count > 0)
                submissionBatcher.Add(new StatsSubmission { Username = ConfigBindings.UserName?.Value, SubmissionTypes = { pair.Key }, Stack = taken });
        }
    }

    /// <summary>
    /// Posts the submission as JSON to the web server's error report endpoint.
    /// </summary>
    private static void Submit(StatsSubmission submission)
    {
        using (System.Net.WebClient client = new System.Net.WebClient())
        {
            client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
            // Blocks until the upload finishes; any failure throws back to the batch callback,
            // which logs it.
            client.UploadString(BuildInfo.GetWebUrl() + "web/fenvivik-error.php", Newtonsoft.Json.JsonConvert.SerializeObject(submission));
        }
    }

    private class UserStatsBase
    {
        private Dictionary<string, ExceptionFeedback> entries = new Dictionary<string, ExceptionFeedback>();
        private AtomicValue<int> primaryCount = new AtomicValue<int>(0);
        private AtomicValue<int> secondaryCount = new AtomicValue<int>(0);

        /// <summary>
        /// Reports with the same exception text are kept once; the count of all reports grows.
        /// </summary>
        internal void Add(ExceptionFeedback feedback)
        {
            // The key joins the exception text and the feedback text, so a repeat replaces the
            // earlier entry and the latest report wins.
            lock (entries)
                entries[feedback.Exception + feedback.Feedback] = feedback;
            primaryCount.Update(v => v + 1);
        }

        internal Dictionary<string, ExceptionFeedback> Take()
        {
            lock (entries)
            {
                // Copy and clear happen under one lock, so a report added at the same time lands
                // in either this batch or the next.
                Dictionary<string, ExceptionFeedback> taken = new Dictionary<string, ExceptionFeedback>(entries);
                entries.Clear();
                // Grows by the number of distinct reports taken.
                secondaryCount.Update(v => v + taken.Count);
                return taken;
            }
        }
    }

    /// <summary>
    /// Adds per-name statistics and a 120-sample circular buffer on top of the base collector.
    /// </summary>
    private sealed class TimedUserStats : UserStatsBase
    {
        private Dictionary<string, PerformanceStatistics> statistics = new Dictionary<string, PerformanceStatistics>();
        private HighPerformanceCircularBuffer<double> samples = new HighPerformanceCircularBuffer<double>(120);
    }

    /// <summary>
    /// Serialised with Json.NET, using these property names as the JSON keys.
    /// </summary>
    private sealed class StatsSubmission
    {
        public string Username { get; set; }

        public string UserId { get; set; }

        public List<string> SubmissionTypes { get; set; } = new List<string>();

        public Dictionary<string, ExceptionFeedback> Stack { get; set; } = new Dictionary<string, ExceptionFeedback>();
    }
}
