/*
 * Drives the multiplayer match-setup screen: it lays out the match controls, mirrors the server's
 * copy of the room onto them, and turns the user's clicks into requests to the server. A static
 * packet handler replaces the shared CurrentRoom whenever a join, update or start for this match
 * arrives and raises refreshingMatchInfo. Update then redraws slots, labels and buttons from that
 * room in one pass and clears the flag. Control handlers edit CurrentRoom locally and, for the
 * host only, push it back through SendSettings, so the server's next update is what finally
 * reaches the screen. Initialize builds the controls and Dispose undoes its subscriptions and may
 * leave the match.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameModes.Options;
using fenvivik.GameModes.Select;
using fenvivik.Graphics.Skinning;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;

#endregion

internal sealed partial class LobbyMode : ContainerComponent
{
    private readonly List<Sprite> primaryTriangles = new List<Sprite>();
    /// <summary>
    /// Slot-indexed arrays of MAX_PLAYERS entries each; index i in every array belongs to the row
    /// for match slot i, and Initialize fills every entry before Update reads them.
    /// </summary>
    private readonly Sprite[] pTrianglesReadyBgs = new Sprite[bMatch.MAX_PLAYERS];
    private readonly Sprite[] pTrianglesTeamBg = new Sprite[bMatch.MAX_PLAYERS];
    private readonly Sprite[] pTrianglesKickBtn = new Sprite[bMatch.MAX_PLAYERS];
    private readonly TextSprite[] pTextPlayerNames = new TextSprite[bMatch.MAX_PLAYERS];
    private readonly TextSprite[] pTextScores = new TextSprite[bMatch.MAX_PLAYERS];
    private static bool isMultiplayer;
    /// <summary>
    /// Set when the local user's host status may have flipped; Update then calls
    /// RefreshControls(false), which clears it again.
    /// </summary>
    private static bool hostChanged;
    /// <summary>
    /// True when the local user is the room's host; set on join and re-derived in Update from the
    /// slot that holds hostId.
    /// </summary>
    public static bool isLocalHost;
    /// <summary>
    /// The room the user is in, shared between the static packet handler and the screen instance;
    /// null means the user is in no match, and Update leaves the screen when it sees null.
    /// </summary>
    public static MultiplayerMatch CurrentRoom;
    /// <summary>
    /// Asks the next refresh to rewrite the mode label; set on Initialize and when the room's play
    /// mode differs from the player's.
    /// </summary>
    private static bool modeChanged;
    /// <summary>
    /// Dirty flag for the room display: the packet handler, the scheduler and the config handlers
    /// raise it, and only Update clears it after redrawing every slot.
    /// </summary>
    private static bool refreshingMatchInfo;
    /// <summary>
    /// Last seen state of "every used slot is ready", kept so the all-ready sound plays only when
    /// that state turns true, not on each refresh.
    /// </summary>
    private bool allReady;
    private ArrowSelector buttonCancel;
    private ArrowSelector buttonLock;
    private ArrowSelector buttonReady;
    private ArrowSelector buttonReset;
    private ArrowSelector buttonStart;
    private TextBox2 chatbox;
    private CollapsibleSection dropdownMatchScoring;
    private CollapsibleSection dropdownMatchTeamType;
    private CollapsibleSection dropdownModeType;
    private TextSprite labelModeType;
    private TextSprite labelHostStatus;
    private fenvivik_common.Mods mods;
    private string password;
    private bool previewFailed;
    private bool importPending;
    private HitObjectDrawable previewMusic;
    private bool teamMode;
    internal static bool ReturnToLobby;
    /// <summary>
    /// Blocks a second start request after the host has clicked start; Initialize resets it each
    /// time the screen is built.
    /// </summary>
    private static bool lockedStart;
    /// <summary>
    /// Lets the static packet handler reach the live screen; set by the constructor and cleared in
    /// Dispose, so it is null while no setup screen exists.
    /// </summary>
    private static LobbyMode Instance;
    /// <summary>
    /// Holds the header, buttons, dropdowns and name box; drawn and disposed together with the slot
    /// panel.
    /// </summary>
    private SpriteManager2 pageMultiLobby = new SpriteManager2(true);
    private CheckBox2 checkFreeMod;
    /// <summary>
    /// Scrollable panel holding one 25-pixel-tall row per slot; Update sizes its content to
    /// MAX_PLAYERS*25 pixels.
    /// </summary>
    private SlidingPanel pTriangles = new SlidingPanel(new Rectangle(2, 85, (int) (285*GameBase.Window.GetWidthRatio()), 200), Vector2.Zero, true, 0f, MatrixElement.Vertical);
    private TextSprite labelCurrentPlayers;
    private Dictionary<string, fenvivik_common.Mods> savedMods = new Dictionary<string, fenvivik_common.Mods>();

    public LobbyMode(fenvivik.Framework.Game game) : base(game)
    {
        // Published statically so OnMatchPacket can call back into this instance.
        Instance = this;
    }

    /// <summary>
    /// Static so the chosen mode-type colour survives rebuilding the screen; Initialize reselects
    /// it in the dropdown.
    /// </summary>
    internal static Color clearColor = Color.TransparentWhite;

    /// <summary>
    ///     An initial update, invoked before the first update call.
    /// </summary>
    public override void Initialize()
    {
        // The CurrentRoom check follows this step, so this line and HitObjectDrawable.Initialize
        // run even when the screen is about to bounce back to the lobby.
        pTriangles.Depth = 0.5f;
        HitObjectDrawable.Initialize();
        // Without a room there is nothing to show, so the screen switches to the lobby before any
        // handler is subscribed or control built.
        if (CurrentRoom == null)
        {
            GameBase.ChangeMode(FenvivikModes.Lobby, false, 0);
            return;
        }

        lockedStart = false;
        // Recording is turned off under the recorder's lock, so the input state does not change
        // while the recorder is holding that lock.
        lock (ReplayRecorder.SyncRoot)
        {
            InputState.SetRecording(false);
            InputState.IsRecording = false;
        }

        // These three subscriptions are undone in Dispose; adding one here needs a matching
        // removal there.
        KeyboardHandler.AddFilter(FilterKeyPress);
        ConfigBindings.EnableRotateMenu.ValueChanged += EnableRotateMenu_ValueChanged;
        ConfigBindings.EnableFrameStabilizer.ValueChanged += EnableFrameStabilizer_ValueChanged;
        // Returning from a finished game puts the lobby state back to setup.
        if (LobbyScreen.lobbyState == LobbyStatus.Playing) LobbyScreen.lobbyState = LobbyStatus.Setup;

        #region Page 1

        TextSprite label;
        label = new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_TeamTypeMn), 12,
            new Vector2(GameBase.Window.GetWidth() - 115, 220),
            0.955f, true, Color.White);
        label.SetShadow(true);
        label.Origin = Anchor.TopRight;
        pageMultiLobby.AddControl(label);

        // The scheduled refresh only raises refreshingMatchInfo, so the actual redraw happens on
        // Update's thread.
        GameBase.Scheduler.Add(ScheduledRefresh, false);

        dropdownMatchTeamType = new CollapsibleSection(pageMultiLobby, string.Empty,
            new Vector2(GameBase.Window.GetWidth() - 110, 220), 90, 0.98f);

        // The running index becomes each item's value, so this relies on the enum's members being
        // numbered 0, 1, 2... in declaration order; the same holds for the scoring list below.
        int i = 0;
        foreach (
            var text in Enum.GetNames(typeof (MatchTeamTypes)))
            dropdownMatchTeamType.Add(GeneralHelper.FormatEnum(text), (MatchTeamTypes) (i++));
        // The handler also fires when Update pushes the room's value in, which is how the team
        // column's visibility follows the room.
        dropdownMatchTeamType.AddChangedHandler(dropdownMatchTeamType_SelectionChanged);

        label = new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_WinConditionMn), 12,
            new Vector2(GameBase.Window.GetWidth() - 115, 240),
            0.955f, true, Color.White);
        label.SetShadow(true);
        label.Origin = Anchor.TopRight;
        pageMultiLobby.AddControl(label);

        dropdownMatchScoring = new CollapsibleSection(pageMultiLobby, string.Empty,
            new Vector2(GameBase.Window.GetWidth() - 110, 240), 90, 0.98f);
        i = 0;
        foreach (
            var text in Enum.GetNames(typeof (MatchScoringTypes)))
            dropdownMatchScoring.Add(GeneralHelper.FormatEnum(text), (MatchScoringTypes) (i++));
        dropdownMatchScoring.AddChangedHandler(dropdownMatchScoring_SelectionChanged);

        labelModeType = new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_LabelModeType), 12,
            new Vector2(GameBase.Window.GetWidth() - 115, 260), 0.955f, true, Color.TransparentWhite);
        labelModeType.Origin = Anchor.TopRight;
        labelModeType.SetShadow(true);
        pageMultiLobby.AddControl(labelModeType);

        // Each mode-type option is tagged with its colour; the first, transparent one hides the
        // mode label again when picked.
        dropdownModeType = new CollapsibleSection(pageMultiLobby, string.Empty,
            new Vector2(GameBase.Window.GetWidth() - 110, 260), 60, 0.98f, true, false);
        dropdownModeType.titleText.HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_ModeType);
        dropdownModeType.Add(LocalisationManager.GetString(FenvivikString.MpSetup_ModeType_fenvivik),
            Color.TransparentWhite);
        dropdownModeType.Add(StringTable.Lookup(1402489564), Color.OrangeRed, ColorUtil.Alpha(Color.OrangeRed, 0.1f));
        dropdownModeType.Add(StringTable.Lookup(1402489564), Color.BlueViolet, ColorUtil.Alpha(Color.BlueViolet, 0.1f));
        dropdownModeType.Add(StringTable.Lookup(1402489564), Color.YellowGreen, ColorUtil.Alpha(Color.YellowGreen, 0.1f));
        dropdownModeType.Add(StringTable.Lookup(1402489564), Color.Yellow, ColorUtil.Alpha(Color.Yellow, 0.1f));
        dropdownModeType.Add(StringTable.Lookup(1402489564),
            Color.LightPink,
            ColorUtil.Alpha(Color.PeachPuff, 0.1f));
        // Restores the colour chosen on the last visit to this screen before the handler is
        // attached.
        dropdownModeType.SetSelected(clearColor, true);
        dropdownModeType.AddChangedHandler(dropdownModeType_SelectionChanged);

        // Every option shares the title's hover text.
        dropdownModeType.children.ForEach(PrepareModeOption);

        TextSprite textGameMode =
            new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_Title), 30,
                new Vector2(0, 0), 0.955f, true, Color.White);
        textGameMode.SetBold(true);
        pageMultiLobby.AddControl(textGameMode);

        // The header text differs for the host and other players; RefreshControls rewrites it when
        // host status changes.
        labelHostStatus =
            new TextSprite(isLocalHost ? LocalisationManager.GetString(FenvivikString.MpSetup_LabelStart) 
            : LocalisationManager.GetString(FenvivikString.MpSetup_LabelReady), 16, new Vector2(4, 26), 0.955f, true, Color.White);
        pageMultiLobby.AddControl(labelHostStatus);

        Sprite headerBackground = new Sprite(GameBase.WhitePixel, SpriteType.Solid, Anchor.TopLeft, Origin2.TopLeft,
            new Vector2(0, 0), 0.68f, true, Color.TransparentBlack, null);
        headerBackground.Opacity = 1f;
        headerBackground.Size.X = GameBase.Window.GetWidth();
        headerBackground.Size.Y = 52f;
        headerBackground.Scale = 1.6f;
        pageMultiLobby.AddControl(headerBackground);

        // buttonStart's click handler and its label both depend on the user's slot status, which
        // Update rewrites on each refresh.
        buttonStart = new ArrowSelector(LocalisationManager.GetString(FenvivikString.MpSetup_Ready),
            new Vector2(GameBase.Window.GetWidth()/2 + 10*GameBase.Window.GetWidthRatio(), 285),
            new Vector2(300*GameBase.Window.GetWidthRatio(), 30), 0.92f,
            new Color(99, 139, 228), ButtonStart_Click, true, false, null, true);
        pageMultiLobby.AddControl(buttonStart.Sprites);

        // buttonReady opens song select, but only for the host; RefreshControls disables it for
        // everyone else.
        buttonReady = new ArrowSelector(LocalisationManager.GetString(FenvivikString.MpSetup_ChangeBeatmap),
            new Vector2(GameBase.Window.GetWidth()/2 - 310*GameBase.Window.GetWidthRatio(), 285),
            new Vector2(300*GameBase.Window.GetWidthRatio(), 30), 0.92f,
            new Color(235, 160, 62), ButtonReady_Click, true, false, null, true);
        pageMultiLobby.AddControl(buttonReady.Sprites);

        TextSprite textMainSettingsTitle =
            new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_SlotSettings), 18,
                new Vector2(GameBase.Window.GetWidth() - 335, 62), 0.9f, true, Color.White);
        textMainSettingsTitle.SetShadow(true);
        pageMultiLobby.AddControl(textMainSettingsTitle);

        buttonReset = new ArrowSelector(LocalisationManager.GetString(FenvivikString.MpSetup_ResetMn),
            new Vector2(GameBase.Window.GetWidth() - 226, 62),
            new Vector2(80, 18), 0.9f, Color.YellowGreen, ButtonReset_Click, true, false, null, true);
        pageMultiLobby.AddControl(buttonReset.Sprites);

        TextSprite textNetworkingTitle =
            new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_ControlSettings), 18,
                new Vector2(GameBase.Window.GetWidth() - 335, 112), 0.9f, true, Color.White);
        textNetworkingTitle.SetShadow(true);
        pageMultiLobby.AddControl(textNetworkingTitle);

        buttonLock = new ArrowSelector(LocalisationManager.GetString(FenvivikString.MpSetup_LockMn),
            new Vector2(GameBase.Window.GetWidth() - 256, 112),
            new Vector2(80, 18), 0.9f, Color.YellowGreen, ButtonLock_Click, true, false, null, true);
        pageMultiLobby.AddControl(buttonLock.Sprites);

        TextSprite textModsTitle =
            new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_ModsMn), 18,
                new Vector2(GameBase.Window.GetWidth() - 335, 196), 0.9f, true, Color.White);
        textModsTitle.SetShadow(true);
        pageMultiLobby.AddControl(textModsTitle);

        // buttonCancel opens mod selection and its label is replaced with the room's active mods
        // on each refresh.
        buttonCancel = new ArrowSelector(LocalisationManager.GetString(FenvivikString.MpSetup_LockMn),
            new Vector2(GameBase.Window.GetWidth() - 288, 196), new Vector2(80, 18), 0.9f, Color.YellowGreen,
            ButtonClear_Click, true, false, null, true);
        pageMultiLobby.AddControl(buttonCancel.Sprites);

        checkFreeMod = new CheckBox2(LocalisationManager.GetString(FenvivikString.MpSetup_FreeMod),
            new Vector2(GameBase.Window.GetWidth() - 200, 196), 1f, false);
        checkFreeMod.AddCheckedHandler(checkFreeMod_CheckChanged);
        // The free-mod checkbox is built either way, but it is only put on screen when the
        // protocol version is at least 17.
        if (FenvivikCommon.ProtocolVersion >= 17)
        {
            pageMultiLobby.AddControl(checkFreeMod.Sprites);
        }
        #endregion

        #region Player Information

        labelCurrentPlayers =
            new TextSprite(LocalisationManager.GetString(FenvivikString.MpSetup_LabelCurrentPlayers), 18,
                new Vector2(21*GameBase.Window.GetWidthRatio(), 60), 0.9f, true, Color.White);
        labelCurrentPlayers.SetShadow(true);
        pageMultiLobby.AddControl(labelCurrentPlayers);

        // Row i sits at y = i*25 in the panel, so slot 3's row starts 75 pixels down; every sprite
        // stores i in Variant, which the click handlers read to know which slot was clicked.
        for (i = 0; i < bMatch.MAX_PLAYERS; i++)
        {
            pTextPlayerNames[i] = new TextSprite(string.Empty, 18, new Vector2(42*GameBase.Window.GetWidthRatio(), i*25),
                1, true, Color.White);
            pTriangles.FrontBuffer.AddControl(pTextPlayerNames[i]);

            pTextScores[i] = new TextSprite(string.Empty, 12, new Vector2(194*GameBase.Window.GetWidthRatio(), 3 + i*25),
                new Vector2(77, 0), 1, true, Color.White, false);
            pTextScores[i].Alignment = DrawLayer.Centre;
            pTriangles.FrontBuffer.AddControl(pTextScores[i]);

            // Narrow coloured strip left of the name showing the player's team; clickable only on
            // the user's own slot in team modes.
            pTrianglesTeamBg[i] = new Sprite(GameBase.WhitePixel, SpriteType.Solid, Anchor.TopLeft, Origin2.TopLeft,
                new Vector2(33*GameBase.Window.GetWidthRatio(), i*25), 0.974f, true, Color.White, null);
            pTrianglesTeamBg[i].IsClickable = true;
            pTrianglesTeamBg[i].AddClickHandler(SlotTeam_Click);
            pTrianglesTeamBg[i].IsHidden = true;
            pTrianglesTeamBg[i].Size = new Vector2(5, 20);
            pTrianglesTeamBg[i].Variant = i;
            pTrianglesTeamBg[i].Scale = 1.6f;
            pTrianglesTeamBg[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_ChangeTeam);
            pTriangles.FrontBuffer.AddControl(pTrianglesTeamBg[i]);

            // Full-width row background whose tint shows the slot's status; clicking an open slot
            // moves the user there.
            pTrianglesReadyBgs[i] = new Sprite(GameBase.WhitePixel, SpriteType.Solid, Anchor.TopLeft, Origin2.TopLeft,
                new Vector2(41*GameBase.Window.GetWidthRatio(), i*25), 0.974f, true,
                new Color(255, 255, 255, 50), null);
            pTrianglesReadyBgs[i].IsClickable = true;
            pTrianglesReadyBgs[i].Size = new Vector2(230*GameBase.Window.GetWidthRatio(), 20);
            pTrianglesReadyBgs[i].Scale = 1.6f;
            pTrianglesReadyBgs[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_MoveToSlot);
            pTrianglesReadyBgs[i].HoverEffect = new Transformation(TransformType.Fade, 0.2f, 0.4f, 0, 60, EasingType.Single);
            pTrianglesReadyBgs[i].AddClickHandler(Slot_Click);
            pTrianglesReadyBgs[i].IsHidden = true;
            pTrianglesReadyBgs[i].Variant = i;
            pTriangles.FrontBuffer.AddControl(pTrianglesReadyBgs[i]);

            // Per-slot icon that is the lock, open and kick control for the host and marks the
            // host's slot for everyone.
            pTrianglesKickBtn[i] = new Sprite(TextureLoader.Load(StringTable.Lookup(1402531032), SkinSource.Fenvivik, null), Anchor.Centre,
                new Vector2(21*GameBase.Window.GetWidthRatio(), 10 + i*25), 1, true, Color.LightGray);
            pTrianglesKickBtn[i].AddClickHandler(SlotLock_Click);
            pTrianglesKickBtn[i].HoverEffect = new Transformation(TransformType.Rotation, 0, 0.1f, 0, 100, EasingType.Single);
            pTrianglesKickBtn[i].ActiveTransform = new Transformation(TransformType.Scale, 2, 1, 0, 200, EasingType.Single);
            pTrianglesKickBtn[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_Lock);
            pTrianglesKickBtn[i].IsHidden = true;
            pTrianglesKickBtn[i].Variant = i;
            pTriangles.FrontBuffer.AddControl(pTrianglesKickBtn[i]);
        }

        #endregion

        #region Chat

        // Although named chatbox, this box holds the match name; it accepts input only for the
        // host and sends the new name when it loses focus.
        chatbox = new TextBox2(CurrentRoom.gameName, 16,
            new Vector2(GameBase.Window.GetWidth() - 330, 85), 320, 1, false);
        chatbox.IsFocused = true;
        chatbox.AddFocusChangedHandler(chatbox_FocusChanged);
        // Committing with Enter is routed through the focus handler as a focus loss, so Enter and
        // clicking away send the name the same way.
        chatbox.Input.AddCommitHandler(() => chatbox_FocusChanged(chatbox, false));
        chatbox.IsOpen = true;
        chatbox.Index = 50;
        pageMultiLobby.AddControl(chatbox.Children);

        #endregion

        Transformation hoverPulse = new Transformation(TransformType.Scale, 1, 1.2f, 0, 100, EasingType.Single);
        hoverPulse.Easing = EasingType.Loop;

        Transformation activePulse = new Transformation(TransformType.Scale, 1.1f, 1.2f, 0, 100, EasingType.Single);
        activePulse.Easing = EasingType.Loop;

        // The skip button toggles the playfield state through PlayfieldState.Toggle.
        var buttonSkipNext = new Sprite(TextureLoader.Load(StringTable.Lookup(1402500112), SkinSource.Fenvivik, null),
            SpriteType.Clickable, Anchor.Centre, Origin2.TopLeft,
            new Vector2(80, 12), 0.96f, true, Color.White, StringTable.Lookup(1402473541));
        buttonSkipNext.IsClickable = true;
        buttonSkipNext.HoverText = LocalisationManager.GetString(FenvivikString.ShowFullChatLog);
        buttonSkipNext.ActiveTransform = activePulse;
        buttonSkipNext.HoverEffect = hoverPulse;
        buttonSkipNext.AddClickHandler(buttonSkipNext_Click);

        pageMultiLobby.AddControl(buttonSkipNext);

        #region Listing

        // Forces the first Update to do a full redraw of slots, mode label and host controls.
        refreshingMatchInfo = true;
        modeChanged = true;
        hostChanged = true;

        // The full pass selects the room's team type and scoring and copies its mods; the plain
        // pass that follows only re-applies the host-dependent controls.
        RefreshControls(true);
        RefreshControls();
        // Brings the room's beatmap in as the current one, or reports that the user lacks it.
        UpdateBeatmapInfo();

        // Background effects are optional; any failure here is swallowed so the screen still
        // opens.
        try
        {
            if ((bool) ConfigBindings.EnableTriangleBackground)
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

        #endregion

        base.Initialize();
    }

    /// <summary>
    ///     Unload all content.
    /// </summary>
    /// <param name="disposing">True if managed resources should be released.</param>
    protected override void Dispose(bool disposing)
    {
        // Clearing Instance stops the static packet handler from calling into a disposed screen.
        Instance = null;
        KeyboardHandler.RemoveFilter(FilterKeyPress);
        ConfigBindings.EnableRotateMenu.ValueChanged -= EnableRotateMenu_ValueChanged;
        ConfigBindings.EnableFrameStabilizer.ValueChanged -= EnableFrameStabilizer_ValueChanged;

        // Moving on to song select, beatmap import or another setup screen, or starting play,
        // keeps the user in the match; any other destination sends the part request. false is
        // passed because a mode change is already under way.
        if (GameBase.Mode != FenvivikModes.MatchSetup && GameBase.Mode != FenvivikModes.SelectMulti && GameBase.Mode != FenvivikModes.BeatmapImport && LobbyScreen.lobbyState != LobbyStatus.Playing)
        {
            LeaveMatch(false);
        }
        // Playfield state is reset when leaving setup or play, unless the lobby is filtering.
        if (!LobbyScreen.isFiltering)
        {
            if (LobbyScreen.lobbyState == LobbyStatus.Playing || LobbyScreen.lobbyState == LobbyStatus.Setup)
            {
                PlayfieldState.Reset();
            }
        }

        // The page and the name box are null-checked because Initialize can return before building
        // them.
        if (pageMultiLobby != null)
            pageMultiLobby.Dispose();
        if (chatbox != null)
            chatbox.Dispose();
        pTriangles.Dispose();

        base.Dispose(disposing);
    }

    public override void Draw()
    {
        if (previewMusic != null)
        {
            previewMusic.Origin = new OpenTK.Vector2d(previewMusic.Circle.Velocity.X,
                previewMusic.Circle.Velocity.Y);
            previewMusic.UpdatePosition(OpenTK.Vector2d.Zero);
        }

        pageMultiLobby.Draw();
        pTriangles.Draw();
        base.Draw();
    }

    /// <summary>
    ///     Called when the screen should update itself.
    /// </summary>
    public override void Update()
    {
        // A lost server connection while this screen is active sends the user to the menu with a
        // kicked notice.
        if (!BanchoSession.IsRunning && GameBase.State == ModeState.Active)
        {
            GameBase.ChangeMode(FenvivikModes.Menu, false);
            NotificationHub.Show(LocalisationManager.GetString(FenvivikString.YouHaveBeenKickedFromTheMultiplayerServer));
        }

        if (CurrentRoom == null)
        {
            if (GameBase.State == ModeState.Active)
                GameBase.ChangeMode(FenvivikModes.Menu, false);
            return;
        }

        // Nothing is refreshed while the screen is inactive, such as during a mode change.
        if (GameBase.State == ModeState.Inactive)
            return;
        if (importPending)
        {
            BeatmapImportNew.ForceRun(false);
            importPending = false;
            return;
        }

        // A click off the match-name box ends its editing, which sends the new name.
        if (InputState.leftButtonPressed && !chatbox.Frame.HitTest(new Vector2(InputState.mousePosition.X, InputState.mousePosition.Y)))
            chatbox.SetFocus(false);
        pTriangles.Update();
        // The room's beatmap preview restarts whenever audio stops; one failure sets previewFailed
        // and stops retries until UpdateBeatmapInfo switches to another beatmap.
        if (!previewFailed &&
            TimingHelper.Status == AudioStatus.Stopped && GameBase.State == ModeState.Active &&
            BeatmapManager.GetCurrent() != null)
        {
            try
            {
                TimingHelper.Play(BeatmapManager.GetCurrent(), true, false, true);
            }
            catch
            {
                previewFailed = true;
            }
        }

        if (refreshingMatchInfo)
        {
            pTriangles.SetContentSize(new Vector2(280, bMatch.MAX_PLAYERS*25));
            // Shows used and open slot counts next to the players heading.
            labelCurrentPlayers.Text = LocalisationManager.GetString(FenvivikString.MpSetup_LabelCurrentPlayers) + string.Format(StringTable.Lookup(1402531063), CurrentRoom.slotUsedCount, CurrentRoom.slotOpenCount);

            int myId = CurrentRoom.findPlayerFromId(GameBase.User.UserId);
            // The user no longer holds a slot in the room, for example after being kicked, so the
            // screen leaves the match and returns to the lobby.
            if (myId < 0)
            {
                LeaveMatch(true);
                return;
            }

            chatbox.Frame.Text = CurrentRoom.gameName;
            teamMode = CurrentRoom.TeamMode;
            // The mods button names the match's mods, so every player sees what the host chose.
            buttonCancel.Label.Text = CurrentRoom.activeMods.ToString();

            // The room's play mode wins over the player's own; a change marks the mode label for
            // rewriting.
            if (Player.GetCurrentMode() != CurrentRoom.playMode)
            {
                Player.SetPlayMode(CurrentRoom.playMode);
                modeChanged = true;
            }

            dropdownMatchScoring.SetSelected(CurrentRoom.matchScoringType, true);
            dropdownMatchTeamType.SetSelected(CurrentRoom.matchTeamType, true);
            // Called directly so team-strip visibility follows the room even when the selection
            // did not change; as the value equals the room's, nothing is sent.
            dropdownMatchTeamType_SelectionChanged(CurrentRoom.matchTeamType, EventArgs.Empty);
            // Non-hosts may open mod selection only when free mod is on.
            if (isLocalHost ||
                (CurrentRoom.specialModes & MultiSpecialModes.FreeMod) > 0)
                buttonCancel.Enable();
            else
                buttonCancel.Disable();

            if (isLocalHost)
            {
                checkFreeMod.Show();
                checkFreeMod.SetChecked((CurrentRoom.specialModes & MultiSpecialModes.FreeMod) > 0);
            }
            else
            {
                checkFreeMod.Hide();
            }

            // Reads as (ready == used) != allReady, so this block runs only when the all-ready
            // state flips. Example: 3 used, 3 ready and allReady false sets allReady and plays the
            // sound; the next refresh with the same counts skips the block.
            if (CurrentRoom.slotReadyCount == CurrentRoom.slotUsedCount != allReady)
            {
                allReady = CurrentRoom.slotReadyCount == CurrentRoom.slotUsedCount;
                if (allReady)
                    TimingHelper.PlaySample(StringTable.Lookup(1402531046), 100, SkinSource.ExceptBeatmap);
            }

            // Mirrors ButtonStart_Click: a ready host with at least two ready players and valid
            // teams sees a start label, with a ready/used count until everyone is ready.
            if (CurrentRoom.slotStatus[myId] == SlotStatus.Ready && isLocalHost &&
                CurrentRoom.slotReadyCount > 1 && CurrentRoom.HasValidTeams)
            {
                if (allReady)
                    buttonStart.Label.Text = LocalisationManager.GetString(FenvivikString.MpSetup_StartGame);
                else
                    buttonStart.Label.Text =
                        LocalisationManager.GetString(FenvivikString.MpSetup_WaitingForPlayers) + string.Format(StringTable.Lookup(1402531063), CurrentRoom.slotReadyCount, CurrentRoom.slotUsedCount);
            }
            else if (CurrentRoom.slotStatus[myId] == SlotStatus.NotReady)
            {
                // A label change here plays a sound, so the comparison keeps the sound from
                // repeating on every refresh.
                if (buttonStart.Label.Text != LocalisationManager.GetString(FenvivikString.MpSetup_Ready))
                {
                    buttonStart.Label.Text = LocalisationManager.GetString(FenvivikString.MpSetup_Ready);
                    TimingHelper.PlaySample(StringTable.Lookup(1402530962), 100, SkinSource.ExceptBeatmap);
                }
            }
            else if (buttonStart.Label.Text != LocalisationManager.GetString(FenvivikString.MpSetup_NotReady))
            {
                buttonStart.Label.Text = LocalisationManager.GetString(FenvivikString.MpSetup_NotReady);
                TimingHelper.PlaySample(StringTable.Lookup(1402531005), 100, SkinSource.ExceptBeatmap);
            }

            for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
            {
                LobbyMatchData player = CurrentRoom.players[i];
                bool playerIdIsMyId = false;
                // Slot status is tested as flags here: any status carrying HasPlayer counts as
                // occupied; a slot flagged occupied with no player data is skipped entirely for
                // this pass.
                if ((CurrentRoom.slotStatus[i] & SlotStatus.HasPlayer) > 0)
                {
                    if (player == null)
                        continue;

                    playerIdIsMyId = player.UserId == GameBase.User.UserId;
                    pTextPlayerNames[i].Text = player.GetDisplayName();
                    // Scores are shown once the player has finished, not while their slot is
                    // playing.
                    if (CurrentRoom.slotStatus[i] != SlotStatus.Playing && player.Score > 0)
                        pTextScores[i].Text = string.Format(StringTable.Lookup(1402530987), player.Score);

                    pTrianglesKickBtn[i].HoverText = string.Empty;
                    // For the host the icon becomes a kick control; the hover text then names the
                    // user's own slot or offers a kick.
                    pTrianglesKickBtn[i].Texture = TextureLoader.Load(isLocalHost ? StringTable.Lookup(1402530976) : StringTable.Lookup(1402531032), SkinSource.Fenvivik, null);
                    if (playerIdIsMyId)
                        pTrianglesKickBtn[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_LabelStart);
                    else
                        pTrianglesKickBtn[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_Kick);

                    pTrianglesReadyBgs[i].HoverText = string.Format(LocalisationManager.GetString(FenvivikString.MpSetup_PlayerStats),
                        (int) player.Rank, player.Accuracy, player.PlayCount);
                }
                else
                {
                    pTextScores[i].Text = string.Empty;
                    pTrianglesReadyBgs[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_MoveToSlot);
                }

                // Team strips start unclickable on each pass; only the team-mode block below may
                // make the user's own strip clickable.
                pTrianglesTeamBg[i].IsClickable = false;

                // Unlike the flag test above, each case matches the exact status value; NoMap and
                // Playing append to the name text set above.
                switch (CurrentRoom.slotStatus[i])
                {
                    case SlotStatus.Open:
                        pTextPlayerNames[i].Text = LocalisationManager.GetString(FenvivikString.Open);
                        pTrianglesKickBtn[i].Texture = TextureLoader.Load(StringTable.Lookup(1402531032), SkinSource.Fenvivik, null);
                        pTrianglesKickBtn[i].HoverText = LocalisationManager.GetString(FenvivikString.MpSetup_Lock);
                        pTrianglesTeamBg[i].Tint = Color.White;
                        pTrianglesReadyBgs[i].Tint = Color.White;
                        break;
                    case SlotStatus.Locked:
                        pTextPlayerNames[i].Text = LocalisationManager.GetString(FenvivikString.MpSetup_Locked);
                        pTrianglesKickBtn[i].Texture = TextureLoader.Load(StringTable.Lookup(1402530895), SkinSource.Fenvivik, null);
                        pTrianglesKickBtn[i].HoverText =
                            LocalisationManager.GetString(FenvivikString.MpSetup_Open);
                        pTrianglesTeamBg[i].Tint = Color.Black;
                        pTrianglesReadyBgs[i].Tint = Color.Black;
                        break;
                    case SlotStatus.NotReady:
                        pTrianglesTeamBg[i].Tint = Color.White;
                        pTrianglesReadyBgs[i].Tint = new Color(214, 255, 151);
                        break;
                    case SlotStatus.Ready:
                        pTrianglesTeamBg[i].Tint = Color.YellowGreen;
                        pTrianglesReadyBgs[i].Tint = Color.YellowGreen;
                        break;
                    case SlotStatus.NoMap:
                        pTrianglesTeamBg[i].Tint = Color.OrangeRed;
                        pTrianglesReadyBgs[i].Tint = Color.OrangeRed;
                        pTextPlayerNames[i].Text += StringTable.Lookup(1402489564) + LocalisationManager.GetString(FenvivikString.MpSetup_NoMap);
                        break;
                    case SlotStatus.Playing:
                        pTrianglesTeamBg[i].Tint = Color.LightBlue;
                        pTrianglesReadyBgs[i].Tint = Color.LightBlue;
                        pTextPlayerNames[i].Text += StringTable.Lookup(1402489564) + LocalisationManager.GetString(FenvivikString.MpSetup_Playing);
                        break;
                }

                // In team modes the strip of every occupied slot shows Blue or Red, overriding the
                // status tint chosen above.
                if (teamMode)
                {
                    SlotStatus status = CurrentRoom.slotStatus[i];
                    if (status != SlotStatus.Open && status != SlotStatus.Locked)
                    {
                        pTrianglesTeamBg[i].Tint = CurrentRoom.slotTeam[i] == SlotTeams.Blue
                            ? Color.Blue
                            : Color.Red;

                        pTrianglesTeamBg[i].IsClickable = playerIdIsMyId;
                    }
                }

                // hostId and slotId both hold user ids here, so this finds the host's slot; -1
                // means the room has no host.
                if (CurrentRoom.hostId != -1 && CurrentRoom.hostId == CurrentRoom.slotId[i])
                {
                    if (player != null)
                    {
                        // Collects any flip in host status so RefreshControls(false) runs once
                        // after the loop.
                        hostChanged |= isLocalHost != (player.UserId == GameBase.User.UserId);
                        isLocalHost = player.UserId == GameBase.User.UserId;
                    }

                    // The host's slot shows the host icon, replacing whatever texture was set
                    // above.
                    pTrianglesKickBtn[i].Texture = TextureLoader.Load(StringTable.Lookup(1402530942), SkinSource.Fenvivik, null);
                }
            }
            refreshingMatchInfo = false;

            // Both follow-ups come after the loop because the loop itself can raise hostChanged.
            if (modeChanged)
                UpdateModeDisplay();
            if (hostChanged)
                RefreshControls(false);

            UpdateSlotButtons();
        }

        base.Update();
    }

    /// <summary>
    /// Subscribes once per process, so match packets are handled even while no setup screen exists.
    /// </summary>
    static LobbyMode()
    {
        BanchoSession.PacketReceived += OnMatchPacket;
    }

    /// <summary>
    /// The server's news of the user's own match: joined, changed, started or gone.
    /// </summary>
    private static void OnMatchPacket(RequestType type, SerializationReader reader)
    {
        // MatchUpdate and MatchStart are applied only to the match the user is in; packets for
        // other matches are ignored.
        switch (type)
        {
            case RequestType.Server_MatchJoinSuccess:
                // A successful join builds the room from the packet, takes host status from it and
                // opens the setup screen.
                CurrentRoom = new MultiplayerMatch(reader);
                isLocalHost = CurrentRoom.hostId == GameBase.User.UserId;
                LobbyScreen.lobbyState = LobbyStatus.Setup;
                GameBase.OnlineStatus = OnlineState.InMatch;
                GameBase.ChangeMode(FenvivikModes.MatchSetup, false);
                break;
            case RequestType.Server_MatchJoinFail:
                NotificationHub.Show(LocalisationManager.GetString(FenvivikString.MpSetup_Locked));
                break;
            case RequestType.Server_MatchUpdate:
            case RequestType.Server_MatchStart:
                // The match id is read first to filter the packet; the stream is then rewound so
                // MultiplayerMatch parses the packet from its start, which only works because the
                // id is its first value.
                if (CurrentRoom == null || reader.ReadInt32() != CurrentRoom.matchId)
                    return;
                reader.BaseStream.Position = 0;
                CurrentRoom = new MultiplayerMatch(reader);
                refreshingMatchInfo = true;
                // Play starts only when the start packet finds the user's own slot in the playing
                // state; otherwise an open screen re-checks the beatmap.
                if (type == RequestType.Server_MatchStart && CurrentRoom.findPlayerFromId(GameBase.User.UserId) >= 0 && CurrentRoom.slotStatus[CurrentRoom.findPlayerFromId(GameBase.User.UserId)] == SlotStatus.Playing)
                {
                    LobbyScreen.lobbyState = LobbyStatus.Playing;
                    GameBase.ChangeMode(FenvivikModes.Play, false);
                }
                else if (Instance != null)
                    Instance.UpdateBeatmapInfo();
                break;
            case RequestType.Server_MatchDisband:
                // A disband of this match leaves it, and only returns to the lobby when the setup
                // screen is the current mode.
                if (CurrentRoom != null && reader.ReadInt32() == CurrentRoom.matchId)
                    LeaveMatch(GameBase.Mode == FenvivikModes.MatchSetup);
                break;
        }
    }

    /// <summary>
    /// Tells the server the user left the match; back to the lobby unless a screen change is
    /// already under way.
    /// </summary>
    internal static void LeaveMatch(bool toLobby)
    {
        // The part request is sent only when there is a room and the session is ready; local state
        // is cleared either way.
        if (CurrentRoom != null && BanchoSession.IsReady)
            BanchoSession.Queue(new Request(RequestType.Client_MatchPart));
        CurrentRoom = null;
        isLocalHost = false;
        LobbyScreen.lobbyState = LobbyStatus.Hidden;
        GameBase.OnlineStatus = OnlineState.None;
        if (toLobby)
            GameBase.ChangeMode(FenvivikModes.Lobby, false);
    }

    /// <summary>
    /// Only the host's changes reach the server; for other users this is a no-op, and the next
    /// server update overwrites their local edits.
    /// </summary>
    private static void SendSettings()
    {
        if (isLocalHost && CurrentRoom != null)
            BanchoSession.Queue(new Request(RequestType.Client_MatchChangeSettings, CurrentRoom));
    }

    /// <summary>
    /// Sends a slot-targeted request whose payload is the slot index.
    /// </summary>
    private static void SendSlot(RequestType type, int slot) => BanchoSession.Queue(new Request(type, slot));

    /// <summary>
    /// Runs from the scheduler and only marks the display dirty.
    /// </summary>
    private void ScheduledRefresh() => refreshingMatchInfo = true;

    private void dropdownMatchTeamType_SelectionChanged(object sender, EventArgs e)
    {
        // Only team versus and tag team versus use teams; the strip visibility follows that on
        // every call, even when nothing is sent.
        MatchTeamTypes value = (MatchTeamTypes)dropdownMatchTeamType.Tag;
        teamMode = value == MatchTeamTypes.TeamVs || value == MatchTeamTypes.TagTeamVs;
        for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
            pTrianglesTeamBg[i].Visible = teamMode;
        // Selecting the room's current value sends nothing, which keeps Update's own calls from
        // echoing settings to the server.
        if (value == CurrentRoom.matchTeamType)
            return;
        CurrentRoom.matchTeamType = value;
        SendSettings();
    }

    private void dropdownMatchScoring_SelectionChanged(object sender, EventArgs e)
    {
        MatchScoringTypes value = (MatchScoringTypes)dropdownMatchScoring.Tag;
        // Same echo guard as the team type: an unchanged value sends nothing.
        if (value == CurrentRoom.matchScoringType)
            return;
        CurrentRoom.matchScoringType = value;
        SendSettings();
    }

    /// <summary>
    /// The chosen mode type tints its label; the clear colour hides it.
    /// </summary>
    private void dropdownModeType_SelectionChanged(object sender, EventArgs e)
    {
        clearColor = (Color)dropdownModeType.Tag;
        labelModeType.Tint = clearColor;
    }

    private void PrepareModeOption(Sprite option) => option.HoverText = dropdownModeType.titleText.HoverText;

    /// <summary>
    /// The host starts once enough players are ready; anyone else (or a host not ready) toggles
    /// ready.
    /// </summary>
    private void ButtonStart_Click(object sender, EventArgs e)
    {
        // A user without a slot cannot ready or start.
        int mySlot = CurrentRoom.findPlayerFromId(GameBase.User.UserId);
        if (mySlot < 0)
            return;
        SlotStatus status = CurrentRoom.slotStatus[mySlot];
        if (status == SlotStatus.Ready && isLocalHost && CurrentRoom.slotReadyCount > 1 && CurrentRoom.HasValidTeams)
        {
            // Once a start has been sent, further clicks do nothing until the screen is rebuilt.
            if (lockedStart)
                return;
            lockedStart = true;
            BanchoSession.Queue(new Request(RequestType.Client_MatchStart));
        }
        else if (status == SlotStatus.NotReady)
            BanchoSession.Queue(new Request(RequestType.Client_MatchReady));
        else if (status == SlotStatus.Ready)
            BanchoSession.Queue(new Request(RequestType.Client_MatchNotReady));
    }

    /// <summary>
    /// The host picks another beatmap in song select.
    /// </summary>
    private void ButtonReady_Click(object sender, EventArgs e)
    {
        // Only the host may change the beatmap; the pick comes back through UpdateBeatmapInfo when
        // the screen returns from song select.
        if (isLocalHost)
            GameBase.ChangeMode(FenvivikModes.SelectMulti, false);
    }

    /// <summary>
    /// Opens every locked slot.
    /// </summary>
    private void ButtonReset_Click(object sender, EventArgs e)
    {
        if (!isLocalHost)
            return;
        // Sends the lock request once for each slot that is currently locked.
        for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
            if (CurrentRoom.slotStatus[i] == SlotStatus.Locked)
                SendSlot(RequestType.Client_MatchLock, i);
    }

    /// <summary>
    /// Locks every open slot, so nobody else joins.
    /// </summary>
    private void ButtonLock_Click(object sender, EventArgs e)
    {
        if (!isLocalHost)
            return;
        // Sends one lock request per open slot; occupied slots are left alone.
        for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
            if (CurrentRoom.slotStatus[i] == SlotStatus.Open)
                SendSlot(RequestType.Client_MatchLock, i);
    }

    /// <summary>
    /// Mod selection: the host sets the match's mods, with free mod each player their own.
    /// </summary>
    private void ButtonClear_Click(object sender, EventArgs e)
    {
        // Non-hosts get through only with free mod on, and then their overlay offers only the
        // basic mods, without rate-changing ones.
        bool freeMod = (CurrentRoom.specialModes & MultiSpecialModes.FreeMod) > 0;
        if (!isLocalHost && !freeMod)
            return;
        ModSelectionOverlay overlay = new ModSelectionOverlay(isLocalHost ? ActiveModFlags.RateChanging | ActiveModFlags.Basic : ActiveModFlags.Basic);
        // When the overlay closes the chosen mods are sent as an int, provided the user is still
        // in a room.
        overlay.Closed += (s, a) =>
        {
            mods = (Mods)ModState.CurrentMods;
            if (CurrentRoom != null)
                BanchoSession.Queue(new Request(RequestType.Client_MatchChangeMods, (int)mods));
        };
    }

    private void checkFreeMod_CheckChanged(object sender, bool value)
    {
        // Ignores non-hosts and values that already match the room, so setting the checkbox from
        // the room in Update sends nothing.
        if (!isLocalHost || value == ((CurrentRoom.specialModes & MultiSpecialModes.FreeMod) > 0))
            return;
        CurrentRoom.specialModes = value ? CurrentRoom.specialModes | MultiSpecialModes.FreeMod : CurrentRoom.specialModes & ~MultiSpecialModes.FreeMod;
        SendSettings();
    }

    private void SlotTeam_Click(object sender, EventArgs e)
    {
        // Team changes are allowed only in team modes and only from the user's own row.
        if (teamMode && ((Drawable2)sender).Variant == CurrentRoom.findPlayerFromId(GameBase.User.UserId))
            BanchoSession.Queue(new Request(RequestType.Client_MatchChangeTeam));
    }

    private void Slot_Click(object sender, EventArgs e)
    {
        int slot = ((Drawable2)sender).Variant;
        // Clicks on rows that are not open do nothing.
        if (CurrentRoom.slotStatus[slot] == SlotStatus.Open)
            SendSlot(RequestType.Client_MatchChangeSlot, slot);
    }

    /// <summary>
    /// The host locks or opens a free slot; locking another player's slot kicks them.
    /// </summary>
    private void SlotLock_Click(object sender, EventArgs e)
    {
        int slot = ((Drawable2)sender).Variant;
        // The host cannot lock or kick their own slot.
        if (isLocalHost && CurrentRoom.slotId[slot] != GameBase.User.UserId)
            SendSlot(RequestType.Client_MatchLock, slot);
    }

    /// <summary>
    /// The host renames the match by editing its name box; Enter or leaving the box sends the name.
    /// </summary>
    private void chatbox_FocusChanged(TextBox2 sender, bool focused)
    {
        // Sends only when focus is lost, the user is host, and the name is non-empty and differs
        // from the room's.
        if (focused || !isLocalHost || string.IsNullOrEmpty(chatbox.Text) || chatbox.Text == CurrentRoom.gameName)
            return;
        CurrentRoom.gameName = chatbox.Text;
        SendSettings();
    }

    private void buttonSkipNext_Click(object sender, EventArgs e) => PlayfieldState.Toggle();

    private bool FilterKeyPress(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // With the chat open, Escape is the chat's and closes it.
        if (key != Microsoft.Xna.Framework.Input.Keys.Escape || PlayfieldState.GetControlMode() == ControlMode.Chat)
            return false;
        LeaveMatch(true);
        return true;
    }

    /// <summary>
    /// Both config handlers only mark the room display for redrawing.
    /// </summary>
    private void EnableRotateMenu_ValueChanged(object sender, EventArgs e) => refreshingMatchInfo = true;

    private void EnableFrameStabilizer_ValueChanged(object sender, EventArgs e) => refreshingMatchInfo = true;

    /// <summary>
    /// Shows or hides the host's controls; full also sets the dropdowns to the room's settings.
    /// </summary>
    private void RefreshControls(bool full = false)
    {
        // Cleared first so a flip seen during the next refresh schedules another pass.
        hostChanged = false;
        if (full)
        {
            dropdownMatchTeamType.SetSelected(CurrentRoom.matchTeamType, true);
            dropdownMatchScoring.SetSelected(CurrentRoom.matchScoringType, true);
            mods = CurrentRoom.activeMods;
        }
        labelHostStatus.Text = isLocalHost ? LocalisationManager.GetString(FenvivikString.MpSetup_LabelStart) : LocalisationManager.GetString(FenvivikString.MpSetup_LabelReady);
        // Beatmap, reset and lock buttons are host-only; the dropdown options and name box follow
        // the same rule.
        foreach (ArrowSelector button in new[] { buttonReady, buttonReset, buttonLock })
        {
            if (isLocalHost)
                button.Enable();
            else
                button.Disable();
        }
        foreach (Sprite sprite in dropdownMatchTeamType.children)
            sprite.IsClickable = isLocalHost;
        foreach (Sprite sprite in dropdownMatchScoring.children)
            sprite.IsClickable = isLocalHost;
        chatbox.SetAcceptsInput(isLocalHost);
    }

    /// <summary>
    /// The room's beatmap becomes the current one when the user has it; otherwise the slot shows
    /// no map. The host's pick from song select becomes the room's beatmap.
    /// </summary>
    private void UpdateBeatmapInfo()
    {
        if (CurrentRoom == null)
            return;
        fenvivik.GameplayElements.Beatmaps.Beatmap current = BeatmapManager.GetCurrent();
        // When the host comes back from song select with a different beatmap, the room takes it
        // and is sent; the rest waits for the server's update, which calls this again.
        if (isLocalHost && current != null && current.fileHash != CurrentRoom.beatmapChecksum && GameBase.LastMode == FenvivikModes.SelectMulti)
        {
            CurrentRoom.beatmapChecksum = current.fileHash;
            CurrentRoom.beatmapName = current.GetDisplayTitle();
            CurrentRoom.beatmapId = current.beatmapId;
            SendSettings();
            return;
        }
        // Finds the room's beatmap among the user's local beatmaps by checksum; null means the
        // user lacks it.
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = BeatmapManager.GetBeatmapByChecksum(CurrentRoom.beatmapChecksum);
        if (beatmap != null && beatmap != current)
        {
            BeatmapManager.SetCurrent(beatmap);
            previewFailed = false;
        }
        int mySlot = CurrentRoom.findPlayerFromId(GameBase.User.UserId);
        if (mySlot < 0)
            return;
        // Reports only changes: a missing map is sent once while the slot is not already NoMap,
        // and a found map once while it is. Example: slot Ready and map missing sends NoBeatmap;
        // later, with the map found and the slot NoMap, HasBeatmap is sent.
        if (beatmap == null && CurrentRoom.slotStatus[mySlot] != SlotStatus.NoMap)
            BanchoSession.Queue(new Request(RequestType.Client_MatchNoBeatmap));
        else if (beatmap != null && CurrentRoom.slotStatus[mySlot] == SlotStatus.NoMap)
            BanchoSession.Queue(new Request(RequestType.Client_MatchHasBeatmap));
    }

    private void UpdateModeDisplay()
    {
        modeChanged = false;
        // The label reads the mode-type title, a separator and the room's play mode name.
        labelModeType.Text = LocalisationManager.GetString(FenvivikString.MpSetup_LabelModeType) + StringTable.Lookup(1402489564) + FenvivikCommon.PlayModeString(CurrentRoom.playMode);
    }

    /// <summary>
    /// Every slot can be moved to; the lock and kick buttons are the host's, the team colours
    /// show in team modes.
    /// </summary>
    private void UpdateSlotButtons()
    {
        for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
        {
            // Every row background is shown, open or not; team strips follow teamMode.
            pTrianglesReadyBgs[i].Visible = true;
            pTrianglesTeamBg[i].Visible = teamMode;
            // Non-hosts see the icon only on the host's slot, as a host marker; the host sees
            // every icon, and only the host's clicks count.
            pTrianglesKickBtn[i].Visible = isLocalHost || CurrentRoom.hostId == CurrentRoom.slotId[i];
            pTrianglesKickBtn[i].IsClickable = isLocalHost;
        }
    }
}
