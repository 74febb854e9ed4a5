using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class ProgressIndicator : IDisposable
{
    internal delegate void VisibilityHandler(bool p0);

    #region Fields

    private bool isBreak;
    internal int ComboNumber;
    private bool positiveSampled;

    private Vector2 position;

    internal readonly double InitialValue;
    internal double Value;
    internal double MaxValue;
    internal double MinValue;

    internal bool IsActive;

    internal Sprite MainSprite;
    // Colours
    private Color barColour;

    private Sprite widgetBar;
    private Sprite barOverlay;
    internal VisibilityHandler ChangedHandler;
    private bool isMouseOverDragablePart;
    private bool newClickHelper;

    private bool processInput = true;
    internal double Scale = 1;

    // Flags
    private bool visible = true;

    internal List<Sprite> Children = new List<Sprite>();

    #endregion

    #region Constructors

    /// <summary>
    /// A draggable bar that clamps its value between min and max and registers its sprites with
    /// spriteManager when one is given.
    /// </summary>
    internal ProgressIndicator(SpriteManager2 spriteManager, double min, double max, double value, Vector2 position, int width)
    {
        IndicatorState state = new IndicatorState();
        state.Combo = width;
        state.Owner = this;

        // Save some parameters
        this.MinValue = min;
        MaxValue = max;
        // InitialValue keeps the clamped starting value; for example, value 150 with max 100
        // starts at 100.
        Value = InitialValue = FactorialTable.Clamp(value, MinValue, MaxValue);
        ComboNumber = state.Combo;

        // Initialise colours
        barColour = SkinResources.PrimaryAccentColor;

        // Initialise Widgets
        widgetBar = new ColoredCursor(fenvivik.GameBase.WhitePixel, position, 0.992f, barColour, state.Combo);
        widgetBar.IsClickable = true;
        widgetBar.FreeRotation = true;
        // The bar width is the given width times 1.6, the same 1.6 scale other panels use.
        widgetBar.Size = new Vector2(state.Combo * 1.6f, 1.5f);

        // The overlay is drawn just in front of the bar and at half opacity.
        barOverlay = new Sprite(fenvivik.GameBase.WhitePixel, position, 0.991f, true, barColour);
        barOverlay.FreeRotation = true;
        barOverlay.IsClickable = true;
        barOverlay.Opacity = 0.5f;
        barOverlay.Size = new Vector2(state.Combo * 1.6f, 1.5f);

        // The marker's position is derived from the value, so Value and the limits must be set
        // first.
        MainSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402560759), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.Centre, Origin2.Default, GetMarkerPosition(), 0.99f, true, barColour, null);
        MainSprite.IsClickable = true;
        // A click on the marker toggles the indicator state.
        MainSprite.AddClickHandler(new VoidDelegate(state.Toggle));

        // Add our spritemanager
        Children.Add(MainSprite);
        Children.Add(widgetBar);
        Children.Add(barOverlay);

        // Event handlers
        widgetBar.AddHoverHandler(new EventHandler(WidgetBarHovered));
        widgetBar.AddHoverLostHandler(new EventHandler(WidgetBarHoverLost));

        // Add our widgets to the game's spritemanager
        if (spriteManager != null)
        {
            spriteManager.Add(MainSprite);
            spriteManager.Add(widgetBar);
            spriteManager.Add(barOverlay);
        }

        // Brings sprite positions in line with the starting value.
        UpdateComponents();
    }

    #endregion

    #region Disposal

    /// <summary>
    /// Disposal removes the sprites from display.
    /// </summary>
    public void Dispose()
    {
        RemoveSprites();
    }

    #endregion

    private sealed partial class IndicatorState
    {
        public ProgressIndicator Owner;
        public int Combo;
    }

    internal sealed class ColoredCursor : Sprite
    {
        private float limit;

        internal ColoredCursor(pTexture texture, Vector2 position, float depth, Color widgetBarColour, float limit)
            : base(texture, position, depth, true, widgetBarColour)
        {
            this.limit = limit;
        }
    }
}
