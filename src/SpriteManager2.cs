using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics.Primitives;
using fenvivik_common.Helpers;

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
    internal static int Counter;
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

    /// <summary>
    /// Parameterless form is the non-widescreen case.
    /// </summary>
    internal SpriteManager2() : this(false)
    {
    }

    private readonly ObjectTimeComparer timeComparer = new ObjectTimeComparer();
    internal float Scale = 1f;
    /// <summary>
    /// Field initializers run before the constructor body, so creationTime is the game time at
    /// construction.
    /// </summary>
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

    internal SpriteManager2(bool widescreen)
    {
        Items = new List<Drawable2>();
        Setup(widescreen, null);
        GameBase.AddResizeHandler(new VoidDelegate(OnResize));
        // Registration is locked on Instances itself, not on SyncRoot, so any other code touching
        // Instances must take the same lock.
        lock (Instances)
        {
            Counter++;
            Instances.Add(this);
        }
    }

    internal static object SyncRoot = new object();
    internal static List<SpriteManager2> Instances = new List<SpriteManager2>();
    internal static RectangleF DefaultArea = new RectangleF(0f, 0f, 640f, 480f);
    internal static RectangleF FallbackArea = new RectangleF(0f, 0f, 640f, 480f);

    ~SpriteManager2()
    {
        // The finalizer defers cleanup to the scheduler instead of running it on the finalizer
        // thread.
        GameBase.Scheduler.Add(new VoidDelegate(Cleanup), false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
