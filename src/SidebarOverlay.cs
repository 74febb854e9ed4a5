/*
 * Draws a settings sidebar that slides in from the left edge: a 40-wide strip of section tabs, a
 * 274-wide scrolling column of option rows under a search box, and a dark backdrop.
 * InitializeOptions builds one row per setting, InitializeMenu adds a tab per section label, and
 * RebuildMenu, run from Draw whenever renderMenu is set, stacks the rows that match the search
 * text. Open and Close flip isOpen, and Update eases width and alpha toward that state, clips the
 * panels to the width, tracks the hovered row and closes after idling. Changed settings are saved
 * on close.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik_common.Helpers;
using fenvivik_common.Updater;
using RectangleF = fenvivik.Graphics.Primitives.RectangleF;

internal sealed partial class SidebarOverlay : fenvivik.Framework.DrawableGameComponent
{
    /// <summary>
    /// Holds the option rows; its FrontBuffer becomes mainLayer and its mask follows the animated
    /// width.
    /// </summary>
    private SlidingPanel mainPanel;

    /// <summary>
    /// The 40-wide tab strip at the left edge; its FrontBuffer becomes sideLayer.
    /// </summary>
    private SlidingPanel sidePanel;
    private SpriteManager2 mainLayer;
    private SpriteManager2 menuLayer;
    private SpriteManager2 backgroundLayer;
    private SpriteManager2 sideLayer;
    private Sprite backgroundSprite;
    private Sprite sideBackgroundSprite;
    private BannerHeader header;
    private LocalisedLabel titleLabel;
    private BindableSettingRow firstSettingRow;
    private ToggleOption firstToggle;
    private ToggleOption secondToggle;
    private ToggleOption thirdToggle;
    private ToggleOption fourthToggle;
    private ToggleOption fifthToggle;
    private Array toggleValues;
    private ToggleOption sixthToggle;
    private List<DisposableNode> optionNodes = new List<DisposableNode>();
    private BindableSettingRow secondSettingRow;
    private BindableSettingRow thirdSettingRow;
    private BindableSettingRow fourthSettingRow;
    /// <summary>
    /// Animated visible width of the main column, eased toward 275 when open and 0 when closed.
    /// </summary>
    private float currentWidth;
    /// <summary>
    /// Animated opacity shared by the panels and layers; at 0 the back button layer takes no
    /// clicks.
    /// </summary>
    private float currentAlpha;
    /// <summary>
    /// The main column's open area: 274 wide starting at x 40.
    /// </summary>
    private Rectangle panelBounds;
    private bool hasInit;
    private BoolDelegate visibilityCheck;
    /// <summary>
    /// Set by every option's change handler; Close saves the config only while it is set.
    /// </summary>
    private bool optionsChanged;
    private bool backgroundInSelect;
    /// <summary>
    /// Asks Draw to rebuild the rows first; set once the options are built and whenever the search
    /// text changes.
    /// </summary>
    private bool renderMenu;

    private bool menuBuilt;
    private List<DisposableNode> extraNodes = new List<DisposableNode>();
    /// <summary>
    /// Width of the tab strip, used in the hover hit test and the wheel's reach.
    /// </summary>
    private float sideWidth = 40f;
    private float menuOffset;
    private LocalisedLabel subtitleLabel;
    private LabelledDropdown firstDropdown;
    private ToggleOption seventhToggle;
    private BeatmapListView beatmapList;
    private Sprite shadowSprite;
    private TextSprite titleText;
    private TextSprite subtitleText;
    private ToggleOption eighthToggle;
    private LabelledTextBox firstTextBox;
    private LabelledTextBox secondTextBox;
    private Sprite hoverHighlight;
    private List<PlayerToolbar> toolbars = new List<PlayerToolbar>();
    private MenuEntry statusEntry;
    private LabelledDropdown secondDropdown;
    private LabelledDropdown thirdDropdown;
    private MenuEntry secondEntry;
    private ToggleOption ninthToggle;
    private MessageButton messageButton;
    public InfoDialog SettingsDialog;
    public InfoDialog SkinDialog;
    private IEnumerable<NamedItem> namedItems;
    /// <summary>
    /// Makes the first Open scroll the rows to the top.
    /// </summary>
    private bool firstShow = true;
    internal SidebarOverlay(fenvivik.Framework.Game c)
        : base(c)
    {
        this.backgroundLayer = new SpriteManager2(true);
        this.sideLayer = new SpriteManager2(true);
        this.menuLayer = new SpriteManager2(true)
        {
            IsTransparent = true,
        };
        // The main panel starts at x 40, beside the tab strip, and moves only through ScrollTo
        // since its own scrolling is off.
        this.mainPanel = new SlidingPanel(new Rectangle(40, 0, GameBase.Window.GetWidth(), GameBase.Window.GetHeight()), Vector2.Zero, true, 0f, MatrixElement.Vertical)
        {
            AllowScroll = false,
            ShowScrollbar = false,
        };
        this.mainPanel.SetMask(true);
        this.panelBounds = new Rectangle(40, 0, 274, GameBase.Window.GetHeight());
        this.sidePanel = new SlidingPanel(new Rectangle(0, 0, 40, GameBase.Window.GetHeight()), Vector2.Zero, true, 0f, MatrixElement.Vertical)
        {
            IsMoving = true,
            ShowScrollbar = false,
        };
        this.sidePanel.SetMask(true);
        // From here, sprites added to mainLayer and sideLayer go straight into the panels.
        this.mainLayer = this.mainPanel.FrontBuffer;
        this.mainLayer.IsLazy = false;
        this.sideLayer = this.sidePanel.FrontBuffer;
        this.sideLayer.IsLazy = false;
        this.backgroundLayer.IsTransparent = true;
    }

    public override void Initialize()
    {
        // Runs once; later calls return at once.
        if (hasInit) return;

        beatmapList = new BeatmapListView(18, new Vector2(0, 100), 20, DrawLayer.Overlay);

        // The search box reports focus changes, which OnListFocusChanged uses to pick up new
        // search text.
        beatmapList.AddChangeHandler(new TextBox2.FocusChangedHandler(OnListFocusChanged));
        beatmapList.SetHideOnComplete(false);

        beatmapList.Children.ForEach(t => t.RemoveCompletedTransforms = true);
        mainLayer.Add(beatmapList.Children);

        // A black band at the top whose opacity Update ties to the scroll offset, shading the
        // title once rows scroll under it.
        shadowSprite = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0.95f, true, new Color((byte)0, (byte)0, (byte)0), null)
        {
            Opacity = 1f,
            Scale = 1.6f,
            Size = new Vector2(274, 130),
            HasShadow = true,
            ShadowOffset = 90,
        };
        mainLayer.Add(shadowSprite);

        BanchoSession.AddStatusHandler(new EventHandler(OnSessionChanged));
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(OnDisplaySettingsChanged);
        GameBase.AddResolutionHandler(new VoidDelegate(OnDisplaySettingsChanged));

        titleText = new TextSprite(string.Empty, 20, new Vector2(0, 40), 1, true, Color.White);
        titleText.SetBold(true);
        titleText.HasShadow = true;
        titleText.ShadowOffset = 90;
        titleText.Origin = Anchor.TopCentre;
        titleText.Field = SpriteType.TopCentre;
        mainLayer.Add(titleText);

        subtitleText = new TextSprite(string.Empty, 14, new Vector2(0, 60), 1, true, SkinResources.PrimaryAccentColor);
        subtitleText.HasShadow = true;
        subtitleText.SetBold(true);
        subtitleText.ShadowOffset = 90;
        subtitleText.Origin = Anchor.TopCentre;
        subtitleText.Field = SpriteType.TopCentre;
        mainLayer.Add(subtitleText);

        InitializeOptions();

        // The 314-wide backdrop covers both the tab strip and the main column; clicking it focuses
        // the search box.
        backgroundSprite = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0.98f, true, new Color((byte)13, (byte)13, (byte)13), null)
        {
            Opacity = 1f,
            Scale = 1.6f,
            IsHidden = true,
            Size = new Vector2(314, GameBase.Window.GetHeight()),
            HasShadow = true,
            IsClickable = true,
        };
        backgroundSprite.AddClickHandler(new EventHandler(OnBackgroundClicked));
        backgroundLayer.Add(backgroundSprite);

        sideBackgroundSprite = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0.951f, true, new Color((byte)8, (byte)8, (byte)8), null)
        {
            Opacity = 1f,
            Scale = 1.6f,
            HasShadow = true,
            Size = new Vector2(140, GameBase.Window.GetHeight())
        };
        sidePanel.BackBuffer.Add(sideBackgroundSprite);

        // Starts with no height; Update grows it under the hovered row.
        hoverHighlight = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0f, true, new Color((byte)8, (byte)8, (byte)8), null)
        {
            Opacity = 1f,
            Scale = 1.6f,
            Size = new Vector2(274, 0),
        };

        mainPanel.BackBuffer.Add(hoverHighlight);

        mainPanel.ResetLayout();
        // Empty mask and clip hide everything until Update sets them from the animated width.
        mainPanel.SetMask(RectangleF.Empty);
        backgroundLayer.SetClipRectangle(RectangleF.Empty);
        // Needs optionNodes from InitializeOptions, since each section label gets a tab, and
        // titleText and subtitleText, which OnSessionChanged fills.
        InitializeMenu();
        menuLayer.Add(new BackOverlay(new EventHandler(OnBackClicked), false, false).Elements);
        mainPanel.ScrollTo(new Vector2(0, 200), 0);
        // Every layer starts at scale 0, so the closed sidebar draws nothing until the animation
        // raises it.
        sidePanel.BackBuffer.Scale = menuLayer.Scale = backgroundLayer.Scale = sideLayer.Scale = mainLayer.Scale = 0;

        base.Initialize();

        hasInit = true;
    }

    #region GameComponent Implementation

    protected override void Dispose(bool c)
    {
        if (header != null)
            header.Dispose();
        mainPanel.Dispose();
        sidePanel.Dispose();
        backgroundLayer.Dispose();
        sideLayer.Dispose();
        menuLayer.Dispose();
        if (beatmapList != null)
            beatmapList.Dispose();
        optionNodes.ForEach(delegate(DisposableNode a) { a.Dispose(); });
        // A new delegate for the same method and target removes the earlier one, since delegate
        // equality compares both.
        BanchoSession.RemoveStatusHandler(new EventHandler(OnSessionChanged));
        GameBase.RemoveResolutionHandler(new VoidDelegate(OnDisplaySettingsChanged));
        base.Dispose(c);

    }

    public override void Draw()
    {
        if (!hasInit)
            return;

        // Several changes within one frame lead to a single rebuild here.
        if (renderMenu)
            RebuildMenu();

        if (header != null)
            header.Draw();

        // Drawn back to front: backdrop, rows, tab strip, then the back button layer.
        backgroundLayer.Draw();

        // A row with an open list (it stops clipping, LabelledDropdown) draws last, over the rows under
        // it, so that its items and not those rows take the clicks.
        SpriteManager2 openRow = mainPanel.Children.Find(row => !row.ClampToBounds);
        if (openRow != null && mainPanel.Children.Remove(openRow))
            mainPanel.Children.Add(openRow);

        mainPanel.Draw();

        sidePanel.Draw();

        menuLayer.Draw();

        base.Draw();
    }

    public override void Update()
    {
        if (!hasInit) return;

        if (header != null)
            header.Update();

        // Scrolled 45 with ShadowOffset 90 the band reaches 0.5, its cap; at 30 it is about 0.33.
        shadowSprite.Opacity = Math.Min(0.5f, mainPanel.ScrollOffset.Y / shadowSprite.ShadowOffset);

        // 275 is one past the column's 274 width.
        float target = ShouldShow() ? (panelBounds.Width + 1) : 0;

        // Frames with a FrameRatio of 4 or more skip the animation, masking, idle close and hover
        // checks; the panel update and wheel handling below still run.
        if (GameBase.FrameRatio < 4)
        {
            // Runs while anything is visible or the width still has to move.
            if (currentWidth > 0 || currentWidth != target)
            {
                float targetAlpha = ShouldShow() ? 1 : 0;

                if (currentWidth != target)
                {
                    // Each frame covers 10% of the remaining distance times FrameRatio: opening
                    // from 0 at ratio 1 gives 27.5, then 52.25, and so on.
                    currentWidth -= (currentWidth - target) * 0.1f * (float)GameBase.FrameRatio;
                    currentAlpha -= (currentAlpha - targetAlpha) * 0.1f * (float)GameBase.FrameRatio;

                    // Closing snaps to zero below 1 instead of only ever approaching it.
                    if (currentWidth < 1) currentWidth = currentAlpha = 0;
                    mainPanel.SetAlpha(currentAlpha);
                    menuLayer.Scale = currentAlpha;
                    sidePanel.SetAlpha(currentAlpha);
                    // The backdrop reaches full scale at a quarter of the alpha, ahead of the
                    // rows.
                    backgroundLayer.Scale = Math.Min(1, currentAlpha * 4);
                    backgroundSprite.Visible = currentAlpha != 0;
                    sideLayer.Scale = Math.Min(1, backgroundInSelect ? 0f : currentAlpha * 4);
                }

                // Rows show only within the current width from x 40; the backdrop's clip adds the
                // 40-wide strip on the left.
                RectangleF mask = new RectangleF(40, 0, (int)currentWidth, GameBase.Window.GetHeight());
                mainPanel.SetMask(mask);
                RectangleF backgroundMask = new RectangleF(0, 0, (int)currentWidth + 40, GameBase.Window.GetHeight());
                backgroundLayer.SetClipRectangle(backgroundMask);

                // Close(false) keeps the search text, unlike closing by Escape, the back button or
                // the gear tab.
                if (GameBase.IdleTime > 30000)
                {
                    Close(false);
                }

                if (GameBase.UpdatePending && !backgroundInSelect)
                {
                    statusEntry.SetText(CommonUpdater.GetStatusString(true));
                }

                bool found = false;

                // Rows hidden by the search carry IsDirty and are never hovered.
                foreach (DisposableNode node in optionNodes)
                {
                    if (!node.Sprite.IsDirty)
                    {
                        // The row's band in client pixels: x from the tab strip to 274, y from 5
                        // above the row's top (Acceleration.Y less its Offset.Y) to 5 below its
                        // bottom, all times the window ratio; a row at 300 with offset 100 and
                        // height 20 at ratio 1.5 spans 292.5 to 337.5.
                        RectangleF optionRectangle = new RectangleF(
                            this.sideWidth * GameBase.Window.GetRatio(),
                            (node.Sprite.Acceleration.Y - node.Sprite.Offset.Y - 5) * GameBase.Window.GetRatio(),
                            (274 - this.sideWidth) * GameBase.Window.GetRatio(),
                            (node.GetSize().Y + 10) * GameBase.Window.GetRatio());

                        if (optionRectangle.Contains(Input2.GetMouseClientPoint()))
                        {
                            // Section labels and path dialogs stop the search without a hover, so
                            // the highlight is cleared below.
                            if (node is LocalisedLabel)
                                break;
                            if (node is InfoDialog)
                                break;

                            found = true;
                            // The backdrop takes the hovered row's colour until ResetHover
                            // restores it.
                            backgroundSprite.Tint = node.GetColour();

                            // Already on this row: no sound and no restart of the animation.
                            if (hoverHighlight.Parent == node)
                                break;
                            TimingHelper.PlaySample(null, StringTable.Lookup(1402524207), 1f, false);

                            hoverHighlight.Parent = node;
                            hoverHighlight.Transformations.Clear();
                            hoverHighlight.FadeIn(100, EasingType.None, 0);
                            hoverHighlight.MoveTo(new Vector2(0, node.Sprite.Acceleration.Y - 5), 140, EasingType.OutQuint);
                            // Grows from its current size to the row's height plus 10 over 140, in
                            // step with the move.
                            hoverHighlight.Transformations.Add(new Transformation(TransformType.VectorScale, hoverHighlight.Size, new Vector2(274, node.GetSize().Y + 10), GameBase.Time, GameBase.Time + 140, EasingType.OutQuint));

                            break;
                        }
                    }
                }

                // Nothing hovered, including the mouse lying outside every row.
                if (!found) ResetHover();
            }
        }

        // Runs every frame, open or closed, as does UpdateScroll.
        mainPanel.Update();
        UpdateScroll();

        base.Update();
    }
    #endregion

    /// <summary>
    /// The release channels offered; the test channel only while it is the one in use.
    /// </summary>
    internal static IEnumerable<NamedItem> ValidReleaseStreams()
    {
        // WebTest is listed only while it is the current channel, so the dropdown can still show
        // that value.
        foreach (ReleaseStream stream in Enum.GetValues(typeof(ReleaseStream)))
            if (stream != ReleaseStream.WebTest || ConfigBindings.ReleaseChannel.Value == stream)
                yield return new NamedItem(GeneralHelper.FormatEnum(stream.ToString()), stream);
    }

    /// <summary>
    /// The frame limiter modes offered; Custom only while it is the one in use (set in the config file).
    /// </summary>
    internal static IEnumerable<NamedItem> ValidFrameSync()
    {
        // The same rule applied to FrameSync.Custom.
        foreach (FrameSync sync in Enum.GetValues(typeof(FrameSync)))
            if (sync != FrameSync.Custom || ConfigBindings.FrameSyncMode.Value == sync)
                yield return new NamedItem(GeneralHelper.FormatEnum(sync.ToString()), sync);
    }

    /// <summary>
    /// Fills a dropdown with the default skin (no name) and the skin folders, selecting the skin in use.
    /// </summary>
    internal static void GetSkinData(CollapsibleSection dropdown)
    {
        // The default entry's value is null; each skin folder's value is its own name.
        dropdown.Add(GeneralHelper.FormatEnum(nameof(SkinResources.DefaultSkin)), null);
        foreach (string name in SkinResources.GetSkinNames())
            dropdown.Add(name, name);
        dropdown.SetSelected(ConfigBindings.SelectedSkinName.Value, true);
    }

    internal static SidebarOverlay Instance;
    private bool isOpen;
    /// <summary>
    /// False when no sidebar has been initialized.
    /// </summary>
    internal static bool IsOpen => Instance != null && Instance.isOpen;
    private string searchText = string.Empty;

    /// <summary>
    /// Opens the sidebar, or closes it when it is open.
    /// </summary>
    internal static void Toggle()
    {
        if (Instance == null)
            return;
        if (Instance.isOpen)
            Instance.Close(true);
        else
            Instance.Open();
    }

    internal void Open()
    {
        isOpen = true;
        // Opening counts as activity and restarts the idle timer that closes the sidebar.
        GameBase.IdleTime = 0;
        visibilityCheck?.Invoke(true);
        // Keeping the header's highlight equal to isOpen stops UpdateScroll from reversing this
        // call.
        if (header != null)
            header.IsHighlighted = true;
        if (firstShow)
        {
            firstShow = false;
            // Initialize left the rows scrolled to 200; the first opening starts at the top
            // instead.
            mainPanel.ScrollTo(Vector2.Zero, 0);
        }
        beatmapList.SetFocus(true);
    }

    /// <summary>
    /// Closing by idle time keeps what was typed in the search box.
    /// </summary>
    internal void Close(bool clearSearch)
    {
        // Already closed: nothing runs, so no second save or focus change.
        if (!isOpen)
            return;
        isOpen = false;
        if (header != null)
            header.IsHighlighted = false;
        visibilityCheck?.Invoke(false);
        beatmapList.SetFocus(false);
        if (clearSearch)
            beatmapList.SetText(string.Empty);
        // Saved at most once per close, and only after some row reported a change.
        if (optionsChanged)
            ConfigBindings.Save();
        optionsChanged = false;
        ResetHover();
    }

    private bool ShouldShow() => isOpen;

    /// <summary>
    /// One row per setting in ConfigBindings: the skin, release channel and frame limiter first,
    /// then choices, text, sliders and numbers, then the switches.
    /// </summary>
    private void InitializeOptions()
    {
        // The fixed rows come first, in this order; only LocalisedLabel rows become section tabs
        // in InitializeMenu.
        optionNodes.Add(new IconRow());
        optionNodes.Add(titleLabel = new LocalisedLabel(FenvivikString.SelectOptions_Title));
        optionNodes.Add(statusEntry = new MenuEntry(CommonUpdater.GetStatusString(true)));
        // Where the settings are saved and the game keeps its files, and where the skin folders go.
        optionNodes.Add(SettingsDialog = new InfoDialog(GeneralHelper.FormatEnum(nameof(ConfigBindings.ConfigFilename)), new[] { System.IO.Path.GetFullPath(ConfigBindings.ConfigFilename) }));
        optionNodes.Add(new LabelSprite(AppDomain.CurrentDomain.BaseDirectory));
        optionNodes.Add(firstDropdown = new LabelledDropdown(GeneralHelper.FormatEnum(nameof(ConfigBindings.SelectedSkinName)), null, ConfigBindings.SelectedSkinName, OnOptionChanged));
        // Filled after construction from the skin folders, with the current skin selected.
        GetSkinData(firstDropdown.dropdown);
        optionNodes.Add(SkinDialog = new InfoDialog(GeneralHelper.FormatEnum(nameof(SkinResources.SkinsRoot)), new[] { System.IO.Path.GetFullPath(SkinResources.SkinsRoot) }));
        optionNodes.Add(new MessageButton(LocalisationManager.GetString((FenvivikString)341), Color.YellowGreen, delegate { Close(true); new OptionsScreen(); }));
        optionNodes.Add(secondDropdown = new LabelledDropdown(GeneralHelper.FormatEnum(nameof(ConfigBindings.ReleaseChannel)), ValidReleaseStreams(), ConfigBindings.ReleaseChannel, OnOptionChanged));
        optionNodes.Add(thirdDropdown = new LabelledDropdown(GeneralHelper.FormatEnum(nameof(ConfigBindings.FrameSyncMode)), ValidFrameSync(), ConfigBindings.FrameSyncMode, OnOptionChanged));
        List<DisposableNode> toggles = new List<DisposableNode>();
        foreach (KeyValuePair<string, object> setting in ConfigBindings.Registry)
        {
            string name = GeneralHelper.FormatEnum(setting.Key);
            object b = setting.Value;
            // These three already have their own rows above.
            if (b == ConfigBindings.SelectedSkinName || b == ConfigBindings.ReleaseChannel || b == ConfigBindings.FrameSyncMode)
                continue;
            // Switches are held back and appended after every other row.
            if (b is fenvivik.Helpers.BindableBool toggle)
                toggles.Add(new ToggleOption(name, string.Empty, toggle, OnOptionChanged));
            else if (b is fenvivik.Helpers.BindableInt number && number.MaxLimit == double.MaxValue)
            {
                // Only an int with no upper limit gets a slider here; one with a limit falls
                // through to the later checks.
                optionNodes.Add(new BindableSliderRow(name, number));
                // The offset wizard button is placed right after the preview delay row.
                if (b == ConfigBindings.PreviewDelayMs)
                    optionNodes.Add(messageButton = new MessageButton(GeneralHelper.FormatEnum(nameof(FenvivikModes.OptionsOffsetWizard)), Color.YellowGreen, delegate { Close(true); GameBase.ChangeMode(FenvivikModes.OptionsOffsetWizard); }));
            }
            else if (b is fenvivik.Helpers.BindableDouble slider)
            {
                // Settings without limits are percentages (default above 1) or factors.
                if (slider.MaxLimit == double.MaxValue)
                {
                    // The limits are written onto the setting itself: a default of 80 gives 0 to
                    // 100, a default of 1 gives 0 to 2.
                    slider.MinLimit = 0;
                    slider.MaxLimit = slider.Default > 1 ? 100 : 2;
                }
                optionNodes.Add(new BindableSettingRow(name, slider));
            }
            else if (b is fenvivik.Helpers.Bindable<string> text)
                optionNodes.Add(new LabelledTextBox(name, text));
            else if (b is fenvivik.Helpers.HasObjectValue choice && choice.ObjectValue is Enum current && Enum.GetValues(current.GetType()).Length <= 32)
            {
                // Enums with up to 32 values get a dropdown of every value; larger enums and
                // unmatched types get no row.
                List<NamedItem> items = new List<NamedItem>();
                foreach (object value in Enum.GetValues(current.GetType()))
                    items.Add(new NamedItem(GeneralHelper.FormatEnum(value.ToString()), value));
                optionNodes.Add(new LabelledDropdown(name, items, choice, OnOptionChanged));
            }
        }
        optionNodes.AddRange(toggles);
        // The next Draw lays the rows out.
        renderMenu = true;
    }

    /// <summary>
    /// The gear tab on the screen's left edge opens and closes the sidebar; Escape closes it, and
    /// while it is open the keys are its own.
    /// </summary>
    private void InitializeMenu()
    {
        // Set before anything else so Toggle and IsOpen reach this sidebar.
        Instance = this;
        header = new BannerHeader(this);
        // OnKeyPressed acts only while the sidebar is open.
        KeyboardHandler.AddFilter(OnKeyPressed);
        // Fills the title and subtitle for the current session state.
        OnSessionChanged(null, EventArgs.Empty);
        foreach (DisposableNode node in optionNodes)
        {
            LocalisedLabel section = node as LocalisedLabel;
            if (section == null)
                continue;
            // The tab scrolls to the section's layout y, set by RebuildMenu, over 200.
            PlayerToolbar toolbar = new PlayerToolbar(section, delegate { mainPanel.ScrollTo(new Vector2(0, section.Sprite.Acceleration.Y), 200); });
            foreach (Sprite s in toolbar.Items)
                s.Velocity.Y += 100 + 40 * toolbars.Count;
            toolbars.Add(toolbar);
            sideLayer.Add(toolbar.Items);
        }
    }

    /// <summary>
    /// Stacks the rows that match the search text under the search box; the others are left out.
    /// </summary>
    private void RebuildMenu()
    {
        renderMenu = false;
        // Children are cleared and only matching rows added back, so hidden rows leave no gap.
        mainPanel.Children.Clear();
        // Rows start at 140, below the title and the search box.
        float y = 140;
        foreach (DisposableNode node in optionNodes)
        {
            // IsDirty marks a row left out by the search; Update skips such rows in its hover
            // test.
            node.Sprite.IsDirty = !node.Matches(searchText);
            if (node.Sprite.IsDirty)
                continue;
            // Acceleration.Y is the layout y that the hover test and section tabs read; Velocity
            // also indents the row by 15.
            node.Sprite.Acceleration = new Vector2(0, y);
            node.Sprite.Velocity = new Vector2(15, y);
            node.Sprite.Opacity = currentAlpha;
            mainPanel.Add(node.Sprite);
            // Rows of height 20 then 30 land at 140 and 170, leaving y at 210.
            y += node.GetSize().Y + 10;
        }
        // The content height is the final y, which bounds how far the panel scrolls.
        mainPanel.SetContentSize(new Vector2(274, y));
        menuBuilt = true;
        // Rows have moved, so any highlight no longer lines up.
        ResetHover();
    }

    private void ResetHover()
    {
        // Nothing hovered: no fade and no tint change.
        if (hoverHighlight == null || hoverHighlight.Parent == null)
            return;
        hoverHighlight.Parent = null;
        hoverHighlight.FadeOut(100, EasingType.None, 0);
        // The backdrop's starting colour.
        backgroundSprite.Tint = new Color((byte)13, (byte)13, (byte)13);
    }

    /// <summary>
    /// The wheel scrolls the rows while the mouse is over the open sidebar; the gear tab's state
    /// opens or closes it.
    /// </summary>
    private void UpdateScroll()
    {
        // The back button layer fades with the panel and takes no clicks while closed.
        menuLayer.Opacity = currentAlpha;
        menuLayer.IsInteractive = currentAlpha > 0;
        // A header whose highlight differs from isOpen was toggled from the gear tab, and the
        // sidebar follows it.
        if (header != null && header.IsHighlighted != isOpen)
        {
            if (header.IsHighlighted)
                Open();
            else
                Close(true);
        }
        // The wheel acts only while open, with the mouse over the tab strip or the visible part of
        // the column.
        if (!ShouldShow() || InputState.mouseWheelValue == 0 || Input2.GetMouseClientPoint().X > (currentWidth + sideWidth) * GameBase.Window.GetRatio())
            return;
        GameBase.IdleTime = 0;
        // Moves 60 per wheel event by sign alone, over 150: a positive value moves the target up
        // by 60.
        mainPanel.ScrollTo(mainPanel.TargetPosition - new Vector2(0, Math.Sign(InputState.mouseWheelValue) * 60), 150);
    }

    private bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Closed: returns false for every key.
        if (!ShouldShow())
            return false;
        GameBase.IdleTime = 0;
        if (key == Microsoft.Xna.Framework.Input.Keys.Escape)
            Close(true);
        // Returns true for every key while open, not only Escape.
        return true;
    }

    private void OnListFocusChanged(TextBox2 sender, bool focused)
    {
        // A null text counts as empty, so clearing the box matches the empty search.
        string text = sender.GetText() ?? string.Empty;
        // A focus change without new text leaves the rows alone.
        if (text == searchText)
            return;
        searchText = text;
        renderMenu = true;
        // Rows above the new matches may vanish, so the view restarts at the top.
        mainPanel.ScrollTo(Vector2.Zero, 0);
    }

    private void OnOptionChanged(object sender, EventArgs e)
    {
        optionsChanged = true;
    }

    private void OnSessionChanged(object sender, EventArgs e)
    {
        titleText.Text = LocalisationManager.GetString(FenvivikString.SelectOptions_Title);
        // Shows the user name when connected, otherwise a connection-lost notice.
        subtitleText.Text = BanchoSession.IsReady ? ConfigBindings.UserName.Value : LocalisationManager.GetString(FenvivikString.Lobby_ConnectionLost);
    }

    private void OnDisplaySettingsChanged(object sender, EventArgs e) => OnDisplaySettingsChanged();

    /// <summary>
    /// The panels and backdrops keep the window's height.
    /// </summary>
    private void OnDisplaySettingsChanged()
    {
        int height = GameBase.Window.GetHeight();
        mainPanel.SetArea(new RectangleF(40, 0, GameBase.Window.GetWidth(), height));
        sidePanel.SetArea(new RectangleF(0, 0, 40, height));
        // The resolution handler is registered before these sprites are built, so they may still
        // be null.
        if (backgroundSprite != null)
            backgroundSprite.Size = new Vector2(314, height);
        if (sideBackgroundSprite != null)
            sideBackgroundSprite.Size = new Vector2(140, height);
    }

    private void OnBackgroundClicked(object sender, EventArgs e)
    {
        beatmapList.SetFocus(true);
    }

    private void OnBackClicked(object sender, EventArgs e)
    {
        Close(true);
    }

    internal sealed class TextureCache
    {
        public TextureCache()
        {
        }

        internal sealed class SpriteCache
        {
            public SpriteCache()
            {
            }

            internal sealed class OptionCache
            {
                internal static LabelledDropdown dropdown;
                internal static ToggleOption toggle;

                public OptionCache()
                {
                }

                internal sealed class PrimaryRows
                {
                    internal static BindableSettingRow firstRow;
                    internal static BindableSettingRow secondRow;
                    internal static ToggleOption toggle;

                    public PrimaryRows()
                    {
                    }

                    internal sealed class FirstGroup
                    {
                        internal static BindableSettingRow firstRow;
                        internal static BindableSettingRow secondRow;
                        internal static BindableSettingRow thirdRow;

                        public FirstGroup()
                        {
                        }
                    }

                    internal sealed class SecondGroup
                    {
                        internal static BindableSettingRow row;

                        public SecondGroup()
                        {
                        }
                    }
                }

                internal sealed class SecondaryRows
                {
                    internal static BindableSettingRow row;
                    internal static ToggleOption toggle;

                    public SecondaryRows()
                    {
                    }
                }

                internal sealed class TertiaryRows
                {
                    internal static BindableSettingRow firstRow;
                    internal static BindableSettingRow secondRow;

                    public TertiaryRows()
                    {
                    }
                }

                internal sealed class ExtendedRows
                {
                    internal static BindableSettingRow row1;
                    internal static BindableSettingRow row2;
                    internal static BindableSettingRow row3;
                    internal static BindableSettingRow row4;
                    internal static BindableSettingRow row5;
                    internal static BindableSettingRow row6;
                    internal static BindableSettingRow row7;
                    internal static BindableSettingRow row8;
                    internal static BindableSettingRow row9;
                    internal static BindableSettingRow row10;
                    internal static BindableSettingRow row11;
                    internal static BindableSettingRow row12;
                    internal static BindableSettingRow row13;
                    internal static BindableSettingRow row14;
                    internal static BindableSettingRow row15;
                    internal static ToggleOption toggle1;
                    internal static BindableSettingRow row16;
                    internal static BindableSettingRow row17;
                    internal static ToggleOption toggle2;
                    internal static BindableSettingRow row18;
                    internal static ToggleOption toggle3;
                    internal static BindableSettingRow row19;
                    internal static BindableSettingRow row20;
                    internal static BindableSettingRow row21;
                    internal static ToggleOption toggle4;
                    internal static BindableSettingRow row22;
                    internal static BindableSettingRow row23;
                    internal static BindableSettingRow row24;
                    internal static ToggleOption toggle5;
                    internal static BindableSettingRow row25;

                    public ExtendedRows()
                    {
                    }
                }
            }
        }
    }
}
