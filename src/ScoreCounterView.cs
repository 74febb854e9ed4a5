/*
 * Builds a fill bar from skin textures. The constructor loads the bar's animation frames and an
 * overlay, and picks one of two layouts depending on where they were loaded from. It creates an
 * icon, the animated bar and a glow, adds them to the layer when one is given, and lays them out.
 * A caller sets Elapsed and IsVisible, then calls UpdateLayout to resize the bar, move the glow
 * and show or hide the sprites.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal partial class ScoreCounterView
{
    protected readonly AnimatedSprite2 Animation;
    protected internal readonly Sprite Icon;
    protected readonly Sprite Glow;
    protected readonly pTexture NormalTexture;
    protected readonly pTexture HoverTexture;
    protected readonly pTexture ActiveTexture;
    protected readonly SpriteManager2 Layer;
    internal int Index;
    internal double Elapsed;
    private double lastUpdate;
    private double fadeStart;
    private double fadeEnd;
    private Sprite hoverSprite;
    protected bool IsHit;
    protected readonly List<Sprite> Sprites = new List<Sprite>();
    internal bool IsVisible = true;
    internal double FadeRate = 0.02;
    private bool firstUpdate = true;

    internal ScoreCounterView(SpriteManager2 layer)
    {
        Layer = layer;

        pTexture[] frames = LoadFrames(StringTable.Lookup(1402535014));
        pTexture[] overlay = LoadFrames(StringTable.Lookup(1402534928));

        // True when the frames come from SkinSource.Fenvivik or the overlay from SkinSource.Skin;
        // it chooses the textures and offsets below.
        IsHit = frames[0].Source == SkinSource.Fenvivik || overlay[0].Source == SkinSource.Skin;

        if (IsHit)
        {
            // One particular asset is swapped for a single static texture.
            if (frames[0].AssetName == StringTable.Lookup(1402534970) && frames[0].Source == SkinSource.Fenvivik)
                frames = new pTexture[] { LoadTexture(StringTable.Lookup(1402535014)) };

            ActiveTexture = overlay[0];
            NormalTexture = overlay[0];
            HoverTexture = overlay[0];

            Animation = new AnimatedSprite2(frames, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, new Vector2(7.5f, 7.8f), 0.965f, true, Color.White, null);
            // Animation is set just above, so GetGlowX sees its width; with Elapsed still 0 the
            // glow starts at 7.5 times the window ratio.
            Glow = new Sprite(ActiveTexture, SpriteType.Native, Anchor.Centre, Origin2.Game, new Vector2(GetGlowX(), 10.625f * GameBase.Window.GetRatio()), 0.97f, true, Color.White, null);
            Glow.Additive = true;
        }
        else
        {
            ActiveTexture = LoadTexture(StringTable.Lookup(1402534946));
            NormalTexture = LoadTexture(StringTable.Lookup(1402535376));
            HoverTexture = LoadTexture(StringTable.Lookup(1402535416));

            Animation = new AnimatedSprite2(frames, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, new Vector2(3f, 10f), 0.965f, true, Color.White, null);
            Glow = new Sprite(ActiveTexture, SpriteType.Native, Anchor.Centre, Origin2.Game, new Vector2(0f, 10f * GameBase.Window.GetRatio()), 0.97f, true, Color.White, null);
        }

        Animation.FrameIndex = 0;
        Animation.ResetAnimation();
        Animation.Loop = true;

        Icon = new Sprite(LoadTexture(StringTable.Lookup(1402535327)), SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, Vector2.Zero, 0.96f, true, Color.White, null);

        Sprites.Add(Icon);
        Sprites.Add(Animation);
        Sprites.Add(Glow);

        // Without a layer the sprites are built but not added anywhere.
        if (layer != null)
            layer.Add(Sprites);

        UpdateLayout();
    }

    private static pTexture[] LoadFrames(string name)
    {
        return TextureLoader.LoadAnimation(name, SkinSource.All, true);
    }

    private static pTexture LoadTexture(string name)
    {
        return TextureLoader.Load(name, SkinSource.All, null);
    }

    /// <summary>
    /// The glow sits at the end of the filled part of the bar; Elapsed is the fill, 0..1.
    /// </summary>
    private float GetGlowX()
    {
        float start = IsHit ? 7.5f : 3f;
        // Worked example: IsHit, bar width 200, Elapsed 0.5 and ratio 1 give (7.5 + 100) × 1 =
        // 107.5. Elapsed is not clamped here as it is in UpdateLayout.
        return (start + (Animation != null ? Animation.TextureWidth : 0f) * (float)Elapsed) * GameBase.Window.GetRatio();
    }

    /// <summary>
    /// Fills the bar to Elapsed and moves the glow to its end; hidden views show nothing.
    /// </summary>
    internal void UpdateLayout()
    {
        // Only the width follows Elapsed, clamped to 0..1, so 1.3 shows a full bar.
        Animation.Size = new Vector2((float)System.Math.Max(0, System.Math.Min(1, Elapsed)), 1f);
        Glow.Velocity = new Vector2(GetGlowX(), Glow.Velocity.Y);
        // Opacity is set outright, with no fade.
        foreach (Sprite sprite in Sprites)
            sprite.Opacity = IsVisible ? 1f : 0f;
    }
}
