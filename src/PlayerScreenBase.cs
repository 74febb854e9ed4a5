/*
 * A results screen for the score just played or the replay being watched, plus a BeatmapEntry2
 * helper ordered by SortKey. Initialize picks the session through LoadSession, makes sure the
 * matching beatmap is current, builds the sliding panel and sprite layers, fills them through
 * LoadOverlay, LoadSprites and LoadScore, and starts the intro; if there is no score, no session
 * or no beatmap it switches to the menu instead. Update reveals the session's display code one
 * character per 500 ms, and Exit either leaves for the next mode or skips straight to the finished
 * layout. Dispose removes the subscriptions and releases the session and sprite managers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class BeatmapEntry2 : IComparable<BeatmapEntry2>
{
    internal fenvivik.GameplayElements.Beatmaps.Beatmap Beatmap;

    internal string FileName;
    internal string Title;

    internal double SortKey;

    internal BeatmapEntry2()
    {
    }

    public override string ToString()
    {
        return Title;
    }

    public int CompareTo(BeatmapEntry2 other)
    {
        // Ascending by SortKey; a null other throws NullReferenceException.
        return SortKey.CompareTo(other.SortKey);
    }
}

internal partial class PlayerScreenBase : ContainerComponent
{
    private ScaleTracker introSample;
    protected Sprite Caption;
    protected Sprite Subtitle;
    protected Sprite Footer;
    protected bool Finished;
    /// <summary>
    /// Tracks whether OnSessionCompleted is subscribed, so LoadSession adds it once and Dispose
    /// removes it only if added.
    /// </summary>
    protected bool HasHitListener;
    private ResultsScreen resultsScreen;
    protected bool introStarted;
    protected CurveGraph Overlay;
    protected DigitSprite Counter;
    protected Sprite Backdrop;

    /// <summary>
    /// The shown score, set by LoadSession and released by Dispose unless a replay is playing.
    /// </summary>
    protected internal Score Session;
    protected SpriteManager2 ForegroundSprites;
    protected SpriteManager2 HudSprites;
    protected SpriteManager2 ResultSprites;
    /// <summary>
    /// Base time for the code reveal; Initialize sets it 300 ms ahead and Exit back-dates it.
    /// </summary>
    protected int StartTime;
    protected string DisplayCode;
    private Sprite logo;
    private Sprite hiddenSprite;
    private SlidingPanel panel;
    private ArrowSelector arrowSelector;
    private Sprite leftSprite;
    private Sprite rightSprite;
    /// <summary>
    /// Header sprites that StartIntro fades in together and Exit makes fully opaque.
    /// </summary>
    protected readonly List<Sprite> Sprites = new List<Sprite>();
    protected List<FadingLabel> Markers = new List<FadingLabel>();

    protected Sprite[] SlotSprites = new Sprite[10];

    internal PlayerScreenBase(fenvivik.Framework.Game game) : base(game)
    {
    }

    protected override void Dispose(bool disposing) {
        // panel, resultsScreen and the sprite managers are null-checked because Initialize can
        // return before creating them.
        if (introSample != null)
            introSample.Stop(true);

        TimingHelper.Reset();

        if (panel != null)
            panel.Dispose();

        KeyboardHandler.RemoveFilter(new KeyboardHandler.KeyPressFilter(OnKeyPressed));

        if (BeatmapManager.GetCurrent() != null) {
            BeatmapManager.GetCurrent().onlineScores.Clear();
        }
        if (resultsScreen != null) {
            resultsScreen.SetVisible(false);
            resultsScreen.Close();
        }
        if (Session != null) {
            if (Session.CursorPath != null) {
                Session.ClearCursorPath();
            }

            if (HasHitListener)
                Session.Completed -= new ObjectCallback(OnSessionCompleted);

            if (!InputState.IsReplaying())
                Session.Release();
        }

        // Player.CurrentScore is kept in the four ranking modes and cleared in all others.
        switch (GameBase.CurrentMode) {
            case FenvivikModes.Rank:
            case FenvivikModes.RankingVs:
            case FenvivikModes.RankingTagCoop:
            case FenvivikModes.RankingTeam:
                break;
            default:
                Player.CurrentScore = null;
                break;
        }

        GameBase.SpriteManager.Remove(Backdrop);

        if (HudSprites != null)
            HudSprites.Dispose();

        if (ResultSprites != null)
            ResultSprites.Dispose();

        if (ForegroundSprites != null)
            ForegroundSprites.Dispose();

        base.Dispose(disposing);
    }

    public override void Update()
    {
        // panel is null when Initialize switched to the menu, so Update and Draw do nothing then.
        if (panel == null) return;
        panel.Update();

        if (arrowSelector != null) {
            if (panel.ScrollOffset.Y > 20)
                arrowSelector.Show();
            else 
                arrowSelector.Hide();
        }

        // StartTime lies 300 ms ahead, so currentTime starts near -300 and integer division gives
        // 0. With currentTime 1200 the value is 2: the first two characters of DisplayCode show
        // and the rest are random digits, redrawn each frame.
        int currentTime = GameBase.Time - StartTime;
        int quartersSeconds = currentTime / 500;

        if (Counter != null) {
            string currentTimeString = String.Empty;
            for (int i = 0; i < DisplayCode.Length; i++)
            {
                if (i >= quartersSeconds)
                    currentTimeString += RandomSource.Next(0, 9).ToString()[0];
                else
                    currentTimeString += DisplayCode[i];
            }
            Counter.SetText(currentTimeString);
        }

        // Starts the intro once currentTime passes 4400 ms if nothing started it earlier.
        if (currentTime > 4400 && !introStarted)
            StartIntro();

        base.Update();
    }

    public override void Draw() {
        if (panel == null) return;
        base.Draw();

        // Draw order: base components, the foreground logo, the panel with the HUD, then the layer
        // holding the back button.
        ForegroundSprites.Draw();

        panel.Draw();

        ResultSprites.Draw();
    }

    public override void Initialize() {
        // Without a played or replayed score there is nothing to show, so the screen switches to
        // the menu.
        if (Player.CurrentScore == null && InputState.ReplayScore == null) {
            GameBase.ChangeMode(FenvivikModes.Menu, true, 0);
            return;
        }

        ForegroundSprites = new SpriteManager2(true);

        LoadSession();

        if (Session == null) {
            GameBase.ChangeMode(FenvivikModes.Menu, true, 0);
            return;
        }

        fenvivik.GameplayElements.Beatmaps.Beatmap b;

        // The session's BeatmapHash is compared with the beatmap file hash, and the matching
        // beatmap is loaded when it differs.
        if (BeatmapManager.GetCurrent() == null || (!string.IsNullOrEmpty(Session.BeatmapHash) && BeatmapManager.GetCurrent().fileHash != Session.BeatmapHash)) {
            // GetBeatmapByChecksum may return null; the current beatmap then stays as it was and
            // the check below decides.
            b = BeatmapManager.GetBeatmapByChecksum(Session.BeatmapHash);

            if (b != null)
                BeatmapManager.SetCurrent(b);
        }

        if (BeatmapManager.GetCurrent() == null) {
            GameBase.ChangeMode(FenvivikModes.Menu, true, 0);
            return;
        }

        resultsScreen = new ResultsScreen(this);

        // resultsScreen was just created, so the content height is window height × 1.875 − 60,
        // e.g. 768 gives 1380 px.
        panel = new SlidingPanel(new Microsoft.Xna.Framework.Rectangle(0, 0, GameBase.Window.GetWidth(), GameBase.Window.GetHeight()),
                                              new Vector2(GameBase.Window.GetWidth(), GameBase.Window.GetHeight() * (resultsScreen != null ? 1.875f : 1) - 60),
                                              true, 60, MatrixElement.Overlay);
        HudSprites = panel.FrontBuffer;

        ResultSprites = new SpriteManager2(true);

        BackOverlay backButton = new BackOverlay(new EventHandler(OnBackClicked), true, false);
        ResultSprites.Add(backButton.Elements);

        // Read before the lock resets it, because the check after the intro needs the value from
        // before this screen.
        bool beenSeen = InputState.ReplaySeen;

        lock (ReplayRecorder.SyncRoot)
        {
            InputState.SetReplaying(false);
            InputState.ReplaySeen = false;
            InputState.ReplayFrame = 0;
        }

        StartTime = GameBase.Time + 300;

        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(OnKeyPressed));

        InputState.RegisterHandler(GameState.Results, new fenvivik.Input.InputHandlerDelegate(LoadScore), MatrixElement.Overlay, InputMode.Default);

        logo = new Sprite(TextureLoader.Load(StringTable.Lookup(1402503884), fenvivik.Graphics.Skinning.SkinSource.Fenvivik, (fenvivik.Graphics.TextureAtlas)null), SpriteType.Widescreen, Anchor.Centre, Origin2.Default, new Vector2(180, SkinResources.UseNewLayout() ? 200 : 170), 0.05f, true, Microsoft.Xna.Framework.Graphics.Color.White, null);
        logo.Additive = true;

        // One full turn (2π) every 20000 ms, repeated through IsLooped.
        logo.Transformations.Add(new Transformation(TransformType.Rotation, 0, 2 * (float)Math.PI, GameBase.Time, GameBase.Time + 20000, EasingType.None));
        logo.Transformations[0].IsLooped = true;
        ForegroundSprites.Add(logo);

        Sprite approachCircle = new Sprite(TextureLoader.Load(StringTable.Lookup(1402503915), fenvivik.Graphics.Skinning.SkinSource.All, (fenvivik.Graphics.TextureAtlas)null), SpriteType.Widescreen, Anchor.TopRight, Origin2.Default, new Vector2(20, 0), 0.991f, true, Microsoft.Xna.Framework.Graphics.Color.White, null);
        approachCircle.PartOfLayout = SkinResources.UseNewLayout();
        HudSprites.Add(approachCircle);
        
        LoadOverlay();

        DisplayCode = string.Format(StringTable.Lookup(1402532206), Session.GetCode());

        Sprite background = new Sprite(GameBase.WhitePixel, SpriteType.Native, Anchor.TopLeft, Origin2.Default, new Vector2(0, 0), 0.99f, true, Microsoft.Xna.Framework.Graphics.Color.Black, null);

        background.Opacity = 0.8f;
        background.Size = new Vector2(GameBase.Window.GetWidth() * 1.6f, 96);
        background.PartOfLayout = true;
        HudSprites.Add(background);

        LoadSprites();
        
        LoadScore(Session);

        base.Initialize();

        // StartIntro sets introStarted, so the following check calls Exit(false) whenever the
        // replay had not been seen, which only jumps to the finished layout.
        if (!introStarted)
            StartIntro();

        if (introStarted && !beenSeen) {
            Exit(false);
            return;
        }

        // Counts true and false entries in HitFlags with cached predicates; the sample plays only
        // when trues outnumber falses, e.g. 6 against 4.
        int numNCkeys = Session.HitFlags.FindAll(ComboPredicateCache.ActivePredicate ?? (ComboPredicateCache.ActivePredicate = new Predicate<bool>(ComboPredicateCache.Instance.IsActive))).Count;
        int numNMkeys = Session.HitFlags.FindAll(ComboPredicateCache.InactivePredicate ?? (ComboPredicateCache.InactivePredicate = new Predicate<bool>(ComboPredicateCache.Instance.IsInactive))).Count;

        if (numNCkeys > numNMkeys)
            introSample = TimingHelper.PlaySample(StringTable.Lookup(1402490294), 100, fenvivik.Graphics.Skinning.SkinSource.All);
    }

    private readonly List<TextSprite> scoreLines = new List<TextSprite>();

    /// <summary>
    /// The score shown: the one just played, else the replay being watched.
    /// </summary>
    protected virtual void LoadSession()
    {
        Session = Player.CurrentScore ?? InputState.ReplayScore;
        if (Session != null && !HasHitListener)
        {
            Session.Completed += new ObjectCallback(OnSessionCompleted);
            HasHitListener = true;
        }
    }

    private void OnSessionCompleted(object sender) => LoadScore(Session);

    /// <summary>
    /// Input handler for the Results state: false without a session, otherwise reloads the lines
    /// and returns true.
    /// </summary>
    private bool LoadScore(object sender, EventArgs e)
    {
        if (Session == null)
            return false;
        LoadScore(Session);
        return true;
    }

    /// <summary>
    /// One line per figure of the score (score, combo, accuracy, each judgement count, rank), left aligned under the header.
    /// </summary>
    protected virtual void LoadScore(Score score)
    {
        // Earlier lines are removed first, so repeated calls from Initialize, the Completed event
        // and the input handler replace the lines instead of stacking them.
        foreach (TextSprite line in scoreLines)
            HudSprites.Remove(line);
        scoreLines.Clear();
        string[] lines = {
            score.TotalScore.ToString("N0"), score.MaxCombo + "x", (score.GetAccuracy() * 100).ToString("0.00") + "%",
            score.Count300.ToString(), score.Count100.ToString(), score.Count50.ToString(), score.CountGeki.ToString(), score.CountKatu.ToString(), score.CountMiss.ToString(),
            score.GetRank().ToString() };
        for (int i = 0; i < lines.Length; i++)
        {
            // Lines step 28 px from y = 110, so the tenth, the rank, sits at y = 362.
            TextSprite label = new TextSprite(lines[i], 18f, new Vector2(30f, 110f + i * 28f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            scoreLines.Add(label);
            HudSprites.Add(label);
        }
    }

    /// <summary>
    /// The hit-offset graph of the score, at the bottom left.
    /// </summary>
    protected virtual void LoadOverlay()
    {
        // Returning early with no offsets also avoids dividing by zero below.
        if (Session == null || Session.HitOffsets.Count == 0)
            return;
        double mean = 0;
        foreach (int offset in Session.HitOffsets)
            mean += offset;
        mean /= Session.HitOffsets.Count;
        double variance = 0;
        foreach (int offset in Session.HitOffsets)
            variance += (offset - mean) * (offset - mean);
        // Mean and population standard deviation, truncated to int: offsets −10, 0 and 10 give
        // mean 0 and √(200/3) ≈ 8.16, passed as 8.
        Overlay = new CurveGraph((int)mean, (int)Math.Sqrt(variance / Session.HitOffsets.Count), Session, new fenvivik.Graphics.Primitives.RectangleF(30f, 400f, 200f, 60f));
        HudSprites.Add(Overlay);
    }

    /// <summary>
    /// The header: beatmap title, artist and difficulty, and who played it when; the code counter sits at the right.
    /// </summary>
    protected virtual void LoadSprites()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = BeatmapManager.GetCurrent();
        Caption = new TextSprite(beatmap.GetDisplayArtist() + " - " + beatmap.GetDisplayTitle() + " [" + beatmap.difficultyName + "]", 22f, new Vector2(10f, 4f), 0.995f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        Subtitle = new TextSprite(beatmap.creator, 16f, new Vector2(10f, 34f), 0.995f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        Footer = new TextSprite(Session.PlayerName + " " + Session.Date.ToString(System.Globalization.CultureInfo.InvariantCulture), 16f, new Vector2(10f, 56f), 0.995f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        Counter = new DigitSprite(string.Empty, StringTable.Lookup(1402503884), 0f, SpriteType.Widescreen, Anchor.TopRight, Origin2.Default, new Vector2(10f, 60f), 0.995f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        Sprites.AddRange(new Sprite[] { Caption, Subtitle, Footer, Counter });
        foreach (Sprite sprite in Sprites)
        {
            // Start transparent so StartIntro can fade them in; Exit sets them fully opaque.
            sprite.Opacity = 0f;
            HudSprites.Add(sprite);
        }
    }

    /// <summary>
    /// Fades the header in; the score lines follow one after the other.
    /// </summary>
    protected void StartIntro()
    {
        introStarted = true;
        foreach (Sprite sprite in Sprites)
            sprite.FadeIn(400, EasingType.None, 0);
        for (int i = 0; i < scoreLines.Count; i++)
        {
            scoreLines[i].Opacity = 0f;
            // Staggered by 100 ms per line: the fourth line starts at 300 ms and is fully shown at
            // 600 ms.
            scoreLines[i].FadeIn(300, EasingType.None, 100 * i);
        }
    }

    /// <summary>
    /// Leaving goes back to song select; otherwise the intro is ended and everything shows at once.
    /// </summary>
    protected void Exit(bool leave)
    {
        if (leave)
        {
            // Replays go to the menu; otherwise an open LobbyMode room leads to MatchSetup and
            // anything else to SelectPlay.
            GameBase.ChangeMode(InputState.IsReplaying() ? FenvivikModes.Menu : LobbyMode.CurrentRoom != null ? FenvivikModes.MatchSetup : FenvivikModes.SelectPlay);
            return;
        }
        Finished = true;
        // Back-dates StartTime by 500 ms per character so the next Update reveals the whole code:
        // a length of 8 gives currentTime of at least 4000 and 8 revealed characters.
        StartTime = GameBase.Time - 500 * (DisplayCode ?? string.Empty).Length;
        foreach (Sprite sprite in Sprites)
            sprite.Opacity = 1f;
        foreach (TextSprite line in scoreLines)
            line.Opacity = 1f;
    }

    private void OnBackClicked(object sender, EventArgs e) => Exit(true);

    private bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Only Escape is handled; any other key returns false.
        if (key != Microsoft.Xna.Framework.Input.Keys.Escape)
            return false;
        Exit(true);
        return true;
    }

    [Serializable]
    private sealed partial class ComboPredicateCache {
        /// <summary>
        /// Built on first use and reused by later screens.
        /// </summary>
        public static Predicate<bool> ActivePredicate;
        public static Predicate<bool> InactivePredicate;
        public static readonly ComboPredicateCache Instance = new ComboPredicateCache();
        public ComboPredicateCache() {
        }

        internal bool IsActive(bool flag) => flag;

        internal bool IsInactive(bool flag) => !flag;
    }
}
