/*
 * Holds the recorder's state in static fields shared by all callers: the captured frames, pending
 * score events, session data and the replay lists. Reset clears this state under the SyncRoot
 * lock. It can keep the session and the replay lists while dropping only what was captured.
 */
using System;
using System.Collections.Generic;
using fenvivik_common.Bancho.Objects;

internal static class ReplayRecorder
{
    internal static LobbyMatchData CurrentSession;
    private static bool dspUpdated;
    internal static int FrameCount;
    internal static bScoreFrame LastScoreFrame;
    internal static bool IsCapturing;
    private static bool exitScheduled;
    internal static ReplayAction CurrentAction;
    private static int s_previousScore;
    private static bool completed;
    /// <summary>
    /// This is the lock that Reset takes, so other code that touches these fields can share the
    /// same lock object.
    /// </summary>
    internal static object SyncRoot = new object();
    private static ReplayAction lastFrameAction;
    internal static Queue<Score> PendingEvents = new Queue<Score>();
    public static List<LobbyMatchData> Replays = new List<LobbyMatchData>();
    public static List<LobbyMatchData> CompletedReplays = new List<LobbyMatchData>();
    internal static List<bReplayFrame> Frames = new List<bReplayFrame>();

    private static class Events
    {
        public static EventHandler Changed;
    }

    /// <summary>
    /// Drops what was recorded; without HUD the spectator lists go too.
    /// </summary>
    internal static void Reset(bool HUD)
    {
        lock (SyncRoot)
        {
            Frames.Clear();
            PendingEvents.Clear();
            FrameCount = 0;
            LastScoreFrame = null;
            IsCapturing = false;
            completed = false;
            // With HUD set, only the capture state is cleared, and CurrentSession, Replays and
            // CompletedReplays remain.
            if (HUD)
                return;
            CurrentSession = null;
            Replays.Clear();
            CompletedReplays.Clear();
        }
    }
}
