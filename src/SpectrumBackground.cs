/*
 * Spawns square particles into its own sprite manager and pushes them upward at a speed driven by
 * an intensity value. Update does nothing once GameBase.DrawLastHz exceeds 20. Otherwise it fades
 * the manager's alpha, spawns batches while the tabbed-menus setting is on and the game is active,
 * lifts intensity from the low spectrum bands and then decays it, and steers each particle by that
 * speed and by cursor motion. Spawn first drops particles whose Y velocity is below -60. Turning
 * the setting off clears every particle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal sealed partial class SpectrumBackground : SpectrumVisualizer
{
    /// <summary>
    /// Also the batch size: Spawn runs while the counter is below it, so 2.3 spawns 3 particles.
    /// </summary>
    internal float intensity = 100;
    /// <summary>
    /// Added to intensity for the speed, so particles keep rising after intensity decays.
    /// </summary>
    internal float baseIntensity = 1;
    internal bool showSpectrumOverlay = true;
    internal bool useSpectrumBoost = true;
    internal bool adjustBrightness = true;
    internal bool adaptDimming = true;
    internal bool lowFrameRateSpawn = true;
    /// <summary>
    /// Smaller particles get a larger upward push: 0.2 + 1.4 * (1 - scale) gives 0.2 at scale 1 and
    /// 1.32 at scale 0.2.
    /// </summary>
    internal float fallAcceleration = 1.4f;

    bool Scale = true;
    /// <summary>
    /// Counts spawn checks and also picks the colour in Spawn.
    /// </summary>
    private long frame;
    private Vector2? lastPos;
    private SpriteManager2 sm = new SpriteManager2(true);
    private List<Color> Colours;

    public SpectrumBackground()
    {
        isEnabled = true;

        LoadColours(new List<Color>());

        ConfigBindings.EnableTabbedMenus.ValueChanged += new EventHandler(OnEnabledChanged);
    }

    protected override void Dispose(bool disposing)
    {
        ConfigBindings.EnableTabbedMenus.ValueChanged -= new EventHandler(OnEnabledChanged);
        sm.Dispose();
        base.Dispose(disposing);
    }

    public override void Draw()
    {
        sm.PreProcess();
        base.Draw();
    }

    public override void Update()
    {
        if (GameBase.DrawLastHz > 20)
            return;

        base.Update();

        if (adaptDimming)
        {
            if (BeatPulseBackdrop.IsActive())
                sm.Alpha = Math.Max(0, sm.Alpha - 0.01f * (float) GameBase.Time);
            else
                sm.Alpha = Math.Min(.6f, sm.Alpha + 0.01f * (float) GameBase.Time);
        }

        if ((bool) ConfigBindings.EnableTabbedMenus)
        {
            if (GameBase.IsActive)
            {
                // A batch comes every 10th check when lowFrameRateSpawn is set and DrawLastHz is
                // above 16.67, otherwise every 6th.
                if (frame++ % (lowFrameRateSpawn && GameBase.DrawLastHz > 16.666666666666668 ? 10 : 6) == 0)
                    for (int i = 0; i < intensity; i++)
                        Spawn(false);
            }
        }

        if (useSpectrumBoost)
        {
            float total = 0;
            const int max = 40;
            // Band k is weighted 2 * (40 - k) / 40, so band 0 counts double and band 39 counts
            // 1/20.
            for (int k = 0, j = max; k < max; j--, k++)
                total += 2*spectrumData[k]*j/max;

            // The boost is capped at 6 and only ever raises intensity.
            intensity = Math.Max(intensity, (float) Math.Min(total*1.5, 6));
        }

        if (Scale)
            intensity *= 1 - 0.05f*(float) GameBase.Time;

        // For example, base 1, intensity 3 and Time 2 give a speed of 4.
        float velocity = (baseIntensity + intensity)*(float) GameBase.Time*0.5f;

        foreach (Sprite p in sm.Items)
        {
            p.Velocity.Y -= velocity * (0.2f + fallAcceleration * (1 - p.Scale));

            if (!GameBase.Paused)
            {
                p.Velocity.Y += InputState.CursorVelocity.Y / GameBase.Window.GetScale() * (0.2f + (1 - p.Scale) / 1f) * 0.02f;
                p.Velocity.X += InputState.CursorVelocity.X / GameBase.Window.GetScale() * (0.2f + (1 - p.Scale) / 1f) * 0.02f;
            }

            // Below -50 the particle stops being static; below -60 the next Spawn removes it.
            if (p.Velocity.Y < -50)
                p.IsStatic = false;
        }

        if (adjustBrightness)
            sm.Scale = (float)Math.Pow(Math.Max(useSpectrumBoost ? 1 : 0, Math.Min(1, velocity / 10)), 3);
    }

    private bool useBackgroundColour;

    /// <summary>
    /// The colours new particles take in turn; none gives white.
    /// </summary>
    internal void LoadColours(List<Color> colours)
    {
        Colours = colours;
    }

    /// <summary>
    /// Particles take the backdrop's dark background colour instead of the loaded colours.
    /// </summary>
    internal void SetUseBackgroundColour(bool use)
    {
        useBackgroundColour = use;
    }

    /// <summary>
    /// Switching the effect off drops the particles on screen.
    /// </summary>
    private void OnEnabledChanged(object sender, EventArgs e)
    {
        if (!(bool)ConfigBindings.EnableTabbedMenus)
            while (sm.Items.Count > 0)
                sm.Remove(sm.Items[0]);
    }

    /// <summary>
    /// One particle below the screen (anywhere on it when initial) at a random x and size; particles
    /// that have risen off the top are removed first.
    /// </summary>
    private void Spawn(bool initial)
    {
        // Walks backwards so removals do not skip items.
        for (int i = sm.Items.Count - 1; i >= 0; i--)
            if (sm.Items[i].Velocity.Y < -60)
                sm.Remove(sm.Items[i]);
        float width = GameBase.Window.GetWidth(), height = GameBase.Window.GetHeight();
        // frame does not change within a batch, so every particle in a batch shares one colour.
        Color colour = useBackgroundColour ? new Color(40, 40, 40) : Colours == null || Colours.Count == 0 ? Color.White : Colours[(int)(frame % Colours.Count)];
        Vector2 position = new Vector2(RandomSource.NextFloat(0, width), initial ? RandomSource.NextFloat(0, height) : height + 20);
        Sprite p = new Sprite(GameBase.WhitePixel, position, 0.1f, false, colour) { Scale = RandomSource.NextFloat(0.2f, 1f), IsStatic = true, Opacity = 0.2f };
        // Sizes run from 3.2 px at scale 0.2 to 16 px at scale 1.
        p.Size = new Vector2(16f * p.Scale, 16f * p.Scale);
        lastPos = position;
        sm.Add(p);
    }
}
