/*
 * A panel at the bottom of the window with a background dim slider and checkboxes that change
 * global playback and skin settings at once. It fades in when the mouse has moved and rests over
 * its area. The constructor builds the sprites, sets the boxes from current settings and hides
 * everything instantly. IsLocked restricts the panel: a gray strip, a lower dim ceiling, disabled
 * boxes and an unlock hint. The change handlers record which settings were forced so Dispose can
 * undo them, and Dispose also resets several globals unconditionally.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik_common.Helpers;

internal sealed partial class OptionsOverlay : fenvivik.Framework.GameComponent
{
    private bool pendingClose;
    private Sprite background;
    private int positionX;

    internal bool IsOverlayOpen;
    private ProgressIndicator indicator;

    private CheckBox2 epilepsyOption;
    private CheckBox2 storyboardOption;
    private CheckBox2 skinOption;
    private CheckBox2 beatmapSkinOption;
    private CheckBox2 hitsoundsOption;

    /// <summary>
    /// Set by the change handlers and read in Dispose to decide what to undo.
    /// </summary>
    private bool storyboardForced;
    private bool skinForced;
    private bool epilepsyForced;
    private bool spriteCacheForced;

    /// <summary>
    /// Mouse position at Initialize; HasMoved latches once the mouse is more than 30 units away
    /// from it.
    /// </summary>
    private Vector2 initialMousePosition;
    internal bool HasMoved;
    private bool isRestricted;

    /// <summary>
    /// Height of the dark box; GetTopPosition also uses it.
    /// </summary>
    int boxHeight = 150;

    readonly SpriteManager2 spriteManager = new SpriteManager2(true);

    /// <summary>
    /// Evaluated once, when the overlay is constructed; later changes to capture or replay state do
    /// not update it.
    /// </summary>
    internal bool IsLocked = InputState.IsCapturing() || ReplayRecorder.CurrentSession != null;

    // Constructors
    public OptionsOverlay(fenvivik.Framework.Game game)
        : base(game)
    {
        // Order matters here. ApplySettings needs the checkboxes that Initialize creates, and the
        // final call, with null and instant, hides every sprite with a zero-length fade.
        this.Initialize();
        ApplySettings();
        UpdateVisibility(null, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (spriteCacheForced)
        {
            // Gives skin sprites back to every loaded beatmap that has them turned off. The filter
            // delegate is created on first use and kept in a static field.
            BeatmapManager.loadedBeatmaps.FindAll(BeatmapCache.Filter ?? (BeatmapCache.Filter = new Predicate<Beatmap>(BeatmapCache.Instance.HasSpriteCache))).ForEach(new Action<Beatmap>(ResetBeatmap));
        }

        spriteManager.Dispose();
        indicator.Dispose();
        base.Dispose(disposing);

        // Any storyboard change, even one back to off, makes Dispose reload textures and clear the
        // forced flag.
        if (storyboardForced)
        {
            TextureLoader.Reload(true);
            Player.StoryboardForced = false;
        }

        if (epilepsyForced)
        {
            TimingHelper.Reset();
        }

        // These resets run whether or not the options were touched.
        Overlay.SetEnabled(true);
        Overlay.SetSubtitles((bool)ConfigBindings.EnableSubtitles);
        SkinResources.EnableSkinCache = false;
        TimingHelper.IsSuspended = false;
        Overlay.IdleTime = 30;
    }

    public override void Initialize()
    {
        // Top of the panel plus 45. With a 768-high window, GetTopPosition is 768 - 150 - 48 =
        // 570, so the strip starts at 615.
        int y = GetTopPosition() + 45;
        int startX = 0;

        initialMousePosition = Input2.GetMousePosition();

        // A 3-high accent strip, blue when unrestricted and gray when locked, followed by a
        // translucent black box boxHeight high beneath it.
        background = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, new Vector2(0, y), 0.68f, true, IsUnrestricted() ? new Color(0, 78, 155) : Color.DarkGray, null);
        background.Scale = 1.6f;
        background.Size = new Vector2(GetOverlayWidth(), 3);
        spriteManager.Add(background);
        y += 3;

        background = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, new Vector2(0, y), 0.68f, true, new Color(0, 0, 0, 180), null);
        background.Scale = 1.6f;
        background.Size = new Vector2(GetOverlayWidth(), boxHeight);
        spriteManager.Add(background);

        TextSprite titleText = new TextSprite(StringTable.Lookup(1402532412), 24, new Vector2(startX, y), Vector2.Zero, 0.99f, true, Color.LightBlue, true);
        titleText.Align(true);
        spriteManager.Add(titleText);

        y += 15;
        TextSprite pauseText = new TextSprite(StringTable.Lookup(1402532399), 22, new Vector2(startX + 50, y), Vector2.Zero, 1f, true, Color.White, true);
        pauseText.Align(true);
        spriteManager.Add(pauseText);

        bool enable = IsUnrestricted();

        // The unlock hint appears only when the panel is locked.
        if (!IsUnrestricted())
        {
            TextSprite unlockText = new TextSprite(LocalisationManager.GetString(FenvivikString.DoubleTapUnlock), 15, new Vector2(fenvivik.GameBase.Window.GetWidth() / 2, y), new Vector2(480, 0), 1f, true, Color.OrangeRed, true);
            unlockText.SetShadow(true);
            unlockText.Origin = Anchor.Centre;
            unlockText.Align(true);
            unlockText.isDefaultSized = false;
            spriteManager.Add(unlockText);
        }

        y += 30;
        TextSprite loadingText = new TextSprite(LocalisationManager.GetString(FenvivikString.Loading), 10f, new Vector2(startX + 20, y), new Vector2(GetOverlayWidth(), 20), 0.99f, true, Color.White, true);
        loadingText.Align(true);
        loadingText.isDefaultSized = false;
        spriteManager.Add(loadingText);

        TextSprite batteryText = new TextSprite(LocalisationManager.GetString(FenvivikString.SaveMyBattery), 10f, new Vector2(startX + 20 + 240, y), new Vector2(GetOverlayWidth(), 20), 0.99f, true, enable ? Color.White : Color.DarkGray, true);
        batteryText.Align(true);
        batteryText.isDefaultSized = false;
        spriteManager.Add(batteryText);

        y += 20;
        // The dim slider runs from 0 to 100, or 0 to 60 when locked. It starts from the beatmap's
        // own dim level if set, else the configured one, and each change writes the slider value
        // back to the configured dim.
        indicator = new ProgressIndicator(spriteManager, 0, enable ? 100 : 60, BeatmapManager.GetCurrent().DimLevel ?? ConfigBindings.BackgroundDim.Value, new Vector2(startX + 20, y), 200);
        indicator.ChangedHandler += new ProgressIndicator.VisibilityHandler(OnIndicatorChanged);
        RegisterIndicator();

        epilepsyOption = new CheckBox2(LocalisationManager.GetString(FenvivikString.SaveBattery_Epileptic), 0.8f, new Vector2(startX + 20 + 240, y), 0.99f, false, 0f);
        // Stays usable when locked if the beatmap carries an epilepsy warning.
        epilepsyOption.SetEnabled(enable || BeatmapManager.GetCurrent().EpilepsyWarning);
        epilepsyOption.AddCheckedHandler(new ObjectFlagCallback(EpilepsyOptionChanged));
        spriteManager.Add(epilepsyOption.Sprites);

        storyboardOption = new CheckBox2(LocalisationManager.GetString(FenvivikString.SaveBattery_Storyboard), 0.8f, new Vector2(startX + 40 + 480, y), 0.99f, false, 0f);
        // This box is never enabled here; it only mirrors Player.StoryboardForced.
        storyboardOption.SetEnabled(false);
        storyboardOption.AddCheckedHandler(new ObjectFlagCallback(StoryboardOptionChanged));
        spriteManager.Add(storyboardOption.Sprites);

        y += 20;
        skinOption = new CheckBox2(LocalisationManager.GetString(FenvivikString.SaveBattery_Skin), 0.8f, new Vector2(startX + 20 + 240, y), 0.99f, false, 0f);
        skinOption.AddCheckedHandler(new ObjectFlagCallback(SkinOptionChanged));
        skinOption.SetEnabled(enable);
        spriteManager.Add(skinOption.Sprites);

        y += 20;

        beatmapSkinOption = new CheckBox2(LocalisationManager.GetString(FenvivikString.SaveBattery_SkinSB), 0.8f, new Vector2(startX + 20 + 240, y), 0.99f, false, 0f);
        beatmapSkinOption.AddCheckedHandler(new ObjectFlagCallback(BeatmapSkinOptionChanged));
        beatmapSkinOption.SetEnabled(enable);
        spriteManager.Add(beatmapSkinOption.Sprites);

        y += 20;

        hitsoundsOption = new CheckBox2(LocalisationManager.GetString(FenvivikString.SaveBattery_Hitsounds), 0.8f, new Vector2(startX + 20 + 240, y), 0.99f, false, 0f);
        hitsoundsOption.AddCheckedHandler(new ObjectFlagCallback(HitsoundsOptionChanged));
        hitsoundsOption.SetEnabled(enable);
        spriteManager.Add(hitsoundsOption.Sprites);

        spriteManager.IsLazy = false;
        base.Initialize();
    }

    public override void Update()
    {
        // Until the mouse has moved, onScreen stays false and the panel cannot open.
        if (!HasMoved && Vector2.Distance(initialMousePosition, Input2.GetMousePosition()) > 30)
            HasMoved = true;

        // The mouse must be inside the window horizontally and between the panel top and 20 units
        // below the window bottom, with no dialog open.
        bool onScreen = !PlayfieldState.IsDialogOpen() && Input2.GetScaledMousePosition().Y > GetTopPosition() && Input2.GetScaledMousePosition().Y < fenvivik.GameBase.Window.GetHeight() + 20 && Input2.GetMousePosition().X >= 0 && Input2.GetMousePosition().X < fenvivik.GameBase.Window.Width && HasMoved;

        // Opens when not locked, or when locked but capturing outside multiplayer with no play in
        // progress and no overlay group, and only while the game is active. Leaving the area hides
        // an open panel; other cases leave it as it is.
        if ((!IsLocked || (MultiplayerMode.lobbyData == null && InputState.IsCapturing() && !Player.Current.IsInProgress() && PlayfieldState.OverlayGroup.Current == null)) && onScreen && fenvivik.GameBase.IsActive)
            UpdateVisibility(false, false);

        else if ((!onScreen) && IsOverlayOpen)
            UpdateVisibility(null);

        base.Update();
    }

    internal void Draw()
    {
        spriteManager.Draw();
    }

    [Serializable]
    private sealed partial class BeatmapCache
    {
        public static Predicate<Beatmap> Filter;
        public static Action<Drawable2> SpriteHandler;
        public static readonly BeatmapCache Instance = new BeatmapCache();
    }

    /// <summary>
    /// The boxes start from the settings in force.
    /// </summary>
    private void ApplySettings()
    {
        // The beatmap-skin box is inverted: checked means the current beatmap's useSkinSprites is
        // false.
        storyboardOption.SetChecked(Player.StoryboardForced, true);
        skinOption.SetChecked(SkinResources.EnableSkinCache, true);
        beatmapSkinOption.SetChecked(!BeatmapManager.GetCurrent().useSkinSprites, true);
        hitsoundsOption.SetChecked(fenvivik.GameBase.DisableHitsounds, true);
    }

    /// <summary>
    /// The overlay sits at the bottom of the window.
    /// </summary>
    private int GetTopPosition() => fenvivik.GameBase.Window.GetHeight() - boxHeight - 48;

    private int GetOverlayWidth() => fenvivik.GameBase.Window.GetWidth();

    private bool IsUnrestricted() => !IsLocked;

    private void RegisterIndicator()
    {
        indicator.IsActive = IsUnrestricted();
    }

    private void OnIndicatorChanged(bool finished)
    {
        // Called on every drag step and on release; the value is written whatever finished says.
        ConfigBindings.BackgroundDim.Value = indicator.Value;
    }

    private void EpilepsyOptionChanged(object sender, bool flag)
    {
        epilepsyForced = flag;
        // Dispose clears the suspension, and calls TimingHelper.Reset if this box was last
        // checked.
        TimingHelper.IsSuspended = flag;
    }

    private void StoryboardOptionChanged(object sender, bool flag)
    {
        storyboardForced = true;
        Player.StoryboardForced = flag;
    }

    private void SkinOptionChanged(object sender, bool flag)
    {
        skinForced = true;
        SkinResources.EnableSkinCache = flag;
    }

    private void BeatmapSkinOptionChanged(object sender, bool flag)
    {
        spriteCacheForced = true;
        // Checking the box turns the current beatmap's skin sprites off. Dispose turns them back
        // on for every loaded beatmap that has them off.
        BeatmapManager.GetCurrent().useSkinSprites = !flag;
    }

    private void HitsoundsOptionChanged(object sender, bool flag)
    {
        // Not recorded or undone by Dispose; the setting stays as it was left.
        fenvivik.GameBase.DisableHitsounds = flag;
    }

    /// <summary>
    /// Beatmaps whose skin sprites were turned off here get them back once the overlay is gone.
    /// </summary>
    private void ResetBeatmap(Beatmap beatmap)
    {
        beatmap.useSkinSprites = true;
    }

    /// <summary>
    /// False shows the overlay, null hides it; instant skips the fade.
    /// </summary>
    private void UpdateVisibility(bool? hidden, bool instant = false)
    {
        bool open = hidden == false;
        // A repeated call with the same state returns early unless instant forces the fade.
        if (open == IsOverlayOpen && !instant)
            return;
        IsOverlayOpen = open;
        // Only Sprite items fade. Fades take 200 ms, or 0 when instant.
        foreach (Drawable2 d in spriteManager.Items)
            if (d is Sprite sprite)
            {
                if (open)
                    sprite.FadeIn(instant ? 0 : 200, EasingType.None, 0);
                else
                    sprite.FadeOut(instant ? 0 : 200, EasingType.None, 0);
            }
    }

    private sealed partial class BeatmapCache
    {
        /// <summary>
        /// Matches beatmaps whose skin sprites are off, which are the ones Dispose restores.
        /// </summary>
        internal bool HasSpriteCache(Beatmap beatmap) => !beatmap.useSkinSprites;
    }
}
