/*
 * Runs the multiplayer lobby screen. It asks the server for open matches, keeps them in the shared
 * static matches list as match packets arrive, and lays out the ones that pass the mode and text
 * filters in a scrolling panel. Packet, filter and mode handlers change state and set loaded
 * instead of redrawing. Update then sorts and lays out the list on the next frame while loaded is
 * true, and clears the flag. Initialize registers status, key, mode-change and packet handlers and
 * Dispose removes them and parts the lobby, so each Initialize needs a matching Dispose.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using fenvivik;
using fenvivik.GameModes.Online;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameModes.Options;
using fenvivik.Online.Drawable;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;

internal sealed partial class LobbyScreen : ContainerComponent
{
    /// <summary>
    /// While true, the next Update sorts and lays out the match list again and then sets it back to
    /// false. Packet, filter and mode changes set it.
    /// </summary>
    internal static bool loaded;
    internal static LobbyStatus lobbyState;
    private SpriteManager2 spriteManager;
    internal static bool isFiltering;
    private TextSprite noMatchesText;
    private string statusNoMatches;
    private string statusConnecting;
    private bool hasFocus;
    private static bool joinPending;
    private SelectableGroup modeSelector;
    private CheckBox2 keyboardNavigationCheckBox;
    private CheckBox2 ignoreBeatmapSkinsCheckBox;
    private CheckBox2 rankingAnimationsCheckBox;
    private TextSprite matchCountText;
    private SpriteManager2 filterSpriteManager;
    private CheckBox2 menuMusicCheckBox;
    private CheckBox2 smoothScrollingCheckBox;
    private TextBox2 filterTextBox;
    private ArrowSelector selector;
    /// <summary>
    /// Covers y 75 to 291, between the filter strip at 40 to 75 and the buttons at y 293.
    /// </summary>
    private readonly SlidingPanel matchList = new SlidingPanel(new Rectangle(0, 75, GameBase.Window.GetWidth(), 216), Vector2.Zero, true, 0f, MatrixElement.Vertical);

    public LobbyScreen(fenvivik.Framework.Game game) : base(game)
    {
    }

    /// <summary>
    /// Static, so it outlives one screen. Update, ReadMatchPacket, onConnectionChanged and
    /// onQuickJoin lock it, and Dispose clears it.
    /// </summary>
    internal static List<LobbyMatch> matches = new List<LobbyMatch>();
    /// <summary>
    /// A match whose id is in this list is never shown, whatever the filters say.
    /// </summary>
    private static List<int> hiddenMatchIds = new List<int>();

    public override void Initialize()
    {
        LobbyMode.CurrentRoom = null;
        ReplayRecorder.Reset(false);

        statusNoMatches = LocalisationManager.GetString(FenvivikString.Lobby_NoMatches);
        statusConnecting = LocalisationManager.GetString(FenvivikString.Lobby_Connecting);

        spriteManager = new SpriteManager2(true);
        filterSpriteManager = new SpriteManager2(true);
        // Clips the checkbox and filter row to the strip from y 40 to 75, between the header and
        // the match panel.
        filterSpriteManager.SetClipRectangle(new fenvivik.Graphics.Primitives.RectangleF(0f, 40f, 640f, 35f));

        // Dispose removes both handlers, so they never call into a disposed screen.
        BanchoSession.AddStatusHandler(onConnectionChanged);
        KeyboardHandler.AddStateFilter(new KeyboardHandler.KeyStateFilter(onKey));

        TextSprite title = new TextSprite(LocalisationManager.GetString(FenvivikString.Lobby_Title), 24f, new Vector2(0f, 0f), 0.955f, true, new Color(255, 255, 255, 255));
        spriteManager.Add(title);

        matchCountText = new TextSprite(statusConnecting, 12f, new Vector2(170f, 8f), 0.955f, true, new Color(255, 255, 255, 255));
        spriteManager.Add(matchCountText);

        // onLeave runs on each mode change and parts the lobby once the mode is no longer Lobby.
        GameBase.ModeChangeHandlers.Add(onLeave, false);

        // Any exception while setting up the triangle background is swallowed, so the lobby still
        // opens.
        try
        {
            if ((bool)ConfigBindings.EnableTriangleBackground)
                GameBase.Background.ShowTriangles();

            if (ConfigBindings.TriangleColorStyle.Value == TriangleColorStyle.Background)
            {
                GameBase.Background.Triangles.SetUseBackgroundColour(true);
                GameBase.Background.TrianglesSecondary.SetUseBackgroundColour(true);
            }
        }
        catch
        {
        }

        Sprite background = new Sprite(GameBase.WhitePixel, SpriteType.Background, Anchor.TopLeft, Origin2.Default, new Vector2(0f, 40f), 0.1f, true, new Color(0, 0, 0, 180), null);
        background.Scale = 1.6f;
        background.Size = new Vector2(GameBase.Window.GetWidth(), 281f);
        spriteManager.Add(background);

        // The three 200-wide buttons sit 10 apart around the centre. On a 640-wide window, Back
        // starts at 10, New Game at 220 and Quick Join at 430.
        int buttonY = 293;

        ArrowSelector button = new ArrowSelector(LocalisationManager.GetString(FenvivikString.Lobby_NewGame), new Vector2(GameBase.Window.GetWidth() / 2 - 100, buttonY), new Vector2(200f, 25f), 0.92f, new Color(99, 139, 228), onCreateMatch, true, false, null, true);
        spriteManager.Add(button.Sprites);

        button = new ArrowSelector(LocalisationManager.GetString(FenvivikString.Lobby_QuickJoin), new Vector2(GameBase.Window.GetWidth() / 2 + 110, buttonY), new Vector2(200f, 25f), 0.92f, Color.YellowGreen, onQuickJoin, true, false, null, true);
        spriteManager.Add(button.Sprites);

        button = new ArrowSelector(LocalisationManager.GetString(FenvivikString.Lobby_BackToMenu), new Vector2(GameBase.Window.GetWidth() / 2 - 310, buttonY), new Vector2(200f, 25f), 0.92f, new Color(235, 160, 62), onBack, true, false, null, true);
        spriteManager.Add(button.Sprites);

        // Starts invisible. Update fades it in with the connecting or no-matches text whenever
        // nothing is listed.
        noMatchesText = new TextSprite(statusConnecting, 18f, new Vector2(GameBase.Window.GetWidth() / 2, 180f), new Vector2(400f, 0f), 1f, true, Color.White, false);
        noMatchesText.SetShadow(true);
        noMatchesText.Opacity = 0f;
        noMatchesText.Alignment = DrawLayer.Centre;
        noMatchesText.Origin = Anchor.Centre;
        spriteManager.Add(noMatchesText);

        // Option targets -1 to 3 are what matchesFilter compares with each match's play mode, and
        // -1 lets every mode through.
        modeSelector = new SelectableGroup(spriteManager, 6, new Vector2(50f, 40f), 0.98f, false, Color.Crimson, 0, false);
        modeSelector.AddOption(LocalisationManager.GetString(FenvivikString.Lobby_AllModes), -1, false);
        modeSelector.AddOption(FenvivikCommon.PlayModeString(PlayModes.Fenvivik), 0, false);
        modeSelector.AddOption(FenvivikCommon.PlayModeString(PlayModes.Taiko), 1, false);
        modeSelector.AddOption(FenvivikCommon.PlayModeString(PlayModes.CatchTheBeat), 2, false);
        modeSelector.AddOption(FenvivikCommon.PlayModeString(PlayModes.FenvivikMania), 3, false);
        modeSelector.SetSelected(ConfigBindings.NotificationDuration.Value, true, false);
        modeSelector.OnSelectionChanged += onModeChanged;

        rankingAnimationsCheckBox = new CheckBox2(LocalisationManager.GetString(FenvivikString.Lobby_RankingAnimations), 0.8f, new Vector2(5f, 2f), 1f, (bool)ConfigBindings.EnableRankingAnimations, 0f);
        filterSpriteManager.Add(rankingAnimationsCheckBox.Sprites);
        rankingAnimationsCheckBox.OnCheckChanged += onRankingAnimationsChanged;

        menuMusicCheckBox = new CheckBox2(LocalisationManager.GetString(FenvivikString.Lobby_MenuMusic), 0.8f, new Vector2(5f, 19f), 1f, (bool)ConfigBindings.EnableMenuMusic, 0f);
        filterSpriteManager.Add(menuMusicCheckBox.Sprites);
        menuMusicCheckBox.OnCheckChanged += onMenuMusicChanged;

        smoothScrollingCheckBox = new CheckBox2(LocalisationManager.GetString(FenvivikString.Lobby_SmoothScrolling), 0.8f, new Vector2(360f, 19f), 1f, (bool)ConfigBindings.EnableSmoothScrolling, 0f);
        filterSpriteManager.Add(smoothScrollingCheckBox.Sprites);
        smoothScrollingCheckBox.OnCheckChanged += onSmoothScrollingChanged;

        keyboardNavigationCheckBox = new CheckBox2(LocalisationManager.GetString(FenvivikString.Lobby_KeyboardNavigation), 0.8f, new Vector2(180f, 2f), 1f, (bool)ConfigBindings.EnableKeyboardNavigation, 0f);
        filterSpriteManager.Add(keyboardNavigationCheckBox.Sprites);
        keyboardNavigationCheckBox.OnCheckChanged += onKeyboardNavigationChanged;

        ignoreBeatmapSkinsCheckBox = new CheckBox2(LocalisationManager.GetString(FenvivikString.Lobby_IgnoreBeatmapSkins), 0.8f, new Vector2(180f, 19f), 1f, (bool)ConfigBindings.EnableIgnoreBeatmapSkins, 0f);
        filterSpriteManager.Add(ignoreBeatmapSkinsCheckBox.Sprites);
        ignoreBeatmapSkinsCheckBox.OnCheckChanged += onIgnoreBeatmapSkinsChanged;

        TextSprite filterLabel = new TextSprite(LocalisationManager.GetString(FenvivikString.Lobby_Filter), 14f, new Vector2(360f, 2f), 1f, true, Color.White);
        filterSpriteManager.Add(filterLabel);

        // Placed right after the measured width of the filter label, so the two never overlap.
        filterTextBox = new TextBox2(string.Empty, 14f, new Vector2(360f + filterLabel.MeasureText().X, 2f), 134f, 1f, false);
        filterTextBox.Index = 20;
        filterTextBox.OnFocusChanged += new TextBox2.FocusChangedHandler(onFilterChanged);
        filterSpriteManager.Add(filterTextBox.Children);

        base.Initialize();

        Beatmap current = BeatmapManager.GetCurrent();
        // Shows the progress bar when there is no current beatmap, or when it lacks a folder or a
        // stream.
        if (current == null || string.IsNullOrEmpty(current.folderName) || !current.hasStream)
            ProgressBarComponent.Toggle(true, false);

        // Hooks packets and requests the match list. It also sets loaded, so the first Update
        // already shows the connecting text.
        refreshMatches();

        loaded = true;
    }

    protected override void Dispose(bool disposing)
    {
        // Input and status handlers are removed first, so none fire while the sprites below are
        // disposed.
        KeyboardHandler.RemoveStateFilter(new KeyboardHandler.KeyStateFilter(onKey));
        BanchoSession.RemoveStatusHandler(onConnectionChanged);
        // Parts the lobby unless the mode is still Lobby. The next line clears the static
        // isFiltering flag so it does not carry over to a later screen.
        onLeave();
        onFilterChanged(false);

        spriteManager.Dispose();
        filterSpriteManager.Dispose();
        matchList.Dispose();
        // The static list is emptied, so a later lobby starts from the server's fresh list.
        matches.Clear();
        filterTextBox.Dispose();

        base.Dispose(disposing);
    }

    public override void Draw()
    {
        spriteManager.Draw();
        filterSpriteManager.Draw();
        matchList.Draw();
        base.Draw();
    }

    public override void Update()
    {
        // If the session is gone while the status still says online, the user goes back to the
        // menu with a notice.
        if (!BanchoSession.IsReady && GameBase.Status == GameStatus.Online)
        {
            GameBase.ChangeMode(FenvivikModes.Menu, false);
            NotificationHub.Show(LocalisationManager.GetString(FenvivikString.Lobby_ConnectionLost));
        }

        // The screen's sprites are drawn at 0.6 alpha unless lobbyState is Hidden.
        spriteManager.Alpha = lobbyState != LobbyStatus.Hidden ? 0.6f : 0f;

        if (loaded)
        {
            int y = 0;

            // Held through the whole layout, so packet handlers cannot add or remove matches
            // mid-loop.
            lock (matches)
            {
                matches.Sort();

                int visibleCount = 0;

                foreach (LobbyMatch match in matches)
                {
                    if (matchesFilter(match))
                    {
                        visibleCount++;

                        // Each listed match takes 49 pixels. With three visible matches they sit
                        // at y 0, 49 and 98, y ends at 147, and the panel content becomes 640 by
                        // 197.
                        bool added = match.DrawAt(new Vector2(3f, y));
                        // A match hidden by the filter has isHighlighted set, so its sprites are
                        // shown again when it passes the filter even if DrawAt returns false.
                        if (added || match.isHighlighted)
                            match.drawables.ForEach(showSprite);

                        // The panel receives a match's sprites only when DrawAt returns true.
                        if (added)
                            matchList.FrontBuffer.Add(match.drawables);

                        // Cleared here and set in the hiding branch, so a match is hidden or shown
                        // again once per change rather than on every pass.
                        match.isHighlighted = false;
                        y += 49;
                    }
                    else if (!match.isHighlighted)
                    {
                        // A match with no drawables has nothing to hide, but it is still flagged.
                        if (match.drawables != null)
                            match.drawables.ForEach(hideSprite);

                        match.isHighlighted = true;
                    }
                }

                // Passes the listed count and then the total, so 2 and 5 when three of five
                // matches fail the filters.
                matchCountText.SetText(string.Format(LocalisationManager.GetString(FenvivikString.Lobby_MatchCount), visibleCount, matches.Count));

                if (visibleCount > 0)
                {
                    noMatchesText.FadeOut(50, EasingType.None, 0);
                }
                else
                {
                    // The message tells a running but empty session apart from one still
                    // connecting.
                    noMatchesText.SetText(BanchoSession.IsRunning ? statusNoMatches : statusConnecting);
                    noMatchesText.FadeIn(50, EasingType.None, 0);
                }
            }

            // Adds 50 of room below the last row.
            matchList.SetContentSize(new Vector2(640f, y + 50));
            loaded = false;
        }

        matchList.Update();
        base.Update();
    }

    /// <summary>
    /// Asks the server for every open match; they arrive as new-match packets.
    /// </summary>
    private void refreshMatches()
    {
        // Removing before adding keeps onPacket registered once however often this runs, because
        // removing an absent handler does nothing.
        BanchoSession.PacketReceived -= onPacket;
        BanchoSession.PacketReceived += onPacket;
        if (BanchoSession.IsReady)
        {
            // When the session is not ready nothing is requested here. onConnectionChanged, the
            // status handler, runs this again.
            GameBase.Status = GameStatus.Online;
            BanchoSession.Queue(new Request(RequestType.Client_LobbyJoin));
        }
        loaded = true;
    }

    /// <summary>
    /// Passes removeMatch as the remove step, which also takes the match's sprites off the panel.
    /// </summary>
    private void onPacket(RequestType type, SerializationReader reader) => ReadMatchPacket(type, reader, removeMatch);

    /// <summary>
    /// Keeps the match list in step with the server's new, changed and disbanded matches (a
    /// disbanded one goes to remove); true when the list changed.
    /// </summary>
    internal static bool ReadMatchPacket(RequestType type, SerializationReader reader, Action<LobbyMatch> remove)
    {
        // Any other packet type returns false and leaves the reader unread.
        switch (type)
        {
            case RequestType.Server_MatchNew:
            case RequestType.Server_MatchUpdate:
                // New and updated matches are handled alike: an unknown id is added, and a known
                // one gets the new data and a Refresh.
                bMatch match = new bMatch(reader);
                lock (matches)
                {
                    LobbyMatch existing = matches.Find(m => m.match.matchId == match.matchId);
                    if (existing == null)
                        matches.Add(new LobbyMatch(match));
                    else
                    {
                        existing.match = match;
                        existing.Refresh();
                    }
                }
                loaded = true;
                return true;
            case RequestType.Server_MatchDisband:
                // An id that is not listed is ignored, but loaded is still set and true is
                // returned.
                int matchId = reader.ReadInt32();
                lock (matches)
                {
                    LobbyMatch gone = matches.Find(m => m.match.matchId == matchId);
                    // remove runs while the lock is held, so it may edit matches directly.
                    if (gone != null)
                        remove(gone);
                }
                loaded = true;
                return true;
        }
        return false;
    }

    private void removeMatch(LobbyMatch match)
    {
        // Both callers in this file call it with matches already locked.
        matches.Remove(match);
        if (match.drawables != null)
            match.drawables.ForEach(matchList.FrontBuffer.Remove);
    }

    private void onConnectionChanged(object sender, EventArgs e)
    {
        lock (matches)
        {
            // ToArray copies the list because removeMatch edits matches, and changing a List while
            // enumerating it throws.
            foreach (LobbyMatch match in matches.ToArray())
                removeMatch(match);
        }
        // Then asks the server for the whole list again.
        refreshMatches();
    }

    /// <summary>
    /// Leaving the lobby stops the match list; a lobby still shown keeps it.
    /// </summary>
    private void onLeave()
    {
        // onLeave also runs from Dispose. While the mode is still Lobby it leaves everything
        // hooked.
        if (GameBase.Mode == FenvivikModes.Lobby)
            return;
        BanchoSession.PacketReceived -= onPacket;
        // With no ready session there is nothing to part, so only the status is set to offline.
        if (BanchoSession.IsReady)
            BanchoSession.Queue(new Request(RequestType.Client_LobbyPart));
        else
            GameBase.Status = GameStatus.Offline;
    }

    private bool onKey(object sender, Microsoft.Xna.Framework.Input.Keys key, bool pressed)
    {
        // Key releases are never handled here.
        if (!pressed)
            return false;
        // Typed text reaches the filter box after this key, so the list refilters on the next frame.
        if (isFiltering)
        {
            GameBase.Scheduler.Add(() => loaded = true);
            // Keys other than Escape return false so the text box still receives them. Escape only
            // drops the box's focus.
            if (key != Microsoft.Xna.Framework.Input.Keys.Escape)
                return false;
            filterTextBox.SetFocus(false);
            return true;
        }
        switch (key)
        {
            case Microsoft.Xna.Framework.Input.Keys.Escape:
                onBack(null, EventArgs.Empty);
                return true;
            case Microsoft.Xna.Framework.Input.Keys.F5:
                // F5 reuses the reconnect path, which empties the list and requests it again.
                onConnectionChanged(null, EventArgs.Empty);
                return true;
        }
        return false;
    }

    private void onFilterChanged(TextBox2 sender, bool focused) => onFilterChanged(focused);

    private void onFilterChanged(bool focused)
    {
        // isFiltering is static. onKey reads it to pass typed keys on to the text box.
        isFiltering = focused;
        loaded = true;
    }

    private void onModeChanged(object sender, EventArgs e) => loaded = true;

    private void onRankingAnimationsChanged(object sender, bool value) => ConfigBindings.EnableRankingAnimations.Value = value;

    private void onMenuMusicChanged(object sender, bool value) => ConfigBindings.EnableMenuMusic.Value = value;

    private void onSmoothScrollingChanged(object sender, bool value) => ConfigBindings.EnableSmoothScrolling.Value = value;

    private void onKeyboardNavigationChanged(object sender, bool value) => ConfigBindings.EnableKeyboardNavigation.Value = value;

    private void onIgnoreBeatmapSkinsChanged(object sender, bool value) => ConfigBindings.EnableIgnoreBeatmapSkins.Value = value;

    /// <summary>
    /// A match is listed when it plays the chosen mode and its name or beatmap holds the filter text.
    /// </summary>
    private bool matchesFilter(LobbyMatch match)
    {
        // The hidden-id check runs before the mode and text filters.
        if (hiddenMatchIds.Contains(match.match.matchId))
            return false;
        // With no selection, or with the all-modes option whose target is -1, the mode check
        // passes. Choosing Taiko (target 1) drops a match whose play mode is 0.
        TruncatedLabel mode = modeSelector.Labels.Find(l => l.isSelected);
        if (mode != null && (int)mode.Target >= 0 && (int)match.match.playMode != (int)mode.Target)
            return false;
        string filter = filterTextBox.Text;
        if (string.IsNullOrEmpty(filter))
            return true;
        // Case-insensitive substring test on the name or the beatmap. A null value counts as empty
        // and so never matches a non-empty filter.
        return (match.match.gameName ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || (match.match.beatmapName ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private void showSprite(Sprite sprite)
    {
        sprite.Visible = true;
        sprite.FadeIn(100);
    }

    private void hideSprite(Sprite sprite)
    {
        sprite.FadeOut(100);
        sprite.Visible = false;
    }

    /// <summary>
    /// A new match in the current mode on the current beatmap, hosted by the user; the server
    /// answers with the joined match.
    /// </summary>
    private void onCreateMatch(object sender, EventArgs e)
    {
        // Without a ready session the click does nothing.
        if (!BanchoSession.IsReady)
            return;
        Beatmap beatmap = BeatmapManager.GetCurrent();
        // With no current beatmap the match gets an empty title and hash and beatmap id -1. The
        // game name is the user's display name and the password is empty.
        bMatch match = new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.HeadToHead, Player.GetCurrentMode(), GameBase.User.GetDisplayName(), string.Empty, bMatch.MAX_PLAYERS, beatmap?.GetDisplayTitle() ?? string.Empty, beatmap?.fileHash ?? string.Empty, beatmap?.beatmapId ?? -1, (Mods)ModState.CurrentMods, GameBase.User.UserId, MultiSpecialModes.None, RandomSource.Next(0, int.MaxValue));
        match.SendPassword = true;
        BanchoSession.Queue(new Request(RequestType.Client_MatchCreate, match));
    }

    /// <summary>
    /// Joins the best suited open match without a password.
    /// </summary>
    private void onQuickJoin(object sender, EventArgs e)
    {
        // joinPending blocks repeat quick joins until JoinMatch's delayed reset clears it.
        if (joinPending || !BanchoSession.IsReady)
            return;
        List<LobbyMatch> candidates;
        // Candidates must not be in progress, must have no password, must have fewer used slots
        // than open ones, and must pass the screen's filters.
        lock (matches)
            candidates = matches.FindAll(m => !m.match.inProgress && string.IsNullOrEmpty(m.match.gamePassword) && m.match.slotUsedCount < m.match.slotOpenCount && matchesFilter(m));
        if (candidates.Count == 0)
            return;
        // QuickJoinMatchComparer decides the order, and the first match after sorting is joined.
        candidates.Sort(new QuickJoinMatchComparer());
        JoinMatch(candidates[0].match.matchId, string.Empty);
    }

    internal static void JoinMatch(int matchId, string password)
    {
        // joinPending is static, so any JoinMatch call also blocks quick join. The scheduler
        // clears it 5000 later whether or not the join worked.
        joinPending = true;
        // The payload is the match id followed by the password, with null sent as an empty string.
        BanchoSession.Queue(new Request(RequestType.Client_MatchJoin, Request.Serialize(w => { w.Write(matchId); w.Write(password ?? string.Empty); })));
        GameBase.Scheduler.AddDelayed(() => joinPending = false, 5000);
    }

    private void onBack(object sender, EventArgs e) => GameBase.ChangeMode(FenvivikModes.Menu, false);
}
