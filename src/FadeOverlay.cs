using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal partial class FadeOverlay : fenvivik.Framework.GameComponent
{
    internal float bottomOffset;
    internal bool isDimmed;
    internal bool isInteractive;
    internal bool isVisible;
    private bool isClosing;
    private EventHandler closedHandler;
    private EventHandler openedHandler;
    private bool hasFocus;
    internal Sprite background;
    internal Vector2 backgroundSize;
    /// <summary>
    /// Not lazy, so the overlay's sprites draw without waiting to be marked active.
    /// </summary>
    internal SpriteManager2 overlayContainer = new SpriteManager2(true) { IsLazy = false };
    /// <summary>
    /// Backdrop alpha out of 255; 235 leaves the screen behind faintly visible.
    /// </summary>
    private byte backgroundAlpha = 235;
    private List<Sprite> sprites = new List<Sprite>();

    internal FadeOverlay(string title, bool interactive) : base(GameBase.Instance)
    {
        background = new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, Vector2.Zero, 0.1f, true, new Color(0, 0, 0, backgroundAlpha), null);
        background.Size = new Vector2(GameBase.WindowSize.Width, GameBase.WindowSize.Height);
        background.IsClickable = true;
        overlayContainer.Add(background);

        isInteractive = interactive;

        if (!string.IsNullOrEmpty(title))
        {
            TextSprite titleText = new TextSprite(title, 24f, new Vector2(2f, 2f), new Vector2(GameBase.WindowSize.ScaledWidth() - 2, 0f), 0.92f, true, Color.White, true);
            overlayContainer.Add(titleText);
            // Content below the title starts after its measured height plus 50 pixels.
            bottomOffset = titleText.MeasureText().Y + titleText.Velocity.Y + 50f;
        }

        initializeOverlay();
    }

    public override void Initialize()
    {
    }

    public override void Update()
    {
        // While dimmed and the setting is on, render settings follow the backdrop opacity every
        // frame.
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
            // Undims before disposing so the dimmed state is never left set after the overlay is
            // gone.
            if (isDimmed)
                setDimmed(false);
            closedHandler = null;
            overlayContainer.Dispose();
        }

        base.Dispose(disposing);
    }
}
