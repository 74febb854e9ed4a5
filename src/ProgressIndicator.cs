/*
 * A horizontal slider built from a bar, a half-opacity fill that reaches the marker, and a
 * draggable marker sprite. The marker's X along the bar is the value's fraction of the range times
 * the width. A press on the bar or a click on the marker sets a held flag. While the flag is set,
 * each bar update maps the mouse X onto the range and reports changes through ChangedHandler,
 * passing true on release. Values from outside arrive through Update, which is ignored while the
 * marker is held.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class ProgressIndicator : IDisposable
{
    /// <summary>
    /// Receives true when the change is final: on release, or from Update with notify set.
    /// </summary>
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
    /// <summary>
    /// True while the marker is held. A press on the bar or a click on the marker sets it; release
    /// clears it.
    /// </summary>
    private bool newClickHelper;

    private bool processInput = true;
    internal double Scale = 1;

    // Flags
    private bool visible = true;

    /// <summary>
    /// Every sprite the slider owns; Dispose fades them all out together.
    /// </summary>
    internal List<Sprite> Children = new List<Sprite>();

    #endregion

    #region Constructors

    internal ProgressIndicator(SpriteManager2 spriteManager, double min, double max, double value, Vector2 position, int width)
    {
        IndicatorState state = new IndicatorState();
        state.Combo = width;
        state.Owner = this;

        // Save some parameters
        this.MinValue = min;
        MaxValue = max;
        // Value and InitialValue start from the given value passed through FactorialTable.Clamp
        // with the range.
        Value = InitialValue = FactorialTable.Clamp(value, MinValue, MaxValue);
        ComboNumber = state.Combo;

        // Initialise colours
        barColour = SkinResources.PrimaryAccentColor;

        // Initialise Widgets
        widgetBar = new ColoredCursor(fenvivik.GameBase.WhitePixel, position, 0.992f, barColour, state.Combo);
        widgetBar.IsClickable = true;
        widgetBar.FreeRotation = true;
        // Width in units times 1.6, and 1.5 high. The overlay starts at full width until
        // UpdateComponents sets it.
        widgetBar.Size = new Vector2(state.Combo * 1.6f, 1.5f);

        barOverlay = new Sprite(fenvivik.GameBase.WhitePixel, position, 0.991f, true, barColour);
        barOverlay.FreeRotation = true;
        barOverlay.IsClickable = true;
        barOverlay.Opacity = 0.5f;
        barOverlay.Size = new Vector2(state.Combo * 1.6f, 1.5f);

        // Made after widgetBar because GetMarkerPosition reads the bar's position.
        MainSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402560759), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.Centre, Origin2.Default, GetMarkerPosition(), 0.99f, true, barColour, null);
        MainSprite.IsClickable = true;
        MainSprite.AddClickHandler(new VoidDelegate(state.Toggle));

        // Add our spritemanager
        Children.Add(MainSprite);
        Children.Add(widgetBar);
        Children.Add(barOverlay);

        // Event handlers
        widgetBar.AddHoverHandler(new EventHandler(WidgetBarHovered));
        widgetBar.AddHoverLostHandler(new EventHandler(WidgetBarHoverLost));
        widgetBar.AddUpdateHandler(new EventHandler(WidgetBarUpdate));

        // Add our widgets to the game's spritemanager
        if (spriteManager != null)
        {
            spriteManager.Add(MainSprite);
            spriteManager.Add(widgetBar);
            spriteManager.Add(barOverlay);
        }

        UpdateComponents();
    }

    #endregion

    #region Disposal

    public void Dispose()
    {
        RemoveSprites();
    }

    #endregion

    /// <summary>
    /// The marker sits along the bar at the value's fraction of the range.
    /// </summary>
    private Vector2 GetMarkerPosition()
    {
        double range = MaxValue - MinValue;
        // A zero or negative range puts the marker at the bar's start. A range of 0 to 100, a
        // value of 25 and a width of 200 place it 50 units to the right.
        float fraction = range > 0 ? (float)((Value - MinValue) / range) : 0f;
        return widgetBar.Velocity + new Vector2(fraction * ComboNumber, 0f);
    }

    private void UpdateComponents(bool instant = true)
    {
        Vector2 target = GetMarkerPosition();
        if (instant)
            MainSprite.Velocity = target;
        else if (MainSprite.Velocity != target)
            MainSprite.MoveTo(target, 50);
        // The fill spans from the bar start to the marker: 50 units becomes 80 after the 1.6
        // factor.
        barOverlay.Size = new Vector2((target.X - widgetBar.Velocity.X) * 1.6f, 1.5f);
    }

    internal void Update(bool instant)
    {
        UpdateComponents(instant);
    }

    /// <summary>
    /// Sets the value from outside (ignored while the marker is held), optionally telling the
    /// handler.
    /// </summary>
    internal void Update(double value, bool instant, bool notify)
    {
        if (newClickHelper)
            return;
        Value = FactorialTable.Clamp(value, MinValue, MaxValue);
        UpdateComponents(instant);
        // With notify set, the change is reported as final with true.
        if (notify && ChangedHandler != null)
            ChangedHandler(true);
    }

    private void RemoveSprites()
    {
        // Stops WidgetBarUpdate from reacting once the slider is removed.
        visible = false;
        foreach (Sprite s in Children)
        {
            s.IsStatic = false;
            s.FadeOut(0);
        }
    }

    private void WidgetBarHovered(object sender, EventArgs e)
    {
        isMouseOverDragablePart = true;
    }

    private void WidgetBarHoverLost(object sender, EventArgs e)
    {
        isMouseOverDragablePart = false;
    }

    /// <summary>
    /// Each frame: a press on the bar grabs the marker; while held the value follows the mouse
    /// along the bar, and the release reports the final value.
    /// </summary>
    private void WidgetBarUpdate(object sender, EventArgs e)
    {
        if (!visible)
            return;
        if (processInput && isMouseOverDragablePart && InputState.leftButtonPressed)
            newClickHelper = true;
        if (newClickHelper)
        {
            Rectangle bar = widgetBar.DrawRectangle;
            double old = Value;
            if (bar.Width > 0)
                Value = FactorialTable.Clamp(MinValue + (MaxValue - MinValue) * (InputState.mousePosition.X - bar.X) / bar.Width, MinValue, MaxValue);
            bool released = !InputState.leftButtonHeld;
            if (released)
                newClickHelper = false;
            // Fires on release even when the value did not move, so the final value is reported
            // once.
            if (ChangedHandler != null && (released || Value != old))
                ChangedHandler(released);
        }
        // Runs every visible frame, so the marker and fill track Value.
        UpdateComponents(true);
    }

    private sealed partial class IndicatorState
    {
        public ProgressIndicator Owner;
        public int Combo;

        /// <summary>
        /// Grabs the marker: it follows the mouse until the button is released.
        /// </summary>
        internal void Toggle()
        {
            // Ignored when processInput is false.
            if (Owner.processInput)
                Owner.newClickHelper = true;
        }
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
