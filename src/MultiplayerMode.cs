using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Helpers;

internal sealed partial class MultiplayerMode : Player
{
    /// <summary>
    /// Static, so these flags carry over when play restarts from Play mode; Initialize only resets
    /// them when coming from another mode.
    /// </summary>
    internal static bool allPlayersLoaded;
    internal static bool skipRequested;
    internal static MultiplayerMatch lobbyData;
    internal static bool scoreUpdatePending;
    internal static List<PlayerSlotDisplay> lastPlayerList;
    private bool isCompleted;
    internal bool teamModeActive;
    private bool leavePending;
    internal TextSprite statusText;
    internal DisposableComponent teamMode;
    internal static MultiplayerMode current;
    private bool isSpectating;
    internal int localSlot;
    internal static bool isTeamMode;
    private bScoreFrame lastScoreFrame;
    public static MatchScoreOverlay ScoreOverlay;
    private bool notificationShown;
    private int frameCount;
    private bool scoreSent;
    private int retryDelay;
    private bool isClosing;
    /// <summary>
    /// One list of positions for each possible slot, sized by bMatch.MAX_PLAYERS.
    /// </summary>
    internal List<Vector2>[] playerPositions = new List<Vector2>[bMatch.MAX_PLAYERS];
    internal List<PlayerSlotDisplay> playerList = new List<PlayerSlotDisplay>();
    private string requestTemplate = StringTable.Lookup(1402473723);
    /// <summary>
    /// Multiplayer play mode; it picks the team scoring component from the match's team type.
    /// </summary>
    internal MultiplayerMode(MultiplayerMatch match)
    {
        lobbyData = match;
        Player.SetPlayMode(lobbyData.playMode);
        isTeamMode = match.TeamMode;
        // Any other team type leaves teamMode null, and Update and Dispose then call methods on
        // it.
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
        // Without match data the game goes back to the lobby instead of starting play.
        if (lobbyData == null)
        {
            GameBase.ChangeMode(FenvivikModes.Lobby, false);
            return;
        }

        lastPlayerList = playerList;
        // Coming back from Play, a retry, the loaded, skip and retry state is kept.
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
        // When bit 1 of specialModes is clear, the match's mods replace the local ones.
        if (((int)lobbyData.specialModes & 1) == 0)
        {
            ModState.CurrentMods = lobbyData.activeMods;
        }

        base.Initialize();
    }

    protected override void Dispose(bool a)
    {
        current = null;
        if (ScoreOverlay != null)
            ScoreOverlay.Close();

        this.Cleanup();
        // A copy is stored before playerList is set to null, so later readers of lastPlayerList
        // keep the slots.
        lastPlayerList = new List<PlayerSlotDisplay>(playerList);
        playerList = null;
        teamMode.Dispose();

        // Exit handling is skipped when the next mode is one of the ranking screens.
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
        // The session dropped while in a match, so the player is told and sent to the menu.
        if (!BanchoSession.IsReady && GameBase.OnlineStatus == OnlineState.InMatch)
        {
            NotificationHub.Show(
                LocalisationManager.GetString(FenvivikString.MultiplayerDisconnected));

            GameBase.ChangeMode(FenvivikModes.Menu, false);
        }

        // Nothing else runs until every player has loaded.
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

        if (hasLoaded)
            UpdateSession();

        if (scoreUpdatePending)
            ProcessScoreUpdate();

        if (isTeamMode && ScoreOverlay != null)
            ScoreOverlay.UpdateScores();

        if (leavePending && GameBase.OnlineStatus == OnlineState.InMatch)
            HandleLeave();

        teamMode.Update();
        this.CheckCompletion(false);
    }
}
