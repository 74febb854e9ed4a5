/*
 * Keeps a full-window background behind the game. A sprite showing a texture, or a dark fill when
 * no texture is given, sits in a parallax sprite manager and is scaled to cover the window, while
 * a second manager copies its alpha and drift. Each Update eases the parallax manager's Alpha
 * toward the configured dim fraction in play, drifts it with the mouse, and sets the overlay and
 * intensity of the two spectrum layers from the game mode and fade. Draw skips both managers once
 * Alpha reaches 0.99. Skin changes and window resizes are routed back into ChangeBackground and
 * OnResize.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed partial class BackgroundLayer : fenvivik.Framework.DrawableGameComponent
{
    internal pTexture Background;
    internal Sprite Logo;
    private SpriteCallback spriteCallback;
    private bool isLoading;
    private int loadTime;
    private VoidDelegate onLoaded;
    private Permissions permissions;
    /// <summary>
    /// Update copies parallaxSprites' Alpha and Velocity into this manager, so both move together;
    /// it is the only one of the three built without widescreen.
    /// </summary>
    private SpriteManager2 backgroundSprites = new SpriteManager2() { ClampToBounds = true };
    private SpriteManager2 parallaxSprites = new SpriteManager2(true) { ClampToBounds = true };
    private SpriteManager2 foregroundSprites = new SpriteManager2(true);
    internal bool IsHovering = true;
    internal SpectrumBackground cursorLayer = new SpectrumBackground();
    internal SpectrumBackground veilLayer = new SpectrumBackground() { adjustBrightness = false, adaptDimming = false, lowFrameRateSpawn = false, useSpectrumBoost = false };
    internal float Scale = 1f;
    private BackgroundMode mode = BackgroundMode.Skin;

    public BackgroundLayer() : base(GameBase.Instance)
    {
        Initialize();
        GameBase.AddSkinChangedHandler(new VoidDelegate(OnSkinChanged));
        GameBase.AddResizeHandler(new VoidDelegate(OnResize));
        // Puts the skin background up unless the current background already comes from a beatmap.
        if (Background == null || Background.Source != SkinSource.Beatmap)
            ChangeBackground(BackgroundMode.Skin, null);
    }

    /// <summary>
    /// The three sprite managers and both spectrum layers are released before the base component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        backgroundSprites.Dispose();
        parallaxSprites.Dispose();
        foregroundSprites.Dispose();
        cursorLayer.Dispose();
        veilLayer.Dispose();
        base.Dispose(disposing);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Draw()
    {
        // Alpha here acts as the dim amount: at 0.99 or more both background managers are skipped,
        // and only the cursor layer and the base drawing remain.
        if (parallaxSprites.Alpha < 0.99)
        {
            backgroundSprites.Draw();
            parallaxSprites.Draw();
        }
        cursorLayer.Draw();
        base.Draw();
    }

    public override void Update()
    {
        // In play the background is dimmed by the kept dim (0 none, 100 black).
        Scale = GameBase.Mode == fenvivik.FenvivikModes.Play ? 1f - (float)ConfigBindings.BackgroundDim.Value / 100f : 1f;
        // Alpha's target is 1 - Scale, the dim fraction. With a dim of 70, Scale is 0.3 and Alpha
        // heads for 0.7, moving by diff × min(1, FrameRatio) × 0.04 per frame (0.1 while
        // auto-paused) until it is within 0.001, where it snaps to the target.
        float alphaDiff = 1f - Scale - parallaxSprites.Alpha;
        if (Math.Abs(alphaDiff) > 0.001f)
            parallaxSprites.Alpha += alphaDiff * (float)Math.Min(1d, GameBase.FrameRatio) * (Player.IsAutoPaused ? 0.1f : 0.04f);
        else
            parallaxSprites.Alpha = 1f - Scale;

        // Until GameBase.Time reaches BeatPulseBackdrop.ResolutionId only the alpha easing runs;
        // drift, the layers and the base update wait.
        if (GameBase.Time < BeatPulseBackdrop.ResolutionId)
            return;

        // Drift runs only while IsHovering, the EnableLowPerformance setting is on and the window
        // is not minimised; in that case the logo's Size becomes 1.01, and otherwise drift is
        // zeroed and Size returns to 1.
        if (IsHovering && (bool)ConfigBindings.EnableLowPerformance && !GameBase.IsMinimized)
        {
            // Drift is the offset of InputState.mouseDelta from the window centre, divided by the
            // window ratio and by 180: on a 1280-wide window at ratio 1, an X of 1000 gives 360 /
            // 180 = 2.
            float x = InputState.mouseDelta.X - GameBase.Window.Width / 2;
            float y = InputState.mouseDelta.Y - GameBase.Window.Height / 2;
            parallaxSprites.Velocity = new Vector2(x, y) / GameBase.Window.Ratio() / 180f;
            if (Logo != null)
                Logo.Size = new Vector2(1.01f, 1.01f);
        }
        else
        {
            parallaxSprites.Velocity = Vector2.Zero;
            if (Logo != null)
                Logo.Size = Vector2.One;
        }

        if (GameBase.FadeState != FadeState.FadeOut)
            veilLayer.intensity = 100f;

        // The veil overlay shows outside Exit when no fade is running or when the fade level is
        // above 80.
        veilLayer.showSpectrumOverlay = GameBase.Mode != fenvivik.FenvivikModes.Exit && (GameBase.FadeState == FadeState.None || GameBase.FadeLevel > 80d);

        if (GameBase.Mode == fenvivik.FenvivikModes.Exit)
        {
            cursorLayer.showSpectrumOverlay = false;
            // On exit the cursor layer fades with the timing progress: at Progress 40 its
            // intensity is (100 - 40) × 0.5 = 30.
            cursorLayer.intensity = (100 - TimingHelper.Progress) * 0.5f;
        }
        else if ((int)GameBase.QueuedMode == 0)
        {
            cursorLayer.showSpectrumOverlay = true;
        }
        else
        {
            cursorLayer.showSpectrumOverlay = false;
            cursorLayer.intensity = 100f;
        }

        cursorLayer.useSpectrumBoost = GameBase.QueuedMode == fenvivik.FenvivikModes.Menu;
        cursorLayer.Update();
        veilLayer.Update();

        // Copied after the layers update, so the plain background fades and drifts with the
        // parallax one.
        backgroundSprites.Alpha = parallaxSprites.Alpha;
        backgroundSprites.Velocity = parallaxSprites.Velocity;

        base.Update();
    }

    internal delegate void SpriteCallback(Sprite sprite);

    internal enum BackgroundMode
    {
        Skin,
        Beatmap
    }

    /// <summary>
    /// Triangles and TrianglesSecondary expose the cursor and veil layers under other names.
    /// </summary>
    internal SpectrumBackground Triangles
    {
        get { return cursorLayer; }
    }

    internal SpectrumBackground TrianglesSecondary
    {
        get { return veilLayer; }
    }

    internal void ShowTriangles()
    {
        cursorLayer.showSpectrumOverlay = true;
        cursorLayer.intensity = 100f;
        veilLayer.intensity = 100f;
    }

    /// <summary>
    /// Puts the texture up as the background, or a dark plain fill when there is none, scaled to
    /// cover the window.
    /// </summary>
    internal void ChangeBackground(BackgroundMode mode, pTexture texture)
    {
        this.mode = mode;
        Background = texture;
        if (Logo != null)
        {
            Logo.FadeOut(300, EasingType.None, 0);
            parallaxSprites.Remove(Logo);
        }
        // With no texture, the shared white pixel is used and tinted (24, 24, 32).
        Logo = new Sprite(texture ?? GameBase.WhitePixel, SpriteType.Centre, Anchor.Centre, Origin2.Game, Vector2.Zero, 0f, true, texture == null ? new Microsoft.Xna.Framework.Graphics.Color(24, 24, 32) : Microsoft.Xna.Framework.Graphics.Color.White, null);
        loadTime = GameBase.Time;
        Logo.FadeIn(300, EasingType.None, 0);
        parallaxSprites.Add(Logo);
        // Scaled only after it is added, so OnResize finds the new Logo and its texture.
        OnResize();
        if (onLoaded != null)
            onLoaded();
    }

    private void OnSkinChanged()
    {
        // A beatmap background stays through skin changes; only a skin background is reloaded.
        if (mode == BackgroundMode.Skin)
            ChangeBackground(BackgroundMode.Skin, null);
    }

    // The background covers the whole window whatever the texture's own size.
    private void OnResize()
    {
        if (Logo == null)
            return;
        pTexture texture = Logo.GetTexture();
        if (texture == null)
            return;
        // Takes the larger of the two axis ratios so both axes are covered: a 1024×768 texture in
        // a 1920×1080 window gets max(1.875, 1.406) = 1.875 and is cropped top and bottom.
        // Math.Max(1, …) keeps a zero size from dividing.
        Logo.Scale = Math.Max(GameBase.Window.Width / (float)Math.Max(1, texture.DisplayWidth), GameBase.Window.Height / (float)Math.Max(1, texture.DisplayHeight));
    }
}
