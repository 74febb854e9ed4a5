/*
 * Drives a round volume control drawn from three sprite layers: a button with glow and progress
 * ring, the value text, and a label. Hover, click or Change activate it and fade the layers in; a
 * second without activity fades them out. Update eases the ring toward the bound value and prints
 * it as a percentage. Draw ties the ring's opacity, scale and position to the button before
 * drawing the layers. The onChange handler goes on the bindable; Release takes it off and disposes
 * the layers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Framework;
using fenvivik.Graphics.Skinning;
using fenvivik.Helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class VolumeSlider : DrawableGameComponent
{
    private readonly Sprite button;
    private readonly Sprite glow;
    private TextSprite valueText;
    private ProgressRing ring;
    private int lastActivityTime;
    private float displayedValue;
    private bool dragging;
    private BindableInt bindable;
    internal event EventHandler Clicked;
    internal event EventHandler ValueChanged;
    private float scale;
    private float labelWidth;
    private bool visible;
    private Color idleColour = Color.White;
    private Color buttonColour = Color.White;
    private SpriteManager2 buttonLayer = new SpriteManager2(true) { IsTransparent = true };
    private SpriteManager2 valueLayer = new SpriteManager2(true) { IsTransparent = true };
    private SpriteManager2 labelLayer = new SpriteManager2(true) { IsTransparent = true };

    internal VolumeSlider(BindableInt bindable, string label, Vector2 position, Vector2 labelOffset, float scale, bool visible,
        EventHandler onClick, EventHandler onChange, Color colour)
        : base(GameBase.Game)
    {
        SetActive(false);

        this.bindable = bindable;
        // onChange is hooked to the bindable and to this slider's ValueChanged event; Release
        // removes the latter's handlers from the bindable.
        bindable.ValueChanged += onChange;
        Clicked += onClick;
        ValueChanged += onChange;
        this.scale = scale;

        button = new Sprite(TextureLoader.Load(StringTable.Lookup(1402532384), SkinSource.Fenvivik, null), SpriteType.BottomRight, Anchor.Centre, Origin2.Game,
            position, 0.968f, true, buttonColour, null);
        button.IsClickable = true;
        button.OnHover += OnButtonHover;
        button.OnClick += OnButtonClick;
        buttonLayer.Add(button);

        glow = new Sprite(TextureLoader.Load(StringTable.Lookup(1402532809), SkinSource.Fenvivik, null), SpriteType.BottomRight, Anchor.Centre, Origin2.Game,
            position, 0.967f, true, new Color(colour.R, colour.G, colour.B, 0), null);
        buttonLayer.Add(glow);
        glow.Scale *= 0.95f;

        ring = new ProgressRing(true);
        ring.Radius = 50f;
        ring.Thickness = 8f;
        ring.Depth = 0.971f;
        ring.SetBackgroundColour(Color.TransparentBlack);
        ring.SetColour(colour);
        ring.SetBorderColour(new Color(16, 16, 16));
        buttonLayer.Add(ring);

        valueText = new TextSprite(string.Empty, 20f, position, 0.991f, true, colour) { Field = SpriteType.BottomRight, Origin = Anchor.Centre };
        valueText.SetShadow(true);
        valueLayer.Add(valueText);

        // The label sits 36 scaled units right of the button, moved back by labelOffset.
        TextSprite labelText = new TextSprite(label, 20f, new Vector2(position.X + 36f * scale, position.Y) - labelOffset, 0.991f, true, Color.White)
        {
            Field = SpriteType.BottomRight,
            Origin = Anchor.CentreLeft
        };
        labelText.SetBackgroundColour(new Color(32, 32, 32));
        labelText.padding = Vector4.One * 10f;
        labelLayer.Add(labelText);

        // Runs after every sprite is added: all start transparent, button-layer sprites (button,
        // glow, ring) take the slider's scale, and label sprites ignore clicks.
        valueLayer.Items.ForEach(ConfigureValueSprite);
        buttonLayer.Items.ForEach(ConfigureButtonSprite);
        labelLayer.Items.ForEach(ConfigureLabelSprite);

        SetVisible(visible);
    }

    public override void Update()
    {
        // The button takes clicks only when nothing is playing or the play is paused.
        button.IsClickable = !Player.IsPlaying || Player.IsPaused;

        // lastActivityTime is reset by each SetActive(true), so 1000 ms without one hides the
        // slider.
        if (IsActive() && GameBase.Time - lastActivityTime > 1000f)
            SetActive(false);

        if (IsActive())
        {
            // Ring and text only move once the button has nearly finished fading in.
            if (button.Opacity > 0.98f)
            {
                float target = bindable.Value / 100f;
                if (ring.Progress != target)
                {
                    float difference = ring.Progress - target;
                    if (Math.Abs(difference) < 0.0001)
                        ring.Progress = target;
                    else
                        ring.Progress = FactorialTable.Clamp(target + difference * (float)Math.Pow(0.99, GameBase.ElapsedMilliseconds), 0f, 1f);
                }

                // Printed from the ring, not the bindable, so the number counts along with the
                // animation.
                valueText.SetText(Math.Round(ring.Progress * 100f).ToString() + StringTable.Lookup(1402523636));
            }
        }
        else if (valueText.Opacity == 0f)
        {
            // Cleared only once the inactive slider's text has finished fading out.
            valueText.SetText(string.Empty);
        }

        base.Update();
    }

    public override void Draw()
    {
        // The ring shows late in the button's fade: button opacity 0.9 gives about 0.43.
        ring.Opacity = (float)Math.Pow(button.Opacity, 8d);
        if (ring.Opacity > 0f)
        {
            ring.Scale = button.Scale;
            ring.Velocity = new Vector2(button.Velocity.X, GameBase.Window.GetHeight() / 2 + button.Velocity.Y);
        }

        buttonLayer.Draw();
        valueLayer.Draw();
        labelLayer.Draw();

        base.Draw();
    }

    private bool active;

    internal bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// Shows the slider (fading its layers in) and restarts the idle timer, or fades it out.
    /// </summary>
    internal void SetActive(bool active)
    {
        // The timer restarts even when already active, which keeps repeated hovers or changes
        // showing the slider.
        if (active)
            lastActivityTime = GameBase.Time;
        // Only a real change of state restarts the fades.
        if (this.active == active)
            return;
        this.active = active;
        fadeLayer(buttonLayer, active);
        fadeLayer(valueLayer, active);
        fadeLayer(labelLayer, active && visible);
    }

    // Whether the label shows along with the slider; a hidden label still shows on hover.
    internal void SetVisible(bool visible)
    {
        this.visible = visible;
        // While inactive, this fades the label out even when visible is true.
        fadeLayer(labelLayer, active && visible);
    }

    private static void fadeLayer(SpriteManager2 layer, bool show)
    {
        foreach (Drawable2 d in layer.Items)
        {
            Sprite s = d as Sprite;
            if (s == null)
                continue;
            // Fades in over 200 ms and out over 400 ms; items that are not Sprite are left alone.
            if (show)
                s.FadeIn(200, EasingType.None, 0);
            else
                s.FadeOut(400, EasingType.None, 0);
        }
    }

    private void OnButtonHover(object sender, EventArgs e)
    {
        SetActive(true);
        // Shows the label even when SetVisible(false) keeps it out of SetActive.
        fadeLayer(labelLayer, true);
    }

    private void OnButtonClick(object sender, EventArgs e)
    {
        SetActive(true);
        if (Clicked != null)
            Clicked(this, e);
    }

    private void ConfigureValueSprite(Drawable2 d)
    {
        d.Opacity = 0f;
    }

    private void ConfigureButtonSprite(Drawable2 d)
    {
        d.Opacity = 0f;
        d.Scale *= scale;
    }

    private void ConfigureLabelSprite(Drawable2 d)
    {
        d.Opacity = 0f;
        d.IsClickable = false;
    }

    /// <summary>
    /// Moves the bound volume by the amount (kept within 0 to 100) and shows the slider.
    /// </summary>
    internal void Change(int amount)
    {
        SetActive(true);
        // Clamped to 0..100: 95 + 10 gives 100, and 3 - 5 gives 0.
        bindable.Value = Math.Max(0, Math.Min(100, bindable.Value + amount));
    }

    internal void Release()
    {
        bindable.ValueChanged -= ValueChanged;
        buttonLayer.Dispose();
        valueLayer.Dispose();
        labelLayer.Dispose();
    }
}
