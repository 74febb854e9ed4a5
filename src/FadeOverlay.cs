/*
 * A modal full-screen overlay with a dark background that fades in, an optional title and buttons
 * stacked below it. While it is open it sits in the static Open list, which the game loop updates
 * and draws. Escape or a dismissing button calls Close, which fades everything out for 200 ms;
 * finishClose then removes the overlay, unhooks its key filter, fires Closed and disposes it.
 * Render settings are saved into static fields when the overlay dims and restored when it stops
 * dimming.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal partial class FadeOverlay : fenvivik.Framework.GameComponent
{
    /// <summary>
    /// The y position of the next button. A title starts it 50 below the title text, and each
    /// button moves it down by its height plus 10.
    /// </summary>
    internal float bottomOffset;
    internal bool isDimmed;
    /// <summary>
    /// When false, only dismissing buttons react to clicks.
    /// </summary>
    internal bool isInteractive;
    internal bool isVisible;
    /// <summary>
    /// Stops a second Close, or Escape during the fade, from scheduling another finishClose.
    /// </summary>
    private bool isClosing;
    private EventHandler closedHandler;
    private EventHandler openedHandler;
    private bool hasFocus;
    internal Sprite background;
    internal Vector2 backgroundSize;
    internal SpriteManager2 overlayContainer = new SpriteManager2(true) { IsLazy = false };
    /// <summary>
    /// The background alpha out of 255.
    /// </summary>
    private byte backgroundAlpha = 235;
    /// <summary>
    /// The button sprites that Close fades out; the background is faded on its own.
    /// </summary>
    private List<Sprite> sprites = new List<Sprite>();

    internal FadeOverlay(string title, bool interactive) : base(GameBase.Instance)
    {
        background = new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Vector2.Zero, 0.1f, true, new Color(0, 0, 0, backgroundAlpha), null);
        background.Size = new Vector2(GameBase.Window.Width, GameBase.Window.Height);
        background.IsClickable = true;
        overlayContainer.Add(background);

        isInteractive = interactive;

        if (!string.IsNullOrEmpty(title))
        {
            TextSprite titleText = new TextSprite(title, 24f, new Vector2(2f, 2f), new Vector2(GameBase.Window.ScaledWidth() - 2, 0f), 0.92f, true, Color.White, true);
            overlayContainer.Add(titleText);
            bottomOffset = titleText.MeasureText().Y + titleText.Velocity.Y + 50f;
        }

        initializeOverlay();
    }

    public override void Initialize()
    {
    }

    public override void Update()
    {
        // While dimmed and with this binding on, the render settings are forced every frame;
        // DimAmount follows the background opacity, so the dim tracks its fade.
        if ((bool)ConfigBindings.EnableHitSounds && isDimmed)
        {
            RenderSettings.EnableSmoothing = true;
            RenderSettings.PixelTolerance = 0.004f;
            RenderSettings.EnableAnimations = false;
            RenderSettings.EnableDepthTest = false;
            RenderSettings.DimAmount = background.Opacity;
        }

        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Restores the saved render settings if finishClose has not already done so.
            if (isDimmed)
                setDimmed(false);
            closedHandler = null;
            overlayContainer.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Overlays currently shown; the game loop updates and draws them above the screen.
    /// </summary>
    internal static readonly List<FadeOverlay> Open = new List<FadeOverlay>();
    private static float savedDimAmount;
    private static bool savedSmoothing;
    private static bool savedAnimations = true;
    private static bool savedDepthTest;

    internal event EventHandler Closed
    {
        add { closedHandler += value; }
        remove { closedHandler -= value; }
    }

    private void initializeOverlay()
    {
        background.Opacity = 0f;
        // The background starts fully transparent and fades in over 200 ms.
        background.FadeIn(200, EasingType.None, 0);
        isVisible = true;
        hasFocus = true;
        setDimmed(true);
        Open.Add(this);
        KeyboardHandler.AddFilter(onKeyPressed);
    }

    // Escape closes the topmost overlay.
    private bool onKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Only the top dialog reacts, and only while not closing; returning true consumes the key.
        if (key != Microsoft.Xna.Framework.Input.Keys.Escape || isClosing || GameBase.TopDialog != this)
            return false;
        Close();
        return true;
    }

    private void setDimmed(bool dimmed)
    {
        // A repeated call does nothing, so the settings are saved once per dim and restored once.
        if (dimmed == isDimmed)
            return;
        isDimmed = dimmed;
        if (dimmed)
        {
            savedDimAmount = RenderSettings.DimAmount;
            savedSmoothing = RenderSettings.EnableSmoothing;
            savedAnimations = RenderSettings.EnableAnimations;
            savedDepthTest = RenderSettings.EnableDepthTest;
        }
        else
        {
            RenderSettings.DimAmount = savedDimAmount;
            RenderSettings.EnableSmoothing = savedSmoothing;
            RenderSettings.EnableAnimations = savedAnimations;
            RenderSettings.EnableDepthTest = savedDepthTest;
        }
    }

    /// <summary>
    /// Adds a full-width button at bottomOffset and moves bottomOffset below it. A dismissing
    /// button closes the overlay before its handler runs.
    /// </summary>
    internal void AddButton(string text, Color colour, EventHandler onClick, bool dismiss = true, bool compact = false, bool fadeIn = true)
    {
        float height = compact ? 30f : 50f;
        // Buttons take 60% of the width and are centred; for a width of 640 that is 384 wide at x
        // 128.
        float width = GameBase.Window.ScaledWidth() * 0.6f;
        ArrowSelector button = new ArrowSelector(text, new Vector2((GameBase.Window.ScaledWidth() - width) / 2f, bottomOffset), new Vector2(width, height), 0.92f, colour,
            delegate(object sender, EventArgs e)
            {
                // A non-interactive overlay ignores buttons that do not dismiss it.
                if (!isInteractive && !dismiss)
                    return;
                if (dismiss)
                    Close();
                if (onClick != null)
                    onClick(this, e);
            });
        foreach (Sprite s in button.Sprites)
        {
            if (fadeIn)
            {
                s.Opacity = 0f;
                s.FadeIn(200, EasingType.None, 0);
            }
            sprites.Add(s);
        }
        overlayContainer.Add(button.Sprites);
        bottomOffset += height + 10f;
    }

    /// <summary>
    /// Draw skips the container while isVisible is false.
    /// </summary>
    internal void SetVisible(bool visible)
    {
        isVisible = visible;
        overlayContainer.Alpha = visible ? 0f : 1f;
    }

    /// <summary>
    /// Fades everything out, then removes and disposes the overlay; Closed fires once.
    /// </summary>
    internal void Close()
    {
        if (isClosing)
            return;
        isClosing = true;
        hasFocus = false;
        background.FadeOut(200, EasingType.None, 0);
        foreach (Sprite s in sprites)
            s.FadeOut(200, EasingType.None, 0);
        // The delay matches the 200 ms fade, so the overlay is removed once its sprites are
        // invisible.
        GameBase.Scheduler.AddDelayed(new fenvivik_common.Helpers.VoidDelegate(finishClose), 200, false);
    }

    private void finishClose()
    {
        // The overlay leaves Open and the key filter before Closed fires, then Dispose restores
        // the render settings.
        Open.Remove(this);
        KeyboardHandler.RemoveFilter(onKeyPressed);
        if (closedHandler != null)
            closedHandler(this, EventArgs.Empty);
        Dispose();
    }

    internal virtual void Draw()
    {
        if (isVisible)
            overlayContainer.Draw();
    }

    // The game loop calls these every frame, after the current screen.
    internal static void UpdateAll()
    {
        // Snapshots, so overlays opening or closing during a pass do not disturb the loop.
        foreach (FadeOverlay o in Open.ToArray())
            o.Update();
    }

    internal static void DrawAll()
    {
        foreach (FadeOverlay o in Open.ToArray())
            o.Draw();
    }
}
