/*
 * Keeps a depth-sorted list of drawables and draws it back to front through one quad batch shared
 * by every manager. It switches between normal and additive blending as items ask and clips to a
 * scissor area when one is set. After drawing, the same snapshot is hit-tested from the top down
 * for hover and clicks, and a click is held in static state until a later frame fires it. One
 * static lock guards the items of all managers; Draw copies them out under that lock. Each manager
 * joins the static Instances list when built and leaves it on Dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics.Primitives;
using fenvivik_common.Helpers;
using fenvivik.Graphics.Batches;
using fenvivik.Graphics.OpenGl;
using OpenTK.Graphics.ES20;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class SpriteManager2 : IDisposable
{
    internal static Sprite SharedSprite;
    internal bool IsDirty;
    internal float Alpha;
    internal float Depth;
    internal bool IsAlive;
    internal long Timestamp;
    internal float Progress;
    public static bool IsEnabled;
    private bool isDisposed;
    internal bool IsBusy;
    private bool needsSort;
    private int lastUpdate;
    internal Sprite Current;
    internal bool ClampToBounds;
    internal List<Drawable2> Items;
    internal RectangleF Area;
    internal Rectangle Bounds;
    internal bool IsExpanded;
    /// <summary>
    /// Counts constructions; Dispose does not lower it.
    /// </summary>
    internal static int Counter;
    /// <summary>
    /// Set to whichever manager drew last.
    /// </summary>
    internal static SpriteManager2 Latest;
    private bool useMask;
    private bool maskDirty;
    internal int Priority;
    internal bool IsEditable;
    private DrawContext drawContext;
    private bool blending;
    internal bool IsTransparent;
    private static int frameCount;
    private static bool isResizing;
    private bool registered;

    internal SpriteManager2() : this(false)
    {
    }

    private readonly ObjectTimeComparer timeComparer = new ObjectTimeComparer();
    internal float Scale = 1f;
    internal int creationTime = GameBase.Time;
    internal bool IsLazy = true;
    public float Opacity = 1f;
    private readonly List<Drawable2> pendingAdditions = new List<Drawable2>();
    private readonly Stack<Drawable2> removalStack = new Stack<Drawable2>();
    private readonly Queue<Drawable2> pendingQueue = new Queue<Drawable2>();
    internal bool IsInteractive = true;
    internal bool IsHitTestable = true;
    internal Vector2 Velocity = Vector2.Zero;
    internal Vector2 Offset = Vector2.Zero;
    internal Vector2 Acceleration = Vector2.Zero;
    internal RectangleF ScreenArea = new RectangleF(0f, 0f, 640f, 480f);
    internal float Layer = -1f;

    /// <summary>
    /// Setup with no area keeps the default screen area; the manager then follows window resizes
    /// and joins Instances under that list's own lock.
    /// </summary>
    internal SpriteManager2(bool widescreen)
    {
        Items = new List<Drawable2>();
        Setup(widescreen, null);
        GameBase.AddResizeHandler(new VoidDelegate(OnResize));
        lock (Instances)
        {
            Counter++;
            Instances.Add(this);
        }
    }

    /// <summary>
    /// One static lock guards the Items of every manager, so an Add on one manager waits for a Draw
    /// snapshot on another.
    /// </summary>
    internal static object SyncRoot = new object();
    internal static List<SpriteManager2> Instances = new List<SpriteManager2>();
    internal static RectangleF DefaultArea = new RectangleF(0f, 0f, 640f, 480f);
    internal static RectangleF FallbackArea = new RectangleF(0f, 0f, 640f, 480f);

    /// <summary>
    /// Cleanup is scheduled for the game thread instead of running on the finalizer thread.
    /// </summary>
    ~SpriteManager2()
    {
        GameBase.Scheduler.Add(new VoidDelegate(Cleanup), false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Created on the first GetBatch call and shared by all managers.
    /// </summary>
    private static QuadBatch<TexturedVertex2d> batch;
    /// <summary>
    /// A click found by HandleMouse waits here, with the game time it was found at, until a later
    /// Draw fires it; all managers share these fields.
    /// </summary>
    private static Sprite clickTarget;
    private static int clickFrameTime = -1;
    /// <summary>
    /// Set through SetInputLocked or UnlockInput; while set, it stops hover and click handling in
    /// every manager.
    /// </summary>
    private static bool inputLocked;

    /// <summary>
    /// Widescreen managers lay out across the whole window; an area replaces the screen area.
    /// </summary>
    internal void Setup(bool widescreen, RectangleF? area)
    {
        IsExpanded = widescreen;
        if (area.HasValue)
            ScreenArea = area.Value;
    }

    /// <summary>
    /// Shows a background texture filling the window behind everything else in this manager.
    /// </summary>
    internal void Load(fenvivik.Graphics.pTexture background)
    {
        // A null or zero-sized texture adds nothing.
        if (background == null || background.Width == 0 || background.Height == 0)
            return;
        Sprite sprite = new Sprite(background, SpriteType.Centre, Anchor.Centre, Origin2.Game, new Vector2(0f, 240f), 0f, true, Color.White);
        // Scale is the larger of (window width × 1.6) / texture width and 768 / texture height: a
        // 1366×768 texture with a window width of 1024 gets max(1.199, 1), about 1.2.
        float fill = Math.Max(GameBase.Window.GetWidth() * 1.6f / background.Width, 768f / background.Height);
        sprite.Scale = fill;
        Add(sprite);
    }

    private void OnResize()
    {
        // Sprites re-derive their origin position after the window changes size.
        foreach (Drawable2 d in Items)
            if (d is Sprite)
                ((Sprite)d).UpdateOriginPosition();
    }

    private void Cleanup()
    {
        Reset();
    }

    private void Dispose(bool disposing)
    {
        // A second Dispose returns at once; items are reset only when disposing is true.
        if (isDisposed)
            return;
        isDisposed = true;
        lock (Instances)
            Instances.Remove(this);
        if (disposing)
            Reset();
    }

    /// <summary>
    /// Inserts by Depth; equal depths keep the order they were added in.
    /// </summary>
    internal void Add(Drawable2 drawable)
    {
        if (drawable == null)
            return;
        lock (SyncRoot)
        {
            // Scans back from the end past deeper items: with depths 0.2, 0.5, 0.5 and 0.8, a new
            // 0.5 goes in at index 3, after the existing 0.5s.
            int i = Items.Count;
            while (i > 0 && Items[i - 1].Depth > drawable.Depth)
                i--;
            Items.Insert(i, drawable);
        }
    }

    internal void Add<T>(IEnumerable<T> drawables) where T : Drawable2
    {
        // Each item takes the lock on its own, so another thread may interleave between items.
        foreach (T d in drawables)
            Add(d);
    }

    internal void AddControl(Drawable2 drawable)
    {
        Add(drawable);
    }

    internal void AddControl<T>(IEnumerable<T> drawables) where T : Drawable2 => Add(drawables);

    internal void Remove(Drawable2 drawable)
    {
        // An item that is not in the list is ignored.
        lock (SyncRoot)
            Items.Remove(drawable);
    }

    internal void Reset(bool dispose = true)
    {
        lock (SyncRoot)
        {
            // When dispose is true, a sprite's texture is freed only if it has no AssetName, the
            // sprite is not ManualTexture, and the texture is not the shared white pixel;
            // Reset(false) only empties the list.
            if (dispose)
                foreach (Drawable2 d in Items)
                    if (d is Sprite && ((Sprite)d).Texture != null && ((Sprite)d).Texture.AssetName == null && !((Sprite)d).ManualTexture && ((Sprite)d).Texture != GameBase.WhitePixel)
                        ((Sprite)d).Texture.Dispose();
            Items.Clear();
        }
    }

    internal void SetClipRectangle(RectangleF area)
    {
        Area = area;
        // From now on Draw scissors to this area and HandleMouse ignores the mouse outside it.
        useMask = true;
    }

    /// <summary>
    /// Depth for a hit object at the given time: earlier objects lie above later ones.
    /// </summary>
    internal static float GetDepth(float time)
    {
        // At time 20000 the depth is 0.8 - 0.0002 = 0.7998; lower depths are inserted earlier and
        // drawn first, so later objects go underneath.
        return 0.8f - time / 100000000f;
    }

    /// <summary>
    /// The clip area (640x480 field units, centred in the window) in GL window pixels, whose
    /// origin is the bottom left.
    /// </summary>
    private System.Drawing.Rectangle GetClipRectangle()
    {
        float ratio = GameBase.Window.GetRatio();
        float x = (Area.X + (IsExpanded ? 0f : GameBase.Window.GetXOffset())) * ratio, y = Area.Y * ratio;
        System.Drawing.Rectangle viewport = FenvivikGlControl.ViewportRect;
        // With ratio 2, an X offset of 80, a 640×480 Area at (0, 0) and a 1440×960 viewport at (0,
        // 0): x = 160, y = 960 - 960 = 0, and the size is 1280×960. The y flip measures from the
        // viewport's bottom to the area's lower edge.
        return new System.Drawing.Rectangle(viewport.X + (int)x, viewport.Y + viewport.Height - (int)(y + Area.Height * ratio), (int)(Area.Width * ratio), (int)(Area.Height * ratio));
    }

    internal static float GetApproachDepth(float time)
    {
        // 0.01 deeper than its object, so it is drawn after the object and lies on top.
        return GetDepth(time) + 0.01f;
    }

    internal static void SetInputLocked(bool locked)
    {
        inputLocked = locked;
    }

    internal static void UnlockInput()
    {
        inputLocked = false;
    }

    internal QuadBatch<TexturedVertex2d> GetBatch()
    {
        if (batch == null)
            batch = new QuadBatch<TexturedVertex2d>(1000, 100);
        return batch;
    }

    internal Vector2 ToScreenOffset()
    {
        // The drift plus the fixed offset, converted to window pixels.
        return (Velocity + Offset) * GameBase.Window.GetRatio();
    }

    internal void DrawTexture(TextureGl texture, Vector2 position, Vector2 origin, Color colour, Vector2 scale, float rotation, Rectangle? source, bool additive)
    {
        // Queued quads are flushed before the blend function changes, since they would otherwise
        // be drawn with the new one; additive mode uses One as the destination factor.
        if (additive != blending)
        {
            GetBatch().Draw();
            blending = additive;
            FenvivikGlControl.SetBlendFunction(BlendingFactorSrc.SrcAlpha, additive ? BlendingFactorDest.One : BlendingFactorDest.OneMinusSrcAlpha);
        }
        texture.Draw(position, origin, colour, scale, rotation, source, GetBatch());
    }

    /// <summary>
    /// Runs the transformations of every item and drops expired ones, without drawing. Items on
    /// the song's clock stay unless the manager is busy (played forward), as the editor seeks back.
    /// </summary>
    internal void PreProcess()
    {
        lock (SyncRoot)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Update();
                // The i-- means the next item, which shifts into slot i, still gets checked.
                if (Items[i].IsExpired && (IsBusy || !Items[i].OnSongClock))
                    Items.RemoveAt(i--);
            }
        }
    }

    /// <summary>
    /// Draws back to front by depth and routes the mouse to the topmost clickable sprite; a click
    /// is delivered on the next frame so the topmost manager wins.
    /// </summary>
    internal void Draw()
    {
        // Fires the click stored on an earlier frame; the field is cleared first, so the click
        // fires once even if its handler draws again.
        if (clickTarget != null && clickFrameTime != GameBase.Time)
        {
            Sprite target = clickTarget;
            clickTarget = null;
            target.Click();
        }
        PreProcess();
        Latest = this;
        // Each Draw starts in normal blending, whatever the last manager left.
        blending = false;
        FenvivikGlControl.SetBlendFunction(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        Drawable2[] items;
        // A snapshot, so items added or removed during drawing do not affect this pass.
        lock (SyncRoot)
            items = Items.ToArray();
        if (useMask)
            FenvivikGlControl.SetScissor(GetClipRectangle());
        foreach (Drawable2 d in items)
            d.Draw(this);
        // Flushed while the scissor is still set, so the batch's last quads are clipped too.
        GetBatch().Draw();
        if (useMask)
            FenvivikGlControl.SetScissor(null);
        // Restores normal blending if the pass ended in additive mode.
        if (blending)
            FenvivikGlControl.SetBlendFunction(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        blending = false;
        if (IsInteractive && !inputLocked)
            HandleMouse(items);
    }

    private void HandleMouse(Drawable2[] items)
    {
        Vector2 mouse = new Vector2(InputState.mousePosition.X, InputState.mousePosition.Y);
        Sprite top = null, clicked = null;
        // Walks from the end of the depth-sorted list, so the topmost item comes first.
        for (int i = items.Length - 1; i >= 0; i--)
        {
            Sprite s = items[i] as Sprite;
            // With a clip area, the mouse in field units (divided by the ratio, less the X offset
            // unless widescreen) must also fall inside Area.
            bool hit = s != null && (s.IsClickable || s.HoverEffect != null) && s.Opacity > 0f && s.Visible && s.HitTest(mouse) && (!useMask || Area.Contains(mouse.X / GameBase.Window.GetRatio() - (IsExpanded ? 0f : GameBase.Window.GetXOffset()), mouse.Y / GameBase.Window.GetRatio()));
            // A clickable sprite with no click handler (a panel's hit area) lets the click through.
            if (hit && clicked == null && s.IsClickable && s.HasClickHandler)
                clicked = s;
            // Only the first hit is hovered; every other sprite, hit or not, is set unhovered.
            if (hit && top == null)
                top = s;
            else if (s != null)
                s.SetHovered(false);
        }
        if (top == null)
            return;
        top.SetHovered(true);
        // If no hit sprite has a click handler, the topmost hit is clicked when it is clickable.
        if (clicked == null && top.IsClickable)
            clicked = top;
        if (InputState.leftButtonPressed && clicked != null)
        {
            // A manager drawn later in the same frame overwrites this, so its target is the one
            // fired.
            clickTarget = clicked;
            clickFrameTime = GameBase.Time;
        }
    }
}
