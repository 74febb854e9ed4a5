/*
 * A drawable component that sets up a header only when InputState.IsCapturing() is true at
 * Initialize. It puts a dim header bar and a gray square at the top of the screen. If a finished
 * score is stored and no play is running, it writes that score, max combo and accuracy into the
 * header. The sprite manager is created before the capture check, so Draw and Dispose have it
 * either way. Update reactivates the status box with fixed text once 5 seconds have passed since
 * the time recorded at setup.
 */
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
    /// <summary>
    /// Set by ShowResults, so the results are written at most once.
    /// </summary>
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
        // Without capture, setup and base.Initialize are skipped and only an empty sprite manager
        // exists.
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
        // Nothing is drawn while the game is minimized or while the lag simulation setting is on.
        if (fenvivik.GameBase.IsMinimized || (bool)ConfigBindings.DebugSimulateLag)
            return;

        sprites.Draw();

        base.Draw();
    }

    public override void Update()
    {
        // Needs a status box that is inactive, and 5000 ms passed on TimingHelper's clock since
        // lastUpdate.
        if (statusBox != null && !statusBox.IsActive() && TimingHelper.CurrentTime - lastUpdate > 5000)
        {
            statusBox.SetText(StringTable.Lookup(1402535290));
            statusBox.SetActive(true);
        }

        base.Update();
    }

    /// <summary>
    /// Static delegate slots and one shared instance.
    /// </summary>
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

    /// <summary>
    /// A dim header bar across the top of the play.
    /// </summary>
    private void SetupSprites()
    {
        HeaderSprite = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, Vector2.Zero, 0.9f, true, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 160), null);
        // Window width times 1.6 wide, and scanLineHeight (80) high.
        HeaderSprite.Size = new Vector2(fenvivik.GameBase.Window.GetWidth() * 1.6f, scanLineHeight);
        collection.Add(HeaderSprite);
        sprites.Add(HeaderSprite);
    }

    /// <summary>
    /// The mode button at the header's right; clicking it toggles whether the results are shown.
    /// </summary>
    private void SetupControlPanel()
    {
        // A 30 by 30 gray square, 10 units in from the top-right corner, kept in collection as
        // well as in the sprite manager.
        modeButton = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.TopRight, Anchor.TopRight, Origin2.Game, new Vector2(10f, 10f), 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.Gray, null);
        modeButton.Size = new Vector2(30f, 30f);
        collection.Add(modeButton);
        sprites.Add(modeButton);
        // Starts the 5-second timer that Update checks.
        lastUpdate = TimingHelper.CurrentTime;
    }

    private bool ShouldShowResults()
    {
        // Requires a stored score, no play running, and results not yet shown.
        return !modeActivated && Player.CurrentScore != null && !Player.IsPlaying;
    }

    /// <summary>
    /// The finished play's score, combo and accuracy in the header.
    /// </summary>
    private void ShowResults()
    {
        Score score = Player.CurrentScore;
        // A score of 1234567, combo of 512 and accuracy of 0.9876 read as 1,234,567  512x  98.76%,
        // with separators from the game's NumberFormat.
        TextSprite text = new TextSprite(string.Format(fenvivik.GameBase.NumberFormat, "{0:N0}  {1}x  {2:0.00}%", score.TotalScore, score.MaxCombo, score.GetAccuracy() * 100), 16f, new Vector2(controlLeftOffset + 10f, 10f), Vector2.Zero, 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        collection.Add(text);
        sprites.Add(text);
        modeActivated = true;
    }
}
