using System.Collections.Generic;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class ComboBanner : ComponentHost
{
    private TextSprite titleText;
    private TextSprite valueText;
    private TextSprite subText;
    private Color red = new Color(255, 36, 0);
    private Color orange = new Color(255, 149, 24);
    private Color yellow = new Color(255, 204, 34);
    private Color green = new Color(172, 220, 25);
    private List<Sprite> sprites = new List<Sprite>();
    private double lastUpdate;
    private bool visible;
    private bool isSpecial;
    private Dictionary<object, float> targetValues = new Dictionary<object, float>();
    private Dictionary<object, float> currentValues = new Dictionary<object, float>();
    private SpriteManager2 spriteManager = new SpriteManager2(true) { IsTransparent = true };
    private double startTime;
    private Sprite background;
    private Sprite glow;
    private pTexture texture = TextureLoader.Load(StringTable.Lookup(1402554180), SkinSource.Fenvivik, null);
    private FrameProfiler profiler;
    private bool active;
    private string text;
    private readonly float offset;
    private double displayValue;

    internal ComboBanner(FrameProfiler profiler, string text, float offset = 0f) : base(true)
    {
        this.text = text;
        // The special look depends on the exact text passed in.
        isSpecial = text == StringTable.Lookup(1402496649);
        this.offset = offset;
        Initialise();
        // Subscribes to the profiler's frame updates and to cursor-rotation changes; these must be
        // removed on teardown, or the banner stays referenced.
        this.profiler = profiler;
        profiler.Add(OnFrame);
        ConfigBindings.EnableCursorRotation.ValueChanged += OnCursorRotationChanged;
        UpdateLayout();
    }
}
