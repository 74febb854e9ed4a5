/*
 * A gameplay mode built on GameplayModeBase that owns a key binding map and sets up a score
 * display and a bottom panel on the HUD it is given. It also keeps sprite lists and fields for
 * target, flash and roll sprites and textures.
 */
using System;
using System.Collections.Generic;
using fenvivik_common.Bancho.Objects;

internal sealed class ReplayListScreen : GameplayModeBase
{
    #region Fields

    private readonly List<Sprite> hitObjectSprites = new List<Sprite>();
    private List<Sprite> targetLineSprites = new List<Sprite>();

    private Sprite targetR1;
    private Sprite targetK1;
    private Sprite targetK2;
    private Sprite targetR2;
    private KeyBindingMap keyBindings;

    private HitObject2 lastHitObject;

    private int previousColumn;

    private Sprite flashR1;
    private Sprite flashR2;
    private Sprite flashK1;
    private Sprite flashK2;
    private Sprite drumRoll;

    private fenvivik.Graphics.pTexture rollR;
    private fenvivik.Graphics.pTexture rollK;
    private TextSprite scorePointDisplay;
    #endregion

    #region Constructors

    /// <summary>
    /// The key binding map is created here, and Dispose disposes it only when the mode is paused.
    /// </summary>
    public ReplayListScreen(Player p) : base(p) { keyBindings = new KeyBindingMap(); }

    #endregion

    /// <summary>
    /// Taiko counts the combo in its drum.
    /// </summary>
    internal override void AddHud(SpriteManager2 hud)
    {
        // Assigns Score and Scorer, both built on the given HUD sprite manager.
        Score = new ScoreDisplay(hud);
        Scorer = new BottomPanel(hud);
    }

    #region Disposal

    public override void Dispose()
    {
        // The base is disposed after the key bindings.
        if (IsPaused) keyBindings.Dispose();
        base.Dispose();
    }

    #endregion

    /// <summary>
    /// Static slots for filter and action delegates over replays, sprites and frames, plus one
    /// shared instance.
    /// </summary>
    [Serializable]
    private sealed class ReplayListCache
    {
        public static Predicate<HitObject2> IsReplayVisible;
        public static Predicate<Sprite> IsSpriteVisible;
        public static Predicate<Sprite> IsSpriteHovered;
        public static Predicate<Transformation> IsScoreValid;
        public static Predicate<HitObject2> IsReplayDeletable;
        public static Predicate<HitObject2> IsReplayShareable;
        public static Action<HitObject2> ReplaySelected;
        public static Predicate<HitObject2> IsReplayLoaded;
        public static Action<bReplayFrame> ApplyReplayFrame;
        public static readonly ReplayListCache Instance = new ReplayListCache();
    }

    /// <summary>
    /// Groups a selection flag, the owning screen and a sprite list.
    /// </summary>
    private sealed class ReplayFilterContext
    {
        public bool IsSelected;
        public ReplayListScreen Owner;
        public List<Sprite> Sprites;
    }
}
