/*
 * Runs a multiplayer match's gameplay on top of Player: it builds the scoreboard, reports the
 * local score and reacts to the server's match packets. A static handler, hooked once for the
 * type, turns packets into static flags and a locked queue of score frames, and Update reads them
 * on the game thread. Gameplay does not advance until the server reports every player loaded,
 * after UpdateWaiting has built the slot list and sent its load notice. When the server ends the
 * match, CheckCompletion moves to the ranking screen for the team type, and Dispose leaves the
 * match unless that is where it is going.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;

internal sealed partial class MultiplayerMode : Player
{
    /// <summary>
    /// Set by the server's all-loaded packet; until then Update only runs UpdateWaiting and
    /// gameplay does not advance.
    /// </summary>
    internal static bool allPlayersLoaded;
    /// <summary>
    /// Set by the server's skip packet; Initialize clears it unless the last mode was Play.
    /// </summary>
    internal static bool skipRequested;
    /// <summary>
    /// Static so that Reset and the results screens reach the match after this instance is gone;
    /// HandleExit and Reset clear it.
    /// </summary>
    internal static MultiplayerMatch lobbyData;
    /// <summary>
    /// Raised by the packet handler after it queues a frame; Update drains the queue when this is
    /// set.
    /// </summary>
    internal static bool scoreUpdatePending;
    /// <summary>
    /// The scoreboard kept for TeamWins and the results screens; Dispose replaces it with a copy
    /// because playerList is set to null there.
    /// </summary>
    internal static List<PlayerSlotDisplay> lastPlayerList;
    private bool isCompleted;
    internal bool teamModeActive;
    private bool leavePending;
    internal TextSprite statusText;
    internal DisposableComponent teamMode;
    /// <summary>
    /// The live instance, reached by the static packet handler; Dispose clears it first.
    /// </summary>
    internal static MultiplayerMode current;
    private bool isSpectating;
    /// <summary>
    /// Index of the local player's slot, sent as the id of every score frame.
    /// </summary>
    internal int localSlot;
    internal static bool isTeamMode;
    private bScoreFrame lastScoreFrame;
    public static MatchScoreOverlay ScoreOverlay;
    private bool notificationShown;
    private int frameCount;
    private bool scoreSent;
    private int retryDelay;
    private bool isClosing;
    internal List<Vector2>[] playerPositions = new List<Vector2>[bMatch.MAX_PLAYERS];
    /// <summary>
    /// One entry per match slot, null for empty ones, so a slot number indexes it directly.
    /// </summary>
    internal List<PlayerSlotDisplay> playerList = new List<PlayerSlotDisplay>();
    private string requestTemplate = StringTable.Lookup(1402473723);
    internal MultiplayerMode(MultiplayerMatch match)
    {
        // Written before anything reads it, as Initialize returns to the lobby when it is null.
        lobbyData = match;
        Player.SetPlayMode(lobbyData.playMode);
        isTeamMode = match.TeamMode;
        // Picks the component that Update drives each frame for the match's team type.
        switch (lobbyData.matchTeamType)
        {
            case MatchTeamTypes.HeadToHead:
                teamMode = new HeadToHeadTeamMode(this);
                break;
            case MatchTeamTypes.TeamVs:
                teamMode = new SettingsPanel(this);
                break;
            case MatchTeamTypes.TagCoop:
            case MatchTeamTypes.TagTeamVs:
                teamMode = new ReplayMode(this);
                break;
        }
        current = this;
        NotificationHub.Refresh();
    }

    public override void Initialize()
    {
        if (lobbyData == null)
        {
            // Without a match there is nothing to play; base.Initialize is skipped.
            GameBase.ChangeMode(FenvivikModes.Lobby, false);
            return;
        }

        // Shares the list, still empty here, until UpdateWaiting fills it.
        lastPlayerList = playerList;
        // Coming back from Play keeps the loaded and skip flags and the retry count; from any
        // other mode they start over.
        switch (GameBase.LastMode)
        {
            case FenvivikModes.Play:
                break;
            default:
                allPlayersLoaded = false;
                skipRequested = false;
                Player.retryCount = 0;
                break;
        }
        scoreUpdatePending = false;
        // When the lowest bit of specialModes is clear the match's mods are imposed; otherwise the
        // current mods stay as they are.
        if (((int)lobbyData.specialModes & 1) == 0)
        {
            ModState.CurrentMods = lobbyData.activeMods;
        }

        base.Initialize();
    }

    protected override void Dispose(bool a)
    {
        // Cleared first so packets arriving during teardown no longer reach this instance.
        current = null;
        if (ScoreOverlay != null)
            ScoreOverlay.Close();

        // Must run before playerList is nulled, since it walks the slots to remove their sprites.
        this.Cleanup();
        // A copy, because playerList itself is dropped on the next line.
        lastPlayerList = new List<PlayerSlotDisplay>(playerList);
        playerList = null;
        teamMode.Dispose();

        // Moving to one of the three results screens does not count as leaving; any other next
        // mode runs HandleExit.
        if (GameBase.NextMode != FenvivikModes.RankingTagCoop
            && GameBase.NextMode != FenvivikModes.RankingTeam
            && GameBase.NextMode != FenvivikModes.RankingVs)
        {
            HandleExit();
        }
        base.Dispose(a);
    }

    public override void Draw()
    {
        if (Player.isFailed)
            RenderSettings.EnableSmoothing = false;

        base.Draw();
    }

    public override void Update()
    {
        if (!BanchoSession.IsReady && GameBase.OnlineStatus == OnlineState.InMatch)
        {
            NotificationHub.Show(
                LocalisationManager.GetString(FenvivikString.MultiplayerDisconnected));

            GameBase.ChangeMode(FenvivikModes.Menu, false);
        }

        // Nothing below, gameplay included, runs until the server reports every player loaded.
        if (IsWaiting() || !allPlayersLoaded)
        {
            UpdateWaiting();
            return;
        }

        if (!notificationShown)
        {
            notificationShown = true;
            NotificationHub.Refresh();
        }

        if (!hasLoaded && TimingHelper.UpdateRate())
            NotificationHub.Refresh();

        if (teamModeActive)
            teamMode.Prepare();

        base.Update();

        // Score reports start only once the scoreboard has been built.
        if (hasLoaded)
            UpdateSession();

        // Frames queued by the packet handler are applied here, on the update thread.
        if (scoreUpdatePending)
            ProcessScoreUpdate();

        if (isTeamMode && ScoreOverlay != null)
            ScoreOverlay.UpdateScores();

        if (leavePending && GameBase.OnlineStatus == OnlineState.InMatch)
            HandleLeave();

        teamMode.Update();
        // Checked every frame, first for the local end of play and then for the server's match
        // end.
        this.CheckCompletion(false);
    }

    /// <summary>
    /// The local player's slot display, kept for the results screens.
    /// </summary>
    internal static MatchSlot LocalPlayerSlot;
    private static bool matchCompleted;
    private static readonly Queue<bScoreFrame> pendingFrames = new Queue<bScoreFrame>();
    private bool hasLoaded;
    private int lastScoreSendTime;
    private readonly Dictionary<Sprite, Vector2> slotOffsets = new Dictionary<Sprite, Vector2>();

    static MultiplayerMode()
    {
        // Hooked once for the type rather than per instance, so packets reach whichever instance
        // is in current.
        BanchoSession.PacketReceived += OnPlayPacket;
    }

    /// <summary>
    /// Match packets during play: everyone loaded, scores, failures, skip and the end.
    /// </summary>
    private static void OnPlayPacket(RequestType type, SerializationReader reader)
    {
        switch (type)
        {
            case RequestType.Server_MatchAllPlayersLoaded:
                allPlayersLoaded = true;
                break;
            case RequestType.Server_MatchScoreUpdate:
                // The queue is shared with ProcessScoreUpdate, which drains it under the same
                // lock; the flag is raised only after the frame is in.
                lock (pendingFrames)
                    pendingFrames.Enqueue(new bScoreFrame(reader));
                scoreUpdatePending = true;
                break;
            case RequestType.Server_MatchPlayerFailed:
                // Indices outside the list, empty slots, or no running instance: the packet is
                // ignored.
                int failedSlot = reader.ReadInt32();
                if (current != null && failedSlot >= 0 && failedSlot < current.playerList.Count && current.playerList[failedSlot] != null)
                    current.playerList[failedSlot].IsReady = false;
                break;
            case RequestType.Server_MatchSkip:
                skipRequested = true;
                break;
            case RequestType.Server_MatchComplete:
                matchCompleted = true;
                break;
        }
    }

    /// <summary>
    /// Clears the multiplayer state once the results are left.
    /// </summary>
    internal static void Reset()
    {
        lobbyData = null;
        lastPlayerList = null;
        LocalPlayerSlot = null;
        ScoreOverlay = null;
        // Flags and the queue are cleared together so the next match starts with no packets left
        // over from this one.
        allPlayersLoaded = skipRequested = scoreUpdatePending = matchCompleted = false;
        lock (pendingFrames)
            pendingFrames.Clear();
        // Puts the lobby screen back to setup only while a room is still joined.
        if (LobbyMode.CurrentRoom != null)
            LobbyScreen.lobbyState = LobbyStatus.Setup;
    }

    /// <summary>
    /// True when the team's total (by the match's win condition) beats the other team's.
    /// </summary>
    internal static bool TeamWins(SlotTeams team)
    {
        // No scoreboard yet, or none any more: no team wins.
        if (lastPlayerList == null)
            return false;
        double mine = 0, theirs = 0;
        foreach (PlayerSlotDisplay slot in lastPlayerList)
        {
            if (slot == null || slot.GetTeam() == SlotTeams.Neutral)
                continue;
            // Accuracy and Combo scoring read the slot's Player score when it has one; otherwise,
            // and for every other scoring type, the slot's Score counts.
            double value = slot.ScoringType == MatchScoringTypes.Accuracy && slot.Player != null ? slot.Player.GetAccuracy() : slot.ScoringType == MatchScoringTypes.Combo && slot.Player != null ? slot.Player.MaxCombo : slot.Score;
            // Every non-Neutral team other than the given one counts as the opposition.
            if (slot.GetTeam() == team)
                mine += value;
            else
                theirs += value;
        }
        // Strictly greater, so a tie is no win; with 500 and 300 against 700, the 800 wins.
        return mine > theirs;
    }

    private void Cleanup()
    {
        // Mods return to the room's when a room is joined; otherwise the current mods stay.
        ModState.CurrentMods = LobbyMode.CurrentRoom != null ? LobbyMode.CurrentRoom.activeMods : ModState.CurrentMods;
        foreach (PlayerSlotDisplay slot in playerList)
            if (slot != null)
                slot.Sprites.ForEach(UiSpriteManager.Remove);
    }

    /// <summary>
    /// Leaving play before the results leaves the match's play as well: the slot goes back to
    /// the match setup.
    /// </summary>
    private void HandleExit()
    {
        if (LobbyMode.CurrentRoom == null)
            return;
        // Only a play that had not finished is reported as failed.
        if (!isCompleted)
            BanchoSession.Queue(new Request(RequestType.Client_MatchFailed));
        LobbyScreen.lobbyState = LobbyStatus.Setup;
        lobbyData = null;
    }

    /// <summary>
    /// Waiting lasts until Player is initialized and a match is present.
    /// </summary>
    private bool IsWaiting() => !Player.Initialized || lobbyData == null;

    /// <summary>
    /// Tells the server once that the beatmap is loaded and sets up the scoreboard.
    /// </summary>
    private void UpdateWaiting()
    {
        // Builds the scoreboard once; hasLoaded then stays true for this instance.
        if (hasLoaded || IsWaiting())
            return;
        hasLoaded = true;
        for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
        {
            // A slot's user comes from the match data, else from a stats lookup by slot id when
            // that id is positive.
            LobbyMatchData user = lobbyData.players[i] ?? (lobbyData.slotId[i] > 0 ? BanchoSession.GetUserStats(lobbyData.slotId[i], true) : null);
            if (user == null || (lobbyData.slotStatus[i] & SlotStatus.HasPlayer) == 0)
            {
                // The null keeps list positions equal to slot numbers, which score frames and
                // failure packets rely on.
                playerList.Add(null);
                continue;
            }
            // Slot displays are numbered from 1.
            PlayerSlotDisplay slot = new MultiplayerMatch2(i + 1, user, lobbyData.matchScoringType, lobbyData.playMode, lobbyData.slotTeam[i]);
            playerList.Add(slot);
            foreach (Sprite sprite in slot.Sprites)
                slotOffsets[sprite] = sprite.Velocity;
            slot.Show();
            UiSpriteManager.Add(slot.Sprites);
            // Matching the logged-in user's id marks the local slot.
            if (user.UserId == GameBase.User.UserId)
            {
                localSlot = i;
                LocalPlayerSlot = slot;
            }
        }
        lastPlayerList = playerList;
        if (isTeamMode)
            ScoreOverlay = new MatchScoreOverlay(this, spriteManagerScore);
        layoutSlots();
        // The load notice goes out only after the scoreboard is ready.
        BanchoSession.Queue(new Request(RequestType.Client_MatchLoadComplete));
    }

    /// <summary>
    /// Sends the local score about twice a second while playing.
    /// </summary>
    private void UpdateSession()
    {
        // At most one report per 500 of GameBase.Time, and none once the play is complete.
        if (CurrentScore == null || GameBase.Time - lastScoreSendTime < 500 || isCompleted)
            return;
        lastScoreSendTime = GameBase.Time;
        // HP is scaled to 0..200, so half health sends 100; combos are narrowed to ushort.
        lastScoreFrame = new bScoreFrame { time = TimingHelper.CurrentTime, id = (byte)localSlot, Count300 = CurrentScore.Count300, Count100 = CurrentScore.Count100, Count50 = CurrentScore.Count50, CountGeki = CurrentScore.CountGeki, CountKatu = CurrentScore.CountKatu, CountMiss = CurrentScore.CountMiss, TotalScore = CurrentScore.TotalScore, MaxCombo = (ushort)CurrentScore.MaxCombo, CurrentCombo = (ushort)CurrentScore.CurrentCombo, pass = !isFailed, currentHp = (byte)(Health / MaxHealth * 200) };
        BanchoSession.Queue(new Request(RequestType.Client_MatchScoreUpdate, lastScoreFrame));
    }

    /// <summary>
    /// Puts the received scores on their slots and orders the scoreboard.
    /// </summary>
    private void ProcessScoreUpdate()
    {
        // Cleared before draining: a frame queued during the drain waits for the lock, then raises
        // the flag again for the next update.
        scoreUpdatePending = false;
        lock (pendingFrames)
        {
            while (pendingFrames.Count > 0)
            {
                bScoreFrame frame = pendingFrames.Dequeue();
                // Frames whose id is past the list or on an empty slot are dropped.
                if (frame.id >= playerList.Count || playerList[frame.id] == null)
                    continue;
                PlayerSlotDisplay slot = playerList[frame.id];
                slot.Score2 = frame;
                slot.Score = frame.TotalScore;
                slot.Player = new Score(frame, slot.Name);
                slot.Refresh();
            }
        }
        // Scores changed, so the ranks may have too.
        layoutSlots();
    }

    private void layoutSlots()
    {
        // Empty slots are left out; the order is PlayerSlotDisplay's own comparison.
        List<PlayerSlotDisplay> order = playerList.FindAll(p => p != null);
        order.Sort();
        for (int i = 0; i < order.Count; i++)
            foreach (Sprite sprite in order[i].Sprites)
                if (slotOffsets.TryGetValue(sprite, out Vector2 offset))
                    sprite.Velocity = offset + new Vector2(0, 100 + i * 35);
    }

    /// <summary>
    /// A failed player plays on to the end; the server hears of the fail at once.
    /// </summary>
    internal override void OnFailed()
    {
        BanchoSession.Queue(new Request(RequestType.Client_MatchFailed));
    }

    /// <summary>
    /// Quitting mid-match: the server hears the player gave up.
    /// </summary>
    private void HandleLeave()
    {
        leavePending = false;
        BanchoSession.Queue(new Request(RequestType.Client_MatchFailed));
    }

    /// <summary>
    /// When the local play ends the server is told once; when the whole match is over the
    /// results of its team type are shown.
    /// </summary>
    private void CheckCompletion(bool force)
    {
        // Runs once, when local play stops or the call forces it, and only after the scoreboard
        // was built.
        if ((force || !IsPlaying) && !isCompleted && hasLoaded)
        {
            isCompleted = true;
            // The solo results are not shown in a match; the screen waits for the others.
            GameBase.ChangeMode(FenvivikModes.Play, false);
            UpdateSession();
            // Tells the server this player is done; the results follow only on the server's
            // match-complete packet.
            BanchoSession.Queue(new Request(RequestType.Client_MatchComplete));
        }
        // The match end is handled once; the static flag is cleared so a later instance does not
        // act on it.
        if (!matchCompleted || isClosing)
            return;
        isClosing = true;
        matchCompleted = false;
        // TeamVs and TagTeamVs share the team results, TagCoop has its own, and HeadToHead or any
        // other type uses the versus results; these three modes are the ones Dispose does not
        // treat as leaving.
        switch (lobbyData.matchTeamType)
        {
            case MatchTeamTypes.TeamVs:
            case MatchTeamTypes.TagTeamVs:
                GameBase.ChangeMode(FenvivikModes.RankingTeam, false);
                break;
            case MatchTeamTypes.TagCoop:
                GameBase.ChangeMode(FenvivikModes.RankingTagCoop, false);
                break;
            default:
                GameBase.ChangeMode(FenvivikModes.RankingVs, false);
                break;
        }
    }
}
