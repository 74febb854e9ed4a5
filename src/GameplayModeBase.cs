/*
 * Base for the play-mode objects. The constructor publishes the new object as the static Instance,
 * takes the player's UI, overlay and background sprite layers, and builds a hit object manager for
 * the current play mode. It also hooks that factory to the player's BeatmapSourceRequested event.
 * Subclasses can override AddHud, Update and the factory. Dispose clears Instance, stops the scale
 * tracker if one exists, unhooks the event, clears the HUD and disposes the foreground layer.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.Graphics;

internal abstract partial class GameplayModeBase : IDisposable
{
    protected readonly SpriteManager2 UiLayer;
    protected readonly SpriteManager2 OverlayLayer;
    internal OverlayBase Scorer;
    internal Score Timer;
    internal HitObjectManager ClockTracker;
    internal ScoreCounterView ScoreView;
    internal bool IsPaused;
    protected Player Context;
    internal int Combo;
    protected internal ScoreDisplay Score;
    internal ColourFadeComponent Hud;
    protected SpriteManager2 BackgroundLayer;
    protected SpriteManager2 ForegroundLayer;
    internal int Depth;
    protected int Phase;
    protected pTexture[] Frames;
    internal Sprite Cursor;
    internal Sprite Reticle;
    private ScaleTracker scaleTracker;
    internal double Speed = 1d;
    internal double Scale = 1d;
    internal double Rate = 1d;
    private double nextEventTime = GameLimits.MaxValue;
    public static GameplayModeBase Instance;
    protected double Progress;
    protected Vector2 PositionOffset;
    internal int Tick;
    protected bool IsActive;

    internal GameplayModeBase(Player player)
    {
        // The latest constructed mode replaces any earlier one here; Dispose sets it to null
        // unconditionally.
        Instance = this;
        Context = player;
        UiLayer = player.UiSpriteManager;
        OverlayLayer = player.OverlaySpriteManager;
        BackgroundLayer = player.BackgroundSpriteManager;
        ClockTracker = CreateHitObjectManager();
        // The player now holds a reference to this mode through the handler, so Dispose must
        // unsubscribe the same method.
        player.BeatmapSourceRequested += CreateHitObjectManager;
    }

    public virtual void Dispose()
    {
        Instance = null;

        if (scaleTracker != null)
            scaleTracker.Stop(true);

        Context.BeatmapSourceRequested -= CreateHitObjectManager;

        if (Hud != null)
            Hud.Clear();

        if (Cursor != null)
            Cursor.IsSelected = true;

        // Only the foreground layer is disposed here; the UI, overlay and background layers are
        // the player's.
        if (ForegroundLayer != null)
            ForegroundLayer.Dispose();
    }

    /// <summary>
    /// Runs with the play each frame it is not paused.
    /// </summary>
    internal virtual void Update()
    {
    }

    /// <summary>
    /// The score display and combo counter of the mode, on the play's score layer.
    /// </summary>
    internal virtual void AddHud(SpriteManager2 hud)
    {
        Score = new ScoreDisplay(hud);
        Scorer = new SpritePanel(hud);
    }

    /// <summary>
    /// The manager for the mode being played: standard, taiko, catch or mania.
    /// </summary>
    internal virtual HitObjectManager CreateHitObjectManager()
    {
        // Any mode other than the three listed gets a HitObjectWrapper.
        switch (Player.GetCurrentMode())
        {
            case fenvivik_common.PlayModes.Taiko:
                return new DifficultyRestoringPlayer();
            case fenvivik_common.PlayModes.CatchTheBeat:
                return new GameplayHost();
            case fenvivik_common.PlayModes.FenvivikMania:
                return new PlayfieldState2();
            default:
                return new HitObjectWrapper();
        }
    }
}
