using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik_common.Helpers;

internal sealed partial class RankingComponent : fenvivik.Framework.DrawableGameComponent
{
    private SpriteManager2 sprites;
    private TextBox2 statusBox;
    internal Sprite HeaderSprite;
    private Sprite linkSprite;
    private Sprite clearButton;
    private Sprite hideButton;
    private Sprite cancelButton;
    private Sprite backgroundButton;
    private Sprite modeButton;
    private bool modeActivated;

    private List<Sprite> collection = new List<Sprite>();
    private List<Sprite> graySpace = new List<Sprite>();

    private OptionControl optionControl;
    private int lastUpdate;
    private Player player;
    private bool isWarning;
    private CheckBox2 beatmapsOption;
    private CheckBox2 skinsOption;

    private CheckBox2 backgroundsOption;
    private int duration;
    private int segmentWidth;
    private int controlLeftOffset;
    private int controlLineMargin;
    private int controlTextOffset;

    private CheckBox2 storageOption;

    private Vector2 triggerPosition;
    private float scanLineHeight = 80;

    private float scanLineWidth = 420;

    private List<SortableEntry> queueItems = new List<SortableEntry>();

    private int lastIndex = -1;

    public RankingComponent(Player game) : base(fenvivik.GameBase.Instance) { player = game; }

    public override void Initialize()
    {
        sprites = new SpriteManager2(true);
        sprites.IsLazy = false;
        // Without capture only the sprite manager is made; other sprites and the base init are
        // skipped.
        if (!InputState.IsCapturing()) return;

        SetupSprites();
        SetupControlPanel();

        if (ShouldShowResults())
            ShowResults();

        base.Initialize();
    }

    protected override void Dispose(bool disposing)
    {
        sprites.Dispose();
        if (statusBox != null) statusBox.Dispose();

        base.Dispose(disposing);
    }

    public override void Draw()
    {
        // Nothing is drawn while minimised or when simulated lag is on.
        if (fenvivik.GameBase.IsMinimized || (bool)ConfigBindings.DebugSimulateLag)
            return;

        sprites.Draw();

        base.Draw();
    }

    public override void Update()
    {
        // After 5000 ms with no update, an idle status box shows a message and becomes active.
        if (statusBox != null && !statusBox.IsActive() && TimingHelper.CurrentTime - lastUpdate > 5000)
        {
            statusBox.SetText(StringTable.Lookup(1402535290));
            statusBox.SetActive(true);
        }

        base.Update();
    }

    [Serializable]
    private sealed class ImageCache
    {
        public static Action<Sprite> SpriteClicked;
        public static Action<Sprite> SpriteReleased;
        public static readonly ImageCache Instance = new ImageCache();
    }

    private sealed class ToggleState
    {
        public bool IsActive;
    }

    private sealed class RequestContext
    {
        public RankingComponent Owner;
        public pWebRequest request;
    }

    private sealed class CounterContext
    {
        public int Attempts;
    }
}
