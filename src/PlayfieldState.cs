/*
 * Builds and runs a chat overlay drawn over the game: channel tabs, a scrolled message area, a
 * filtered and sorted list of online users, status icons, toggles and a dim backdrop, all in
 * GameBase.TopSpriteManager. The constructor creates every sprite at opacity 0 and registers the
 * handlers; setUpChat then hooks the keyboard filter and the session's packet and connection
 * events. Packets reach onPacket, which joins or closes channels and appends messages to a
 * channel's members list, and each Update turns new messages into lines, rebuilds the user list
 * when flagged, and keeps the scrollers sized to the chat. setMode is the single switch between
 * None, Chat and Playing, fading chatSprites and sliding slidingSprites. Nearly all state is
 * static and shared, and many handlers only set needsRefresh, which the next Update acts on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Skinning;
using fenvivik.Online.Social;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

internal sealed partial class PlayfieldState : fenvivik.Framework.GameComponent
{
    /// <summary>
    /// Predicate over a user's name, id and a message; updateUserList calls it through UserChanged
    /// with a null message.
    /// </summary>
    internal delegate bool UserMatcher(string name, int id, ChatMessage message);

    internal static UserMatcher Settings2;
    internal static ChatChannel CurrentChannel;
    internal static List<ChatMessage> Channels;
    private static Sprite discussionToggle;
    private static Sprite dimToggle;
    private static Sprite compactToggle;

    /// <summary>
    /// One label per joined channel, with the ChatChannel as each label's Target; closeChannel and
    /// updateChannelTabs keep the labels in step with Channels2.
    /// </summary>
    internal static ButtonRow ChannelTabs;
    internal static CheckBox2 ChannelList;
    private static UserSortMode sortMode;
    /// <summary>
    /// Together with lastChannelName, this remembers what the footer last showed, so updateFooter
    /// only rewrites the text when the name or the user count changes.
    /// </summary>
    private static int lastChannelCount;
    private static int pendingCount;
    private static int selectedIndex;
    private static int visibleCount;
    /// <summary>
    /// GameBase.Time of the last updateChannelTabs run.
    /// </summary>
    private static int lastTabRefreshTime;
    internal static FontFace UserFilter;
    private static SlidingPanel userScroller;
    private static SlidingPanel channelScroller;
    /// <summary>
    /// Sets chatHeight(): 6 rows give 6*14+56 = 140, and 11 rows give 210.
    /// </summary>
    private static int visibleRows;
    private static string filterText;
    /// <summary>
    /// The most recent message added to any channel; updateMessages scrolls to the bottom when its
    /// Author is the current user.
    /// </summary>
    private static ChatMessage lastMessage;
    /// <summary>
    /// Set by onMessageScrollStopped; while true, every Update scrolls the message area to its end.
    /// </summary>
    private static bool scrolledToBottom;
    private static string lastChannelName;
    internal static TextSprite StatusLabel;
    internal static SpriteManager2 OverlayGroup;
    internal static TextSprite FooterLabel;
    private static SlidingPanel messageScroller;

    private float scrollOffset;
    private int lastScrollTime;

    private bool worldMapShown;
    private System.Comparison<LobbyMatchData> matchComparison;
    private int matchIndex;
    private int matchCount;
    /// <summary>
    /// Holds the GameBase.Time of the last user-list rebuild, not a count; updateUserList compares
    /// it with 2000.
    /// </summary>
    private static int refreshCounter;
    private readonly CheckBox2 channelSettingsToggle;
    /// <summary>
    /// Set by joins, mode changes, sort and filter changes and user-list scrolling; updateUserList
    /// clears it when it rebuilds.
    /// </summary>
    private static bool needsRefresh;
    private static HitFeedbackOverlay feedbackOverlay;
    private static Sprite warningsToggle;
    private static Sprite chatBackground;
    internal static Sprite Divider;

    private readonly TextSprite serverLabel;
    private static Sprite loginBar;
    private readonly SelectableGroup tabGroup;

    private readonly Microsoft.Xna.Framework.Vector2 statusPosition = new Microsoft.Xna.Framework.Vector2(0, 447);
    private readonly Microsoft.Xna.Framework.Vector2 footerPosition = new Microsoft.Xna.Framework.Vector2(0, 467);

    private static SpriteManager2 userSprites;
    private static Sprite headerBar;
    private bool isDirty;
    private string pendingText;

    private static TextInputOverlay textInput;
    private CollapsibleSection filterSection;
    private static Sprite highlightSprite;

    /// <summary>
    /// Refilled from highlightBox's text; addMessage shows a notification for each word found in a
    /// message while the chat is closed.
    /// </summary>
    private static readonly System.Collections.Generic.List<string> highlightWords = new List<string>();
    /// <summary>
    /// Sprites that setMode moves 80 units down when the chat closes and back to their Offset when
    /// it opens.
    /// </summary>
    private static List<Sprite> slidingSprites = new List<Sprite>();
    private static readonly System.Collections.Generic.List<string> blockedWords = new List<string>();
    /// <summary>
    /// Messages from a sender in this list are dropped in onPacket before any channel is found or
    /// created.
    /// </summary>
    private static readonly System.Collections.Generic.List<string> mutedUsers = new List<string>();
    private static readonly System.Collections.Generic.List<string> recentNames = new List<string>();
    private static System.Collections.Generic.List<Sprite> tabSprites = new List<Sprite>();
    private static List<Sprite> fadingSprites = new List<Sprite>();
    private static int[] specialCharacterCodes = new int[] { 56397, 56398, 56444, 56832, 56835, 56838, 56840, 56842, 56845, 56846, 56847, 56849, 56854, 56855, 56859, 56864, 56865, 56869, 56876, 56877, 56878, 56879 };
    internal static bool IsInitialized;
    private static int spacingSteps = 2;
    internal static bool IsLoaded = false;
    private static bool[] tabVisibility = new bool[] { true, true, true, true };
    /// <summary>
    /// Drained at the start of each Update, first in first out; the loop tests Count each pass, so
    /// an action queued by another action runs in the same drain.
    /// </summary>
    private static Queue<fenvivik_common.Helpers.VoidDelegate> pendingActions = new Queue<fenvivik_common.Helpers.VoidDelegate>();
    private int elapsedSinceRefresh;
    private bool isRefreshing;
    private fenvivik_common.bReceiveUpdates updateMode;
    private bool hasPendingUpdate;
    internal static string[] StatusNames;
    internal readonly static List<string> ChannelNames = new List<string>();
    private TextBox2 highlightBox;

    private static Sprite dimOverlay;
    private static int frameCounter;
    private static Sprite thirdStatusIcon;
    private static Sprite secondStatusIcon;
    private static Sprite firstStatusIcon;
    private static Sprite fourthStatusIcon;
    private static int notificationDuration = 5000;
    /// <summary>
    /// updateDimOverlay moves by five times this, 0.05 per Update, so a full fade from 0 to 1 takes
    /// 20 Updates.
    /// </summary>
    private static float fadeStep = 0.01f;

    internal static readonly int MaxTitleLength = 80;
    private static int defaultTab = 1;
    /// <summary>
    /// The joined channels. Index 0 is the first channel joined, in the constructor; closeChannel
    /// refuses to close it and falls back to it.
    /// </summary>
    internal static List<ChatChannel> Channels2 = new List<ChatChannel>();
    private static List<string> ignoredNames = new List<string>();
    /// <summary>
    /// Every channel name ever joined; closeChannel does not touch this list, so names stay after a
    /// close.
    /// </summary>
    private static List<string> knownChannelNames = new List<string>();
    internal static List<int> IdList = new List<int>();
    private static ControlMode lastMode = ControlMode.None;
    /// <summary>
    /// Written only by setMode, which copies the old value into lastMode first.
    /// </summary>
    private static ControlMode currentMode = ControlMode.None;
    internal static List<string> FriendNames = new List<string>();
    internal static List<string> CountryNames = new List<string>();
    /// <summary>
    /// A copy of BanchoSession.Users taken under its lock, so it can be filtered and sorted without
    /// holding the lock.
    /// </summary>
    private static List<LobbyMatchData> matches = new List<LobbyMatchData>();
    /// <summary>
    /// The filtered and sorted subset of matches that becomes one text row per user.
    /// </summary>
    private static List<LobbyMatchData> filteredMatches = new List<LobbyMatchData>();

    /// <summary>
    /// Builds every overlay sprite at opacity 0, so nothing shows until setMode fades chatSprites
    /// in; IsLoaded is set last, and setMode and DrawScrollers do nothing until then.
    /// </summary>
    internal PlayfieldState(fenvivik.Framework.Game c)
        : base(c)
    {
        // Update calls this overlay instead of messageScroller while the user sort order is
        // WorldMap.
        feedbackOverlay = new HitFeedbackOverlay(c);

        // Chat

        OverlayGroup = GameBase.TopSpriteManager;
        OverlayGroup.Add(InputState.activeTextInput.Placeholder);

        // The rectangle given here is replaced by layoutMessages, which runs when setUpChat is
        // called later in this constructor and again on every resize.
        messageScroller = new SlidingPanel(new Rectangle(10, 60, GameBase.Window.GetWidth() - 15, 259), new Vector2(630, 600), true, 0, MatrixElement.Vertical);
        // Keeps scrolledToBottom current, so the area follows new messages only while the user is
        // at its end.
        messageScroller.SetOnStopped(onMessageScrollStopped);
        messageScroller.FrontBuffer.IsLazy = false;
        messageScroller.FrontBuffer.IsTransparent = true;
        messageScroller.ScrollToBottom();

        userSprites = new SpriteManager2(true);
        userSprites.IsTransparent = true;

        // ChatTabs
        tabGroup = new SelectableGroup(GameBase.TopSpriteManager, 7, new Vector2(50, 60), 0.98f, false, Color.Crimson, 0, false);
        tabGroup.AddOption(LocalisationManager.GetString(FenvivikString.ButtonChatTabCalling), 0, false);
        tabGroup.AddOption(LocalisationManager.GetString(FenvivikString.ButtonChatTabSpectating), 1, false);
        tabGroup.AddOption(LocalisationManager.GetString(FenvivikString.ButtonChatTabTag), 2, false);
        tabGroup.AddOption(LocalisationManager.GetString(FenvivikString.ButtonChatTabMultiplayer), 4, false);
        tabGroup.AddOption(LocalisationManager.GetString(FenvivikString.ButtonChatTabStaff), 3, false);
        tabGroup.OnSelectionChanged += onSortTabChanged;


        TextSprite FastNotice;
        FastNotice = new TextSprite(LocalisationManager.GetString(FenvivikString.TextUserFilter), 12, new Vector2(220, 5), 0.97f, true, Color.White);
        FastNotice.Origin = Anchor.TopRight;
        // chatSprites collects the sprites whose Parent equals this lookup, so they fade in and
        // out with the chat.
        FastNotice.Parent = StringTable.Lookup(1402550315);
        FastNotice.Opacity = 0;

        OverlayGroup.Add(FastNotice);

        filterSection = new CollapsibleSection(userSprites, string.Empty, new Vector2(220, 5), 98, 0.995f);
        filterSection.AddOption(LocalisationManager.GetString(FenvivikString.BanchoFilterAll), fenvivik.Online.Social.UserFilterType.All, 0, Color.Black, true);
        filterSection.AddOption(LocalisationManager.GetString(FenvivikString.BanchoFilterFriends), fenvivik.Online.Social.UserFilterType.Friends, 1, Color.Black, true);
        filterSection.AddOption(LocalisationManager.GetString(FenvivikString.BanchoFilterNear), fenvivik.Online.Social.UserFilterType.Near, 3, Color.Black, true);
        filterSection.AddOption(LocalisationManager.GetString(FenvivikString.BanchoFilterCountry), fenvivik.Online.Social.UserFilterType.Country, 2, Color.Black, true);

        filterSection.SetSelected(ConfigBindings.UserFilter.Value, true);
        // The handler is added after SetSelected, so the starting selection cannot call
        // onFilterChanged.
        filterSection.AddChangedHandler(onFilterChanged);

        // This checkbox only sets worldMapShown in onChannelSettingsToggled.
        channelSettingsToggle = new CheckBox2(LocalisationManager.GetString(FenvivikString.ButtonSettingsChannel), 0.8f, new Vector2(330, 5), 0.98f, false, 0);
        channelSettingsToggle.AddCheckedHandler(onChannelSettingsToggled);

        OverlayGroup.Add(channelSettingsToggle.Sprites);

        foreach (Sprite s in channelSettingsToggle.Sprites)
        {
            s.Opacity = 0;
            s.HoverText = LocalisationManager.GetString(FenvivikString.ButtonSettingsChat);
            // Same hidden state and parent as the other chat sprites, so chatSprites picks these
            // up.
            s.Parent = StringTable.Lookup(1402550315);
        }

        TextSprite TextToggleHighlights = new TextSprite(LocalisationManager.GetString(FenvivikString.TextHighlights), 12, new Vector2(220, 25), 0.97f, true, Color.White);
        TextToggleHighlights.Origin = Anchor.TopRight;
        TextToggleHighlights.Parent = StringTable.Lookup(1402550315);
        TextToggleHighlights.Opacity = 0;

        OverlayGroup.Add(TextToggleHighlights);

        // Its change handler splits the text into highlightWords.
        highlightBox = new TextBox2(string.Empty, 12, new Vector2(220, 25), 100, 0.98f, false);
        highlightBox.Index = 14;
        highlightBox.AddChangeHandler(onHighlightFocusChanged);
        highlightBox.Children.ForEach(configureHighlightSprite);
        OverlayGroup.Add(highlightBox.Children);

        // The four status icons differ only in texture, x position (340, 370, 400, 430) and
        // Variant 0 to 3; onButtonClicked sends the Variant as the status.
        firstStatusIcon = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530159), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(340, 32)) { IsStatic = true };
        firstStatusIcon.Opacity = 0;
        firstStatusIcon.IsClickable = true;
        firstStatusIcon.AddClickHandler(onButtonClicked);
        firstStatusIcon.AddHoverHandler(onStatusIconHover);
        firstStatusIcon.Parent = StringTable.Lookup(1402550315);
        firstStatusIcon.Variant = 0;
        secondStatusIcon = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530141), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(370, 32)) { IsStatic = true };
        secondStatusIcon.Opacity = 0;
        secondStatusIcon.IsClickable = true;
        secondStatusIcon.AddClickHandler(onButtonClicked);
        secondStatusIcon.AddHoverHandler(onStatusIconHover);
        secondStatusIcon.Parent = StringTable.Lookup(1402550315);
        secondStatusIcon.Variant = 1;
        thirdStatusIcon = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530229), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(400, 32)) { IsStatic = true };
        thirdStatusIcon.Opacity = 0;
        thirdStatusIcon.AddClickHandler(onButtonClicked);
        thirdStatusIcon.IsClickable = true;
        thirdStatusIcon.AddHoverHandler(onStatusIconHover);
        thirdStatusIcon.Parent = StringTable.Lookup(1402550315);
        thirdStatusIcon.Variant = 2;
        fourthStatusIcon = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530118), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(430, 32)) { IsStatic = true };
        fourthStatusIcon.Opacity = 0;
        fourthStatusIcon.AddClickHandler(onButtonClicked);
        fourthStatusIcon.IsClickable = true;
        fourthStatusIcon.AddHoverHandler(onStatusIconHover);
        fourthStatusIcon.Parent = StringTable.Lookup(1402550315);
        fourthStatusIcon.Variant = 3;

        OverlayGroup.Add(firstStatusIcon);
        OverlayGroup.Add(secondStatusIcon);
        OverlayGroup.Add(thirdStatusIcon);
        OverlayGroup.Add(fourthStatusIcon);

        // If the saved sort order matches no option value, for example 5 when the values are 0 to
        // 4, the option whose value is 1 is selected instead.
        if (tabGroup.SelectSilently(((int)ConfigBindings.UserSortOrder.Value)) == null) tabGroup.SelectSilently(1);

        foreach (Sprite s in tabGroup.Sprites)
        {
            s.Opacity = 0;
            s.Parent = StringTable.Lookup(1402550315);
        }

        if (ConfigBindings.EnableFpsCounter)
        {
            UpdateState.CheckForUpdates();
        }

        // Chat

        ChannelTabs = new ButtonRow(OverlayGroup, 8, new Vector2(46, 482 - chatHeight() + 12), 0.97f, false, new Color(51, 71, 157)); ChannelTabs.OnSelectionChanged += onChannelTabChanged; ChannelTabs.AddCheckboxHandler(onCloseBoxClicked); ChannelTabs.AddLabelSelectedHandler(onTabLabelSelected);
        // The first channel joined becomes Channels2[0], the channel closeChannel never removes
        // and falls back to.
        CurrentChannel = joinChannel(StringTable.Lookup(1402550670), true, false);
        ChannelTabs.SelectSilently(CurrentChannel);

        // 6 rows, or 11 when GameBase.ohp is false, so chatHeight() is 140 or 210.
        visibleRows = 6;

        if (!GameBase.ohp)
            visibleRows += 5;

        int xOffset = 0;
        StatusLabel = new TextSprite(string.Empty, 12, new Vector2(3 + xOffset, 465), 0.97f, true, Color.White);
        slidingSprites.Add(StatusLabel);
        OverlayGroup.Add(StatusLabel);
        StatusLabel.Opacity = 0;
        StatusLabel.SetText(StringTable.Lookup(1402550659));

        // The width difference between the two texts gives the spacing measure used for
        // spacingSteps.
        float widthBefore = StatusLabel.MeasureText().X;
        StatusLabel.SetText(StringTable.Lookup(1402550714));
        float widthAfter = StatusLabel.MeasureText().X;

        // ceil(10 / width difference), with the difference held at 1 or more: a difference of 3
        // gives ceil(3.33) = 4, and a difference of 0.5 or less gives 10.
        spacingSteps = (int)Math.Ceiling(10d / Math.Max(1f, widthAfter - widthBefore));

        StatusLabel.SetText(string.Empty);

        // The bar's y is the chat's top edge: with 11 rows, 480 - 210 = 270.
        headerBar = new Sprite(GameBase.WhitePixel, new Vector2(0, 480 - chatHeight()), 0.961f, true, new Color(200, 200, 200, 50)); slidingSprites.Add(headerBar); headerBar.Size = new Vector2(GameBase.Window.Width, 22); OverlayGroup.Add(headerBar);
        headerBar.Opacity = 0;

        setUpChat();

        Divider = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(11 + xOffset, 466), 0.974f, true, Color.White, null); slidingSprites.Add(Divider); Divider.Size = new Vector2(2, 18); Divider.Opacity = 0; OverlayGroup.Add(Divider);
        loginBar = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(0, 320), 0.974f, true, new Color(255, 255, 255, 210), null); slidingSprites.Add(loginBar); loginBar.Size = new Vector2(0, 32); OverlayGroup.Add(loginBar);
        // The size is the screen width by chatHeight(), scaled by 1.6.
        chatBackground = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(0, 480 - chatHeight()), 0.96f, true, new Color(26, 29, 36, 245), null); slidingSprites.Add(chatBackground); chatBackground.Opacity = 0; chatBackground.IsClickable = true; chatBackground.Size = new Vector2(GameBase.Window.GetWidth(), chatHeight()) * 1.6f;
        OverlayGroup.Add(chatBackground);

        // Bounds are recomputed from userListBounds() on every Update, so they follow changes in
        // window width and chat height.
        userScroller = new SlidingPanel(userListBounds(), Vector2.Zero, true, 0, MatrixElement.Vertical);
        // Scrolling the user list only flags a rebuild for the next Update.
        userScroller.SetOnScrolled(onUserScrollerRefresh);
        userScroller.FrontBuffer.IsTransparent = true;
        userScroller.WheelSpeed = 0.36f;
        userScroller.BottomMargin.Y = 1;
        userScroller.ScrollToBottom();

        // A horizontal strip for the channel row, sized by channelListBounds() and reset on every
        // Update.
        channelScroller = new SlidingPanel(channelListBounds(), Vector2.Zero, true, 0, MatrixElement.Horizontal);
        channelScroller.FrontBuffer.IsTransparent = true;
        channelScroller.WheelSpeed = 0.36f;
        channelScroller.BottomMargin.Y = 1;
        channelScroller.ScrollToBottom();

        // This thin bar sits at 80% of the screen width. Its height is chatHeight() * 1.5 - 30.
        Sprite sa = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(GameBase.Window.GetWidth() * 0.8f + 5, 480 - chatHeight() + 13.5f), 0.974f, true, new Color(130, 130, 130, 100), null); sa.Size = new Vector2(5, chatHeight() * 1.5f - 30); sa.Opacity = 0; OverlayGroup.Add(sa);
        // sa lives only in OverlayGroup and slidingSprites, so it slides with the chat. With an
        // 800-wide window and 11 rows it sits at x 645 and is 285 high.
        slidingSprites.Add(sa);

        dimOverlay = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(0, 0), 0.95f, true, new Color(0, 0, 0, 210), StringTable.Lookup(1402550315)); dimOverlay.Opacity = 0; OverlayGroup.Add(dimOverlay); dimOverlay.Variant = 12; dimOverlay.IsClickable = true; dimOverlay.Size = new Vector2(GameBase.Window.GetWidth(), 320) * 1.6f;

        // White to Pink over 0 to 100; discussionToggle and warningsToggle share this instance,
        // while the later toggles get their own because hover is reassigned.
        Transformation hover = new Transformation(Color.White, Color.Pink, 0, 100);

        discussionToggle = new Sprite(TextureLoader.Load(StringTable.Lookup(1402550703), SkinSource.Fenvivik, null), SpriteType.Toolbar, Anchor.Centre, Origin2.Default, new Vector2(30, 474), 0.98f, true, Color.White, null);
        discussionToggle.Opacity = 0;
        discussionToggle.HoverEffect = hover;
        discussionToggle.Variant = 14;
        discussionToggle.HoverText = LocalisationManager.GetString(FenvivikString.ButtonBeatmapDiscusser);
        discussionToggle.IsClickable = true;
        discussionToggle.AddClickHandler(onButtonClicked);
        discussionToggle.AddHoverHandler(onDiscussionToggleHover);
        OverlayGroup.Add(discussionToggle);

        // The colour is chosen once here, from the mode at construction time.
        warningsToggle = new Sprite(TextureLoader.Load(StringTable.Lookup(1402550620), SkinSource.Fenvivik, null), SpriteType.Toolbar, Anchor.Centre, Origin2.Default, new Vector2(90, 474), 0.98f, true, GetControlMode() == ControlMode.Playing ? Color.White : Color.Gray, null);
        warningsToggle.Opacity = 0;
        warningsToggle.HoverEffect = hover;
        warningsToggle.Variant = 12;
        warningsToggle.HoverText = LocalisationManager.GetString(FenvivikString.ButtonToggleWarnings);
        warningsToggle.IsClickable = true;
        warningsToggle.AddClickHandler(onButtonClicked);
        warningsToggle.AddHoverHandler(onWarningsToggleHover);
        OverlayGroup.Add(warningsToggle);

        hover = new Transformation(ConfigBindings.EnableCompactMode ? Color.White : Color.Gray, ConfigBindings.EnableCompactMode ? Color.White : Color.Pink, 0, 100);
        // Texture and colours are chosen from EnableCompactMode when the sprite is built.
        compactToggle = new Sprite(TextureLoader.Load(ConfigBindings.EnableCompactMode ? StringTable.Lookup(1402550642) : StringTable.Lookup(1402550599), SkinSource.Fenvivik, null), SpriteType.Toolbar, Anchor.Centre, Origin2.Default, new Vector2(210, 474), 0.98f, true, ConfigBindings.EnableCompactMode ? Color.White : Color.Gray, null);
        slidingSprites.Add(compactToggle);
        compactToggle.Opacity = 0;
        compactToggle.HoverEffect = hover;
        compactToggle.HoverText = LocalisationManager.GetString(FenvivikString.ButtonPM);
        compactToggle.Variant = 12;
        compactToggle.IsClickable = true;
        compactToggle.AddClickHandler(onButtonClicked);
        compactToggle.AddHoverHandler(onCompactToggleHover);
        OverlayGroup.Add(compactToggle);

        hover = new Transformation(ConfigBindings.EnableBackgroundDim ? Color.White : Color.Gray, ConfigBindings.EnableBackgroundDim ? Color.White : Color.Pink, 0, 100);
        dimToggle = new Sprite(TextureLoader.Load(ConfigBindings.EnableBackgroundDim ? StringTable.Lookup(1402550533) : StringTable.Lookup(1402550556), SkinSource.Fenvivik, null), SpriteType.Toolbar, Anchor.Centre, Origin2.Default, new Vector2(150, 474), 0.98f, true, ConfigBindings.EnableBackgroundDim ? Color.White : Color.Gray, null);
        slidingSprites.Add(dimToggle);
        dimToggle.Opacity = 0;
        dimToggle.HoverEffect = hover;
        dimToggle.Variant = 12;
        dimToggle.HoverText = LocalisationManager.GetString(FenvivikString.ButtonLocalSE);
        dimToggle.IsClickable = true;
        dimToggle.AddClickHandler(onButtonClicked);
        dimToggle.AddHoverHandler(onDimToggleHover);
        OverlayGroup.Add(dimToggle);

        // Each sliding sprite's Velocity is set to its Offset plus 80 down, the same closed
        // position setMode moves it to.
        foreach (Sprite s in slidingSprites)
            s.Velocity = s.Offset + new Vector2(0, 80);

        serverLabel = new TextSprite(StringTable.Lookup(1402495784) + PelmerelHelper.CurrentServer.ServerName, 30, new Vector2(0, 0), 0.955f, true, new Color(255, 255, 255, 255));
        serverLabel.Parent = StringTable.Lookup(1402550315);
        serverLabel.Opacity = 0;
        serverLabel.Variant = 12;
        OverlayGroup.Add(serverLabel);

        // serverLabel is assigned a second time, so the field keeps this subtitle label; the first
        // label stays only in OverlayGroup.
        serverLabel = new TextSprite(LocalisationManager.GetString(FenvivikString.BanchoMenuSubtitle), 16, new Vector2(4, 26), 0.955f, true, new Color(255, 255, 255, 255));
        serverLabel.Parent = StringTable.Lookup(1402550315);
        serverLabel.Opacity = 0;
        serverLabel.Variant = 12;
        OverlayGroup.Add(serverLabel);


        FooterLabel = new TextSprite(string.Empty, 12, footerPosition, 0.975f, true, Color.White);
        FooterLabel.maxSize = new Vector2(GameBase.Window.GetWidth(), 13.5f);
        // This Parent is not the one chatSprites looks for, so chatSprites includes the footer by
        // identity instead.
        FooterLabel.Parent = StringTable.Lookup(1402550573);
        FooterLabel.Alignment = DrawLayer.Foreground;
        FooterLabel.SetBackgroundColour(Color.Black);
        FooterLabel.Opacity = 0;
        OverlayGroup.Add(FooterLabel);


        textInput = new TextInputOverlay(OverlayGroup, new Vector2(2, 466), InputState.imeTextBox)
        {
            IsInteractive = false
        };
        // onWindowResized runs once now to set the starting state, then is registered with GameBase.olq so it
        // runs again later.
        onWindowResized();
        GameBase.AddResizeHandler(onWindowResized);

        // Set last, so any setMode call made while the sprites were still being built returned
        // early.
        IsLoaded = true;
    }

    public override void Update()
    {
        // Chat is hidden when isChatAllowed fails: mode Chat during unpaused play in Play mode
        // gives false and closes it, while mode None always passes.
        if (!isChatAllowed(GetControlMode()))
        {
            hideChat();
        }

        // Queued work runs first, so the message, user and footer steps below see its effects in
        // the same frame.
        runPendingActions();
        updateMessages();

        // In WorldMap sort order the message scroller is not updated; the feedback overlay is
        // updated instead.
        if (ConfigBindings.UserSortOrder.Value != fenvivik.Online.Social.UserSortMode.WorldMap)
            messageScroller.Update();
        else
            feedbackOverlay.Update();

        updateUserList();
        updateFooter();

        // Each scroller runs Update before SetArea, so new bounds take effect on the next frame.
        channelScroller.Update();
        channelScroller.SetArea(channelListBounds());
        // Scroller alpha follows chatBackground, so the scrolled areas fade together with the
        // background that setMode fades.
        channelScroller.SetAlpha(chatBackground.Opacity);

        userScroller.Update();
        userScroller.SetArea(userListBounds());
        userScroller.SetAlpha(chatBackground.Opacity);

        keepChatFocus();

        if (IsDialogOpen())
        {
            // Tabs are rebuilt only when more than 400 units of GameBase.Time have passed since
            // lastTabRefreshTime. This keeps the rebuild from running every frame.
            if (GameBase.Time - lastTabRefreshTime > 400)
            {
                updateChannelTabs();
                ChannelTabs.RefreshSelection();
            }

            // Runs on every frame while the chat is open, even between tab rebuilds.
            syncSelectedTab();
        }

        // Runs in every mode, so the backdrop keeps fading out after the chat closes.
        updateDimOverlay();

        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        userScroller.Dispose();
        messageScroller.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// updateUserList uses this as a filter; with several subscribers, invoking a multicast
    /// delegate returns only the last one's result, so that subscriber decides.
    /// </summary>
    internal static event UserMatcher UserChanged;
    /// <summary>
    /// Channels joined while in a match, other than Channels2[0]; Reset closes them.
    /// </summary>
    private static readonly List<ChatChannel> matchChannels = new List<ChatChannel>();
    private static readonly List<Sprite> messageSprites = new List<Sprite>();
    /// <summary>
    /// How many messages of CurrentChannel are already lines in the message area; 0 makes
    /// updateMessages clear the lines and rebuild from the first message.
    /// </summary>
    private static int shownMessageCount;
    /// <summary>
    /// The y of the next line: the sum of LineHeight + 2 over the lines built so far.
    /// </summary>
    private static float messageHeight;
    private static TextBox2 chatInput;

    /// <summary>
    /// Chat packets: joined channels, listed channels and messages.
    /// </summary>
    private static void onPacket(RequestType type, SerializationReader reader)
    {
        switch (type)
        {
            case RequestType.Server_ChannelJoinSuccess:
                // joinChannel returns the existing channel when the name is already joined, so a
                // repeated success packet adds nothing.
                ChatChannel joined = joinChannel(reader.ReadString(), false, false);
                // IndexOf > 0 excludes both the first channel (0) and a channel not in the list
                // (-1).
                if (GameBase.OnlineStatus == OnlineState.InMatch && Channels2.IndexOf(joined) > 0 && !matchChannels.Contains(joined))
                    matchChannels.Add(joined);
                break;
            case RequestType.Server_ChannelAvailable:
                bChannel available = new bChannel(reader);
                // Listed names are kept once each; repeats are ignored.
                if (!ChannelNames.Contains(available.Name))
                    ChannelNames.Add(available.Name);
                break;
            case RequestType.Server_ChannelRevoked:
                string revoked = reader.ReadString();
                // Find gives null for a name not joined, and closeChannel returns on null;
                // tellServer is false because the server ended the membership.
                closeChannel(Channels2.Find(c => c.Name == revoked), false);
                break;
            case RequestType.Server_SendMessage:
                // The fields are read in packet order (sender, id, target, content); reading them
                // in any other order would mix them up.
                string sender = reader.ReadString();
                int senderId = reader.ReadInt32();
                string target = reader.ReadString();
                string content = reader.ReadString();
                // return leaves onPacket entirely, which here has the same effect as break.
                if (mutedUsers.Contains(sender))
                    return;
                // A message to the user opens a private channel named after its sender.
                bool isPrivate = target == GameBase.User.GetUsername();
                // When the target is the user's own name and the sender is "Ann", the message goes
                // to a private channel named "Ann"; otherwise it goes to the channel named by
                // target, which is joined first if needed.
                ChatChannel channel = Channels2.Find(c => c.Name == (isPrivate ? sender : target)) ?? joinChannel(isPrivate ? sender : target, false, isPrivate);
                // A senderId of 0 or less gives no stats object; the user's own messages get a
                // different colour from everyone else's.
                addMessage(channel, new ChatMessage(senderId > 0 ? BanchoSession.GetUserStats(senderId, true) : null, sender, content, senderId == GameBase.User.UserId ? Color.YellowGreen : Color.LightBlue));
                break;
        }
    }

    private static void addMessage(ChatChannel channel, ChatMessage message)
    {
        // Content is replaced by the link formatter's text, so stored messages hold the formatted
        // version.
        message.Links = new LinkFormatterResult(message.Content);
        message.Content = message.Links.Text;
        // updateMessages reads members under the same lock, so a line is never built from a list
        // that is being changed.
        lock (channel.members)
            channel.members.Add(message);
        lastMessage = message;
        // The match is case-insensitive and counted per word, so highlight words "red" and "blue"
        // give two notifications for "Red and blue", and none while the chat is open.
        foreach (string word in highlightWords)
            if (word.Length > 0 && message.Content.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 && !IsDialogOpen())
                NotificationHub.Show(message.Sender + StringTable.Lookup(1402489564) + message.Content);
    }

    /// <summary>
    /// Joins (or returns) the channel of the name; select makes it the channel shown.
    /// </summary>
    private static ChatChannel joinChannel(string name, bool select, bool isPrivate)
    {
        // Names are compared with ==, an exact ordinal match, so "Lobby" and "lobby" are separate
        // channels.
        ChatChannel channel = Channels2.Find(c => c.Name == name);
        if (channel == null)
        {
            channel = new ChatChannel(name, isPrivate);
            Channels2.Add(channel);
            // Private channels never send a join request; a public one joined while the session is
            // not ready is joined later by onConnectionChanged.
            if (!isPrivate && BanchoSession.IsReady)
                BanchoSession.Queue(new Request(RequestType.Client_ChannelJoin, name));
            if (!knownChannelNames.Contains(name))
                knownChannelNames.Add(name);
            // ChannelTabs can be null when this runs before the constructor creates it;
            // updateChannelTabs later adds a tab for any channel that lacks one.
            ChannelTabs?.AddOption(name, channel, false);
            needsRefresh = true;
        }
        // This also selects an existing channel, which is how closeChannel and OpenPrivate switch
        // the shown channel.
        if (select && ChannelTabs != null)
            ChannelTabs.SetSelected(channel, true, false);
        return channel;
    }

    private static void closeChannel(ChatChannel channel, bool tellServer)
    {
        // Channels2[0] is never closed, and a null channel is ignored.
        if (channel == null || Channels2.IndexOf(channel) == 0)
            return;
        Channels2.Remove(channel);
        matchChannels.Remove(channel);
        // The server is told only when asked and only about public channels while the session is
        // ready.
        if (tellServer && !channel.isPrivate && BanchoSession.IsReady)
            BanchoSession.Queue(new Request(RequestType.Client_ChannelLeave, channel.Name));
        // The tab label and every sprite it owns leave the overlay.
        TruncatedLabel tab = ChannelTabs?.Labels.Find(l => l.Target == channel);
        if (tab != null)
        {
            ChannelTabs.Labels.Remove(tab);
            foreach (Sprite sprite in tab.children)
                OverlayGroup.Remove(sprite);
        }
        // Closing the shown channel switches to Channels2[0]; joinChannel finds it already joined
        // and only selects its tab.
        if (CurrentChannel == channel)
            joinChannel(Channels2[0].Name, true, false);
    }

    /// <summary>
    /// Leaving a match closes the channels joined for it.
    /// </summary>
    internal static void Reset()
    {
        // The loop walks a copy, because closeChannel removes each channel from matchChannels, and
        // changing a List during foreach throws InvalidOperationException.
        foreach (ChatChannel channel in matchChannels.ToArray())
            closeChannel(channel, true);
        matchChannels.Clear();
    }

    /// <summary>
    /// Opens or selects a private channel; no join request is sent for it.
    /// </summary>
    internal static void OpenPrivate(string name) => joinChannel(name, true, true);

    /// <summary>
    /// Chat goes to None, and None or Playing goes to Chat.
    /// </summary>
    internal static void Toggle() => setMode(currentMode == ControlMode.Chat ? ControlMode.None : ControlMode.Chat);

    private static void setMode(ControlMode mode)
    {
        // Asking for the current mode, or any mode before the constructor finishes, changes
        // nothing.
        if (mode == currentMode || !IsLoaded)
            return;
        lastMode = currentMode;
        currentMode = mode;
        // Chat and Playing both show the overlay at opacity 1; only None hides it.
        float opacity = mode == ControlMode.None ? 0f : 1f;
        foreach (Sprite sprite in chatSprites())
            sprite.FadeTo(opacity, 200);
        // The sliding sprites rise to their places as the chat opens and sink 80 units as it closes.
        foreach (Sprite sprite in slidingSprites)
            sprite.MoveTo(sprite.Offset + new Vector2(0, 80 * (1 - opacity)), 200, EasingType.Out);
        // Only Chat mode gives the input box focus.
        chatInput.SetFocus(mode == ControlMode.Chat);
        // Triggers a user-list rebuild on the next Update, since the row opacity there depends on
        // currentMode.
        needsRefresh = true;
    }

    /// <summary>
    /// The chat's scrolled areas (channels, users, messages) draw over the overlay while it shows.
    /// </summary>
    internal static void DrawScrollers()
    {
        // Nothing is drawn before loading or while the mode is None.
        if (!IsLoaded || currentMode == ControlMode.None)
            return;
        channelScroller.Draw();
        userScroller.Draw();
        messageScroller.Draw();
    }

    /// <summary>
    /// A lazy iterator: sprites are produced as the caller walks them.
    /// </summary>
    private static IEnumerable<Sprite> chatSprites()
    {
        // OverlayGroup.Items is copied first, so the group can change while the caller is still
        // walking the results.
        foreach (Drawable2 d in OverlayGroup.Items.ToArray())
            if (d is Sprite sprite && (slidingSprites.Contains(sprite) || Equals(sprite.Parent, StringTable.Lookup(1402550315)) || sprite == discussionToggle || sprite == warningsToggle || sprite == FooterLabel))
                yield return sprite;
        foreach (Sprite sprite in ChannelTabs.Sprites)
            yield return sprite;
        foreach (Sprite sprite in chatInput.Children)
            yield return sprite;
    }

    internal static ControlMode GetControlMode() => currentMode;

    /// <summary>
    /// True while the chat is open over the screen.
    /// </summary>
    internal static bool IsDialogOpen() => currentMode != ControlMode.None;

    /// <summary>
    /// The chat's height at the bottom of the screen, from its number of rows.
    /// </summary>
    private static float chatHeight() => visibleRows * 14f + 56f;

    /// <summary>
    /// Puts the message area in the chat's part of the screen.
    /// </summary>
    private void setUpChat()
    {
        // The message area is sized before any message arrives; everything after this hooks input
        // and session events, so packets reach onPacket only from here on.
        layoutMessages();
        // The input box spans 80% of the window minus 20: with an 800-wide window, 620.
        chatInput = new TextBox2(string.Empty, 12, new Vector2(16, 466), GameBase.Window.GetWidth() * 0.8f - 20, 0.98f, false);
        chatInput.IsOpen = true;
        foreach (Sprite sprite in chatInput.Children)
            sprite.Opacity = 0;
        OverlayGroup.Add(chatInput.Children);
        // onKey sees keys before other handlers and claims them by returning true.
        KeyboardHandler.AddFilter(onKey);
        BanchoSession.PacketReceived += onPacket;
        BanchoSession.AddConnectionHandler(onConnectionChanged);
    }

    /// <summary>
    /// F9 opens and closes the chat; Enter in the open chat sends what was typed.
    /// </summary>
    private static bool onKey(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // && binds tighter than ||, so this matches F9 in any mode, or Escape only while in Chat.
        if (key == Microsoft.Xna.Framework.Input.Keys.F9 || key == Microsoft.Xna.Framework.Input.Keys.Escape && currentMode == ControlMode.Chat)
        {
            // Escape always closes. F9 closes Chat and opens Chat from None or Playing.
            setMode(key == Microsoft.Xna.Framework.Input.Keys.Escape ? ControlMode.None : currentMode == ControlMode.Chat ? ControlMode.None : ControlMode.Chat);
            return true;
        }
        // Any other key, a closed chat or an empty input returns false, so the key passes on.
        if (key != Microsoft.Xna.Framework.Input.Keys.Enter || currentMode != ControlMode.Chat || string.IsNullOrEmpty(chatInput.Text))
            return false;
        string text = chatInput.Text;
        // The input is cleared before the session check, so the text is dropped when it cannot be
        // sent.
        chatInput.SetText(string.Empty);
        if (BanchoSession.IsReady && CurrentChannel != null)
        {
            BanchoSession.Queue(new Request(RequestType.Client_SendMessage, Request.Serialize(w => { w.Write(CurrentChannel.Name); w.Write(text); })));
            // Only private channels get the local copy; nothing is added here for other channels.
            if (CurrentChannel.isPrivate)
                addMessage(CurrentChannel, new ChatMessage(GameBase.User, GameBase.User.GetDisplayName(), text, Color.YellowGreen));
        }
        return true;
    }

    /// <summary>
    /// A new session joins the open channels again.
    /// </summary>
    private static void onConnectionChanged()
    {
        if (!BanchoSession.IsReady)
            return;
        // Private channels are skipped, matching joinChannel, which never sends a join request for
        // them.
        foreach (ChatChannel channel in Channels2)
            if (!channel.isPrivate)
                BanchoSession.Queue(new Request(RequestType.Client_ChannelJoin, channel.Name));
    }

    /// <summary>
    /// A scroll that stops at the end keeps following new messages.
    /// </summary>
    private void onMessageScrollStopped() => scrolledToBottom = messageScroller.ScrollOffset.Y >= messageScroller.ScrollLimit - 1;

    private void onSortTabChanged(object sender, EventArgs e)
    {
        // Target holds the number given to AddOption, for example 4 for the Multiplayer tab.
        ConfigBindings.UserSortOrder.Value = (UserSortMode)(int)((TruncatedLabel)sender).Target;
        needsRefresh = true;
    }

    private void onFilterChanged(object sender, EventArgs e)
    {
        // The selected option's tag becomes the saved filter.
        ConfigBindings.UserFilter.Value = (UserFilterType)filterSection.Tag;
        needsRefresh = true;
    }

    /// <summary>
    /// The checkbox only sets worldMapShown.
    /// </summary>
    private void onChannelSettingsToggled(object sender, bool value) => worldMapShown = value;

    /// <summary>
    /// The chat's buttons: the status icons pick the status, the toggles switch their setting.
    /// </summary>
    private void onButtonClicked(object sender, EventArgs e)
    {
        // The toggles are tested first; they have Variant 12 or 14, as does dimOverlay, so only
        // the status icons (Variant 0 to 3) reach the status branch. warningsToggle switches
        // between Playing and Chat.
        if (sender == compactToggle)
            ConfigBindings.EnableCompactMode.Value = !ConfigBindings.EnableCompactMode.Value;
        else if (sender == dimToggle)
            ConfigBindings.EnableBackgroundDim.Value = !ConfigBindings.EnableBackgroundDim.Value;
        else if (sender == warningsToggle)
            setMode(currentMode == ControlMode.Playing ? ControlMode.Chat : ControlMode.Playing);
        else if (sender == discussionToggle)
            Toggle();
        else if (sender is Sprite icon && icon.Variant >= 0 && icon.Variant < 4)
            BanchoSession.UpdateStatus((fenvivik_common.bStatus)icon.Variant, true);
        else if (sender == dimOverlay)
            setMode(ControlMode.None);
    }

    private static void showHint(object sender)
    {
        // The status label keeps the last hint shown; nothing here clears it.
        if (sender is Sprite sprite && !string.IsNullOrEmpty(sprite.HoverText))
            StatusLabel.SetText(sprite.HoverText);
    }

    private void onStatusIconHover(object sender, EventArgs e) => showHint(sender);

    private void onDiscussionToggleHover(object sender, EventArgs e) => showHint(sender);

    private void onWarningsToggleHover(object sender, EventArgs e) => showHint(sender);

    private void onCompactToggleHover(object sender, EventArgs e) => showHint(sender);

    private void onDimToggleHover(object sender, EventArgs e) => showHint(sender);

    /// <summary>
    /// Hovering a sender's name shows who it is.
    /// </summary>
    internal static void OnSenderHover(object sender, EventArgs e)
    {
        // Only sprites whose Parent is a LobbyMatchData get stats text: rank, accuracy and play
        // count, in that order.
        if (sender is Sprite sprite && sprite.Parent is LobbyMatchData user)
            sprite.HoverText = string.Format(LocalisationManager.GetString(FenvivikString.MpSetup_PlayerStats), user.Rank, user.Accuracy, user.PlayCount);
    }

    private void onHighlightFocusChanged(TextBox2 sender, bool focused)
    {
        // Splits on spaces and drops empty entries, so "red  blue" gives red and blue; null text
        // gives an empty list.
        highlightWords.Clear();
        highlightWords.AddRange((sender.Text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
    }

    private void configureHighlightSprite(Sprite sprite)
    {
        // Hidden, with the parent that chatSprites looks for, so these sprites fade with the chat.
        sprite.Opacity = 0;
        sprite.Parent = StringTable.Lookup(1402550315);
    }

    private void onChannelTabChanged(object sender, EventArgs e)
    {
        if (sender is TruncatedLabel label && label.Target is ChatChannel channel)
        {
            CurrentChannel = channel;
            // Resetting the count makes updateMessages clear the lines and rebuild them from the
            // new channel's first message.
            shownMessageCount = 0;
        }
    }

    /// <summary>
    /// The row's close box closes the channel shown.
    /// </summary>
    private void onCloseBoxClicked(object sender, EventArgs e) => closeChannel(CurrentChannel, true);

    /// <summary>
    /// Selecting a tab label opens the chat.
    /// </summary>
    private void onTabLabelSelected(object sender, EventArgs e) => setMode(ControlMode.Chat);

    private void hideChat() => setMode(ControlMode.None);

    /// <summary>
    /// Whether the chat may show in the current screen: not during unpaused play.
    /// </summary>
    private bool isChatAllowed(ControlMode mode) => mode == ControlMode.None || GameBase.Mode != FenvivikModes.Play || Player.IsPaused || !Player.IsPlaying;

    /// <summary>
    /// With an 800-wide window and 11 rows: x 652, y 292, width 146, height 186, the column to the
    /// right of the 80% mark.
    /// </summary>
    private fenvivik.Graphics.Primitives.RectangleF userListBounds() => new fenvivik.Graphics.Primitives.RectangleF(GameBase.Window.GetWidth() * 0.8f + 12, 480 - chatHeight() + 22, GameBase.Window.GetWidth() * 0.2f - 14, chatHeight() - 24);

    /// <summary>
    /// A 14-high strip just above the chat's top edge, from x 46 to 4 units short of the right
    /// edge.
    /// </summary>
    private fenvivik.Graphics.Primitives.RectangleF channelListBounds() => new fenvivik.Graphics.Primitives.RectangleF(46, 480 - chatHeight() - 14, GameBase.Window.GetWidth() - 50, 14);

    private void onUserScrollerRefresh() => needsRefresh = true;

    private void onWindowResized()
    {
        // The user and channel scrollers are not resized here; Update resets their bounds on every
        // frame.
        chatBackground.Size = new Vector2(GameBase.Window.GetWidth(), chatHeight()) * 1.6f;
        headerBar.Size = new Vector2(GameBase.Window.Width, 22);
        dimOverlay.Size = new Vector2(GameBase.Window.GetWidth(), 320) * 1.6f;
        layoutMessages();
    }

    /// <summary>
    /// With an 800-wide window and 11 rows: x 10, y 292, width 630, height 170.
    /// </summary>
    private void layoutMessages() => messageScroller.SetArea(new fenvivik.Graphics.Primitives.RectangleF(10, 480 - chatHeight() + 22, GameBase.Window.GetWidth() * 0.8f - 10, chatHeight() - 40));

    private void runPendingActions()
    {
        while (pendingActions.Count > 0)
            pendingActions.Dequeue()();
    }

    /// <summary>
    /// New messages of the shown channel become lines of the message area.
    /// </summary>
    private void updateMessages()
    {
        if (CurrentChannel == null)
            return;
        // Runs only after a channel switch has reset the count; the old lines are removed before
        // the rebuild.
        if (shownMessageCount == 0 && messageSprites.Count > 0)
        {
            messageSprites.ForEach(messageScroller.FrontBuffer.Remove);
            messageSprites.Clear();
            messageHeight = 0;
        }
        // The same lock as addMessage, which may add messages at any time.
        lock (CurrentChannel.members)
        {
            // Starts from the first message not yet shown, so each Update builds only new lines.
            for (; shownMessageCount < CurrentChannel.members.Count; shownMessageCount++)
            {
                ChatMessage message = CurrentChannel.members[shownMessageCount];
                LinkedText line = new LinkedText(new Vector2(0, messageHeight), 0.97f, 12, message.MaxWidth, message, UserFilter);
                messageSprites.AddRange(line.sprites);
                messageScroller.FrontBuffer.Add(line.sprites);
                // Two messages with LineHeight 12 are placed at y 0 and y 14, leaving
                // messageHeight at 28.
                messageHeight += message.LineHeight + 2;
            }
        }
        // The content size is reset every Update, so the scroll range follows new lines and window
        // width.
        messageScroller.SetContentSize(new Vector2(GameBase.Window.GetWidth() * 0.8f, messageHeight));
        // && binds tighter than ||: scroll when following the end, or when the latest message came
        // from the user.
        if (scrolledToBottom || lastMessage != null && lastMessage.Author == GameBase.User)
            messageScroller.ScrollToBottom();
    }

    /// <summary>
    /// The user list: who is online, filtered by the chosen filter and the listeners.
    /// </summary>
    private void updateUserList()
    {
        // The open list also follows users coming and going, every two seconds.
        if (!needsRefresh && (currentMode == ControlMode.None || GameBase.Time - refreshCounter < 2000))
            return;
        // Clears the flag and stamps the time, so the next timed rebuild comes 2000 later.
        needsRefresh = false;
        refreshCounter = GameBase.Time;
        // The list is copied under the session's lock, so filtering and sorting happen on a
        // private copy.
        lock (BanchoSession.Users)
            matches = new List<LobbyMatchData>(BanchoSession.Users);
        UserFilterType filter = ConfigBindings.UserFilter.Value;
        // Friends keeps friends, Country keeps users in the user's own location, and All and Near
        // filter nothing here; UserChanged, when set, can drop any user.
        filteredMatches = matches.FindAll(u => (filter != UserFilterType.Friends || u.friend) && (filter != UserFilterType.Country || u.location == GameBase.User.location) && (UserChanged == null || UserChanged(u.Name, u.UserId, null)));
        switch (ConfigBindings.UserSortOrder.Value)
        {
            case UserSortMode.Rank:
                // Rank 0 counts as int.MaxValue and sorts last: ranks 5, 0, 2 become 2, 5, 0.
                filteredMatches.Sort((a, b) => (a.Rank == 0 ? int.MaxValue : a.Rank).CompareTo(b.Rank == 0 ? int.MaxValue : b.Rank));
                break;
            case UserSortMode.Location:
                filteredMatches.Sort((a, b) => string.Compare(a.location, b.location, StringComparison.Ordinal));
                break;
            default:
                filteredMatches.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                break;
        }
        // The rows are rebuilt from scratch each time, 13 units apart; 40 users give a content
        // height of 520.
        userSprites.Reset(false);
        for (int i = 0; i < filteredMatches.Count; i++)
            userSprites.Add(new TextSprite(filteredMatches[i].GetDisplayName(), 11, new Vector2(0, i * 13), 0.98f, true, Color.White) { Opacity = currentMode == ControlMode.None ? 0f : 1f });
        userScroller.SetContentSize(new Vector2(100, filteredMatches.Count * 13));
        // The user sprite group is added to the scroller once and reused afterwards.
        if (!userScroller.Children.Contains(userSprites))
            userScroller.Add(userSprites);
    }

    /// <summary>
    /// The footer names the channel shown and how many users are online.
    /// </summary>
    private void updateFooter()
    {
        // && binds tighter than ||: the footer is left alone when there is no channel, or when
        // neither the name nor the user count has changed.
        if (CurrentChannel == null || CurrentChannel.Name == lastChannelName && matches.Count == lastChannelCount)
            return;
        lastChannelName = CurrentChannel.Name;
        lastChannelCount = matches.Count;
        FooterLabel.SetText(CurrentChannel.Name + StringTable.Lookup(1402489564) + matches.Count);
    }

    /// <summary>
    /// The chat keeps the keyboard while open.
    /// </summary>
    private void keepChatFocus()
    {
        // Focus is taken back only when no other text input's owner holds it, so other boxes keep
        // the keyboard while in use.
        if (currentMode == ControlMode.Chat && !chatInput.IsFocused && InputState.textInputControls.TrueForAll(c => c.Owner == null || !c.Owner.IsFocused))
            chatInput.SetFocus(true);
    }

    /// <summary>
    /// The tabs follow the open channels.
    /// </summary>
    private void updateChannelTabs()
    {
        // Tabs are only added here; removal happens in closeChannel.
        lastTabRefreshTime = GameBase.Time;
        foreach (ChatChannel channel in Channels2)
            if (ChannelTabs.Labels.Find(l => l.Target == channel) == null)
                ChannelTabs.AddOption(channel.Name, channel, false);
    }

    private void syncSelectedTab()
    {
        // Reselects when the selected tab belongs to another channel or no tab is selected,
        // because a null Target then differs from CurrentChannel.
        if (CurrentChannel != null && ChannelTabs.Labels.Find(l => l.isSelected)?.Target != CurrentChannel)
            ChannelTabs.SelectSilently(CurrentChannel);
    }

    private void updateDimOverlay()
    {
        // Only Chat mode with dimming enabled fades in; Playing and None fade out, with opacity
        // held between 0 and 1.
        dimOverlay.Opacity = currentMode == ControlMode.Chat && (bool)ConfigBindings.EnableBackgroundDim ? Math.Min(1f, dimOverlay.Opacity + fadeStep * 5) : Math.Max(0f, dimOverlay.Opacity - fadeStep * 5);
    }
}
