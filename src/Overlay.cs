/*
 * Holds a storyboard overlay: three sprite layers for background, middle and foreground items, a
 * content layer with two mirrored static sprites, and lists of timeline markers and playback
 * samples. The constructor makes the new overlay the static Current and scales the content sprites
 * to the window. Add and Remove route each item to the right list and layer, and Update flags
 * whether anything is held. The draw methods paint the background layer first, then the other two.
 * Dispose frees the video children and all four layers and clears the static state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics.Skinning;
using fenvivik_common.Helpers;

internal sealed partial class Overlay : IDisposable
{
    internal static Overlay Current;
    internal static Microsoft.Xna.Framework.Graphics.Color AccentColour;

    internal bool IsActive;

    internal TimelineItem Ticker;
    internal static BreakPeriod HoveredItem;
    internal static bool IsFading;
    private static float fadeProgress = 0f;

    private float offset = 0f;
    private readonly Sprite bottomBar;
    private readonly Sprite topBar;

    internal List<BreakPeriod> Items;
    internal List<TimelineItem> Markers;
    internal List<PlaybackPoint> Entries;
    private bool topVisible = true;
    private bool topFading = false;
    private bool bottomVisible = true;
    private bool bottomFading = false;
    private bool wasActive = false;
    internal SpriteManager2 PrimaryLayer;

    internal SpriteManager2 SecondaryLayer;
    internal SpriteManager2 TertiaryLayer;
    /// <summary>
    /// Starts at a scale of 0; the constructor gives its sprites their own scale.
    /// </summary>
    internal SpriteManager2 ContentLayer = new SpriteManager2(true)
    {
        Scale = 0f
    };

    internal List<VideoSprite> Children = new List<VideoSprite>();

    internal static bool isPlayerReady = false;

    internal static bool Enabled = true;
    internal static bool ShowSubtitles;
    internal static int IdleTime;

    internal static void SetEnabled(bool enabled)
    {
        Enabled = enabled;
    }

    internal static void SetSubtitles(bool show)
    {
        ShowSubtitles = show;
    }

    internal List<TimelineItem>[] LeftColumns;
    internal List<TimelineItem>[] RightColumns;

    internal bool[] ColumnsVisible;

    internal bool IsInteractive = false;
    public int ScrollIndex = 0;
    public int ScrollOffset = 0;

    private readonly HitObjectManager manager;
    public bool IsAnimating = false;
    public bool IsCollapsed = false;

    private int lastIndex;
    private int lastTime;
    private bool hasStarted;
    private static BeatmapSource source;
    private static SampleSet sampleSet;
    private static VoidDelegate onShow;
    private static VoidDelegate onHide;
    private float scale = 1f;

    internal Overlay(HitObjectManager manager)
    {
        // The newest overlay replaces any earlier one as Current; Dispose sets it back to null.
        Current = this;
        this.manager = manager;
        AccentColour = new Microsoft.Xna.Framework.Graphics.Color(163, 162, 255);
        // Both bars span the full window width and an eighth of its height, do not scale with the
        // window and start fully transparent; the bottom bar is placed at y 420.
        this.topBar = new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(0f, 0f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentBlack, null)
        {
            ScaleWithWindow = false,
            Size = new Vector2((float)GameBase.Window.Width, GameBase.Window.Height * 0.125f)
        };
        this.bottomBar = new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Game, new Vector2(0f, 420f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentBlack, null)
        {
            ScaleWithWindow = false,
            Size = new Vector2((float)GameBase.Window.Width, GameBase.Window.Height * 0.125f)
        };
        this.ContentLayer.Add(new Sprite(TextureLoader.Load(StringTable.Lookup(1402519373), SkinSource.ExceptBeatmap, null), SpriteType.NativeScaled, Anchor.TopRight, Origin2.Game, new Vector2(-319.5f, 0f))
        {
            IsStatic = true,
            gzt = true
        });
        SpriteManager2 layer = this.ContentLayer;
        // A horizontally flipped copy of the same texture mirrors the first sprite on the opposite
        // side.
        Sprite arrow = new Sprite(TextureLoader.Load(StringTable.Lookup(1402519373), SkinSource.ExceptBeatmap, null), SpriteType.NativeScaled, Anchor.TopLeft, Origin2.Game, new Vector2(319.5f, 0f));
        arrow.FlipHorizontal = true;
        arrow.IsStatic = true;
        arrow.gzt = true;
        layer.Add(arrow);
        // Enlarges the content sprites once half the scaled width exceeds 684: a GetWidth() of
        // 1000 gives 1 + 116/170, about 1.68, while 855 or less keeps 1.
        float arrowScale = 1f + Math.Max(0f, GameBase.Window.GetWidth() * 1.6f / 2f - 172f - 512f) / 170f;
        this.ContentLayer.Items.ForEach(delegate (Drawable2 spr)
        {
            ApplyArrowScale(spr, arrowScale);
        });
        this.Initialize();
    }

    private static bool showWarning = true;
    private static bool showArrows = true;
    internal static int eam = (int)ConfigBindings.WindowHeight;
    internal static int ean = (int)ConfigBindings.MaxFrameRate;
    private static float arrowOffset = 0f;

    public void Dispose()
    {
        // The video children are disposed and the list is cleared before the layers are disposed.
        foreach (VideoSprite current in this.Children)
        {
            current.Dispose();
        }
        this.Children.Clear();

        if (this.SecondaryLayer != null)
        {
            this.SecondaryLayer.Dispose();
        }
        if (this.PrimaryLayer != null)
        {
            this.PrimaryLayer.Dispose();
        }
        if (this.TertiaryLayer != null)
        {
            this.TertiaryLayer.Dispose();
        }
        if (this.ContentLayer != null)
        {
            this.ContentLayer.Dispose();
        }

        // Static state is cleared so that a later overlay starts without the previous callbacks or
        // sources.
        sampleSet = null;
        source = null;
        onShow = null;
        onHide = null;
        Overlay.Current = null;
    }

    /// <summary>
    /// Exposes the same Entries list, not a copy.
    /// </summary>
    internal IEnumerable<PlaybackPoint> Samples => Entries;

    /// <summary>
    /// Base depth of a storyboard layer: background lowest, foreground highest.
    /// </summary>
    internal static float GetDepth(LayerType layer)
    {
        // Depth grows by 0.2 per enum step: a layer whose value is 2 sits at 0.5.
        return 0.1f + (int)layer * 0.2f;
    }

    private void Initialize()
    {
        // Called once from the constructor; Add, Remove and the draw methods need these lists and
        // layers.
        Items = new List<BreakPeriod>();
        Markers = new List<TimelineItem>();
        Entries = new List<PlaybackPoint>();
        PrimaryLayer = new SpriteManager2(true);
        SecondaryLayer = new SpriteManager2(true);
        TertiaryLayer = new SpriteManager2(true);
    }

    private static void ApplyArrowScale(Drawable2 sprite, float arrowScale)
    {
        sprite.Scale = arrowScale;
    }

    /// <summary>
    /// A storyboard event or sample joins the overlay; its sprite goes on its layer's sprites.
    /// </summary>
    internal void Add(TimelineItem item)
    {
        PlaybackPoint sample = item as PlaybackPoint;
        if (sample != null)
        {
            // Samples go only into Entries, once each, and never onto a sprite layer.
            if (!Entries.Contains(sample))
                Entries.Add(sample);
            return;
        }
        if (Markers.Contains(item))
            return;
        Markers.Add(item);
        // The list is sorted again on every add, so TimelineItem must be comparable or List.Sort
        // throws.
        Markers.Sort();
        // Foreground items go to TertiaryLayer, Background items to PrimaryLayer, and any other
        // group to SecondaryLayer.
        if (item.Sprite != null)
            (item.Group == LayerType.Foreground ? TertiaryLayer : item.Group == LayerType.Background ? PrimaryLayer : SecondaryLayer).Add(item.Sprite);
    }

    internal void Remove(TimelineItem item)
    {
        PlaybackPoint sample = item as PlaybackPoint;
        if (sample != null)
        {
            Entries.Remove(sample);
            return;
        }
        Markers.Remove(item);
        if (item.Sprite != null)
        {
            // The layer an item went to is not recorded, so its sprite is removed from all three.
            PrimaryLayer.Remove(item.Sprite);
            SecondaryLayer.Remove(item.Sprite);
            TertiaryLayer.Remove(item.Sprite);
        }
    }

    /// <summary>
    /// Per-frame update of the storyboard layers.
    /// </summary>
    internal void Update()
    {
        IsActive = Markers.Count > 0 || Entries.Count > 0;
    }

    internal void DrawBackground()
    {
        PrimaryLayer.Draw();
    }

    internal void DrawForeground()
    {
        SecondaryLayer.Draw();
        TertiaryLayer.Draw();
    }
}
