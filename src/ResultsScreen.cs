/*
 * Builds the overlay shown after play: a local-rank heading, a text box and check boxes, an
 * optional online ranking panel with its rank text, backdrop pieces and a row of ten stars. A
 * non-empty LastBeatmapHash sends a web request, and its answer makes the stars active and may
 * show a placement. Score submission only sets _rankReceived, and the next Update uses it to set
 * the rank text and refresh the ranking once. While the stars are active, Update lights every star
 * up to the hovered one. Dispose unsubscribes from the score.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik_common.Helpers;

internal sealed partial class ResultsScreen : FadeOverlay
{
    private readonly CheckBox2 _disabledCheckBox;
    private readonly int _rank;
    private readonly TextBox2 _inputTextBox;
    private readonly TextSprite _titleText;
    private readonly TextSprite _onlineRankText;
    private readonly bool _showOnlineRank;
    private readonly TextSprite _statusText;
    private readonly TextSprite _infoText;
    private readonly Score _score;
    /// <summary>
    /// A vertical cursor for the rows, starting at 20 and moved down 20 per row.
    /// </summary>
    private readonly int _offsetY;
    private bool _starsActive;
    internal CheckBox2 globalRankText;
    /// <summary>
    /// Set by onScoreSubmitted and cleared by Update once the rank text has been updated.
    /// </summary>
    private bool _rankReceived;
    private ArrowSelector _arrowSelector;
    /// <summary>
    /// Keeps GameBase.OnlineRanking.Refresh to one call for the overlay's lifetime.
    /// </summary>
    private bool _rankingRefreshed;
    private List<Sprite> _sprites;
    /// <summary>
    /// Holds only the upper, interactive sprite of each star pair.
    /// </summary>
    private readonly Sprite[] _stars = new Sprite[10];
    private int _selectedStar = -1;

    public ResultsScreen(PlayerScreenBase screen) : base(string.Empty, true)
    {
        _score = screen.Session;
        // A value of -1 or below is read as no local rank.
        _rank = ResourceCache.GetLocalRank(_score, true, true);

        // The rank request is sent only when LastBeatmapHash is not empty.
        if (ConfigBindings.LastBeatmapHash.Value.Length > 0)
        {
            pWebRequest request = new pWebRequest(BuildInfo.GetWebUrl() + StringTable.Lookup(1402504404) + (string)ConfigBindings.LastBeatmapHash + StringTable.Lookup(1402504441) + (string)ConfigBindings.ProxyHost + StringTable.Lookup(1402504431) + BeatmapManager.GetCurrent().fileHash);
            // The handler is attached before Perform, so the answer is not missed.
            request.Finished += onRankRequestFinished;
            request.Perform();
        }

        _offsetY = 20;

        int width = GameBase.Window.GetWidth();
        // x comes to width − 410: at width 1024, clippedWidth is −204 and x is (1024 + 204) / 2 =
        // 614.
        int clippedWidth = 820 - width;
        int x = (width - clippedWidth) / 2;
        bool hasRank = _rank > -1;

        // With a rank, the text reads the rank at size 22 in gold; without one, it shows another
        // looked-up string at size 18 in dark brown.
        TextSprite text = new TextSprite(hasRank ? StringTable.Lookup(1402504274) + _rank.ToString() + StringTable.Lookup(1402504313) : StringTable.Lookup(1402504421), hasRank ? 22 : 18, new Vector2(x, _offsetY), 0.95f, true, hasRank ? new Color(255, 203, 33) : new Color(64, 51, 8));
        text.Origin = Anchor.Centre;
        Transformation fadeIn = new Transformation(TransformType.Fade, 0f, 1f, 0, 400, EasingType.None);
        text.Transformations.Add(fadeIn);
        AddSprite(text);

        _offsetY += 20;

        text = new TextSprite(StringTable.Lookup(1402504217), 12f, new Vector2(x - 110, _offsetY), 0.95f, true, Color.White);
        _inputTextBox = new TextBox2((string)ConfigBindings.LastBeatmapHash, 12f, new Vector2(x - 10, _offsetY), 130f, 0.95f, false);
        _inputTextBox.Index = 20;

        // The two check boxes sit 160 px from the right edge, 25 px apart.
        int checkBoxX = width - 160;
        int checkBoxY = 10;
        globalRankText = new CheckBox2(StringTable.Lookup(1402504192), new Vector2(checkBoxX, checkBoxY), 0.95f, false);
        checkBoxY += 25;
        _disabledCheckBox = new CheckBox2(StringTable.Lookup(1402504228), new Vector2(checkBoxX, checkBoxY), 0.95f, BeatmapManager.GetCurrent().isDisabled);

        AddSprite(text);
        overlayContainer.Add(_inputTextBox.Children);
        overlayContainer.Add(globalRankText.Sprites);
        // The second check box is shown only for a beatmap with a positive id and a non-empty
        // hash.
        if (BeatmapManager.GetCurrent().beatmapId > 0 && ConfigBindings.LastBeatmapHash.Value.Length > 0)
        {
            overlayContainer.Add(_disabledCheckBox.Sprites);
        }

        // Online rank is shown only when submissionStatus is 4 or more, the hash is set and the
        // score is valid.
        _showOnlineRank = (int)BeatmapManager.GetCurrent().submissionStatus >= 4 && ConfigBindings.LastBeatmapHash.Value.Length > 0 && _score.IsValid();

        if (_showOnlineRank)
        {
            _offsetY += 20;
            // The ranking is placed a row lower and hidden until it is refreshed.
            GameBase.OnlineRanking.SetPosition(new Vector2(x - 100, _offsetY), false, 0);
            GameBase.OnlineRanking.SetVisible(false);
            overlayContainer.Add(GameBase.OnlineRanking.Sprites);

            // A submission state below 3 subscribes to SubmissionComplete and gives the text a
            // pulsing animation. Otherwise onScoreSubmitted is called at once.
            if ((int)_score.GetSubmissionState() < 3)
            {
                _score.SubmissionComplete += onScoreSubmitted;

                _onlineRankText = new TextSprite(StringTable.Lookup(1402504653), 22f, new Vector2(width / 2, 180f), Vector2.Zero, 1f, true, Color.White, false);
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, 0, 200, EasingType.Out));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 0f, 1.2f, 0, 200, EasingType.Out));
                // Scale goes 0→1.2 in 200 ms and settles to 1 by 1200. It then loops 1→1.1 over
                // 1200–2400 and back over 2400–3600, each step looped with Sequence 1200.
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 1.2f, 1f, 200, 1200, EasingType.Out));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 1f, 1.1f, 1200, 2400, EasingType.Out));
                _onlineRankText.Transformations[_onlineRankText.Transformations.Count - 1].IsLooped = true;
                _onlineRankText.Transformations[_onlineRankText.Transformations.Count - 1].Sequence = 1200;
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 1.1f, 1f, 2400, 3600, EasingType.In));
                _onlineRankText.Transformations[_onlineRankText.Transformations.Count - 1].IsLooped = true;
                _onlineRankText.Transformations[_onlineRankText.Transformations.Count - 1].Sequence = 1200;
                _onlineRankText.Origin = Anchor.Centre;
                overlayContainer.Add(_onlineRankText);
            }
            else
            {
                _onlineRankText = new TextSprite(StringTable.Lookup(1402504653), 22f, new Vector2(width / 2, 180f), Vector2.Zero, 1f, true, Color.White, false);
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, 0, 200, EasingType.Out));
                _onlineRankText.Origin = Anchor.Centre;
                overlayContainer.Add(_onlineRankText);

                // Sets _rankReceived, so the next Update fills in the rank text.
                onScoreSubmitted(_score);
            }
        }

        background.SetActive(true);
        // The backdrop stays clear: the results it lies over are read through it.
        background.Tint = Color.TransparentBlack;

        // White at alpha 220, shared by the three overlay pieces.
        Color c = new Color(255, 255, 255, 220);

        Sprite scoreOverlay;
        scoreOverlay = new Sprite(TextureLoader.Load(StringTable.Lookup(1402504607), SkinSource.Fenvivik, (TextureAtlas)null), new Vector2(168.75f, 0f), 0.5f, true, c);
        // At width 1024 this is (1024 − 343.75) × 1.6 = 1088.4 wide and 1 tall.
        scoreOverlay.Size = new Vector2((width - 343.75f) * 1.6f, 1f);
        AddSprite(scoreOverlay);

        scoreOverlay = new Sprite(TextureLoader.Load(StringTable.Lookup(1402504579), SkinSource.Fenvivik, (TextureAtlas)null), new Vector2(0f, 0f), 0.5f, true, c);
        AddSprite(scoreOverlay);

        scoreOverlay = new Sprite(TextureLoader.Load(StringTable.Lookup(1402504617), SkinSource.Fenvivik, (TextureAtlas)null), SpriteType.TopRight, Anchor.TopRight, Origin2.Absolute, new Vector2(0f, 0f), 0.5f, true, c, null);
        AddSprite(scoreOverlay);

        _statusText = new TextSprite(StringTable.Lookup(1402504526), 16f, new Vector2(width / 2, 355f), 0.98f, true, Color.White);
        _statusText.Origin = Anchor.Centre;
        _statusText.SetTextColour(Color.OrangeRed);
        overlayContainer.Add(_statusText);

        int offset = 25;
        // Each star is made twice at one spot. First comes a dim shadow at depth 0.98 with alpha
        // 50, then a transparent white sprite at 0.99, which replaces it in the array. The x is
        // width / 2 − 144 + 32i, so at width 1024 the stars run from 368 to 656.
        for (int i = 0; i < 10; i++)
        {
            _stars[i] = new Sprite(TextureLoader.Load(StringTable.Lookup(1402504558), SkinSource.Fenvivik, (TextureAtlas)null), SpriteType.Centre, Anchor.Centre, Origin2.Absolute, new Vector2(width / 2 - 144 + 32 * i, _statusText.Velocity.Y + offset), 0.98f, true, new Color(0, 0, 0, 50), null);
            _stars[i].Variant = i + 1;
            overlayContainer.Add(_stars[i]);

            _stars[i] = new Sprite(TextureLoader.Load(StringTable.Lookup(1402504558), SkinSource.Fenvivik, (TextureAtlas)null), SpriteType.Centre, Anchor.Centre, Origin2.Absolute, new Vector2(width / 2 - 144 + 32 * i, _statusText.Velocity.Y + offset), 0.99f, true, Color.TransparentWhite, null);
            _stars[i].Variant = i + 1;
            overlayContainer.Add(_stars[i]);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Removing the handler is harmless even when it was never added.
        _score.SubmissionComplete -= onScoreSubmitted;

        base.Dispose(disposing);
    }

    public override void Update()
    {
        // This runs once per received rank, since _rankReceived is cleared at the end.
        if (isDimmed && _rankReceived && _showOnlineRank)
        {
            // A positive position shows the place with a short scale bounce in yellow-green.
            // Otherwise a failure text turns orange-red and shakes.
            if (_score.Position > 0)
            {
                _onlineRankText.SetText(StringTable.Lookup(1402510081) + _score.Position.ToString() + StringTable.Lookup(1402510542));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 1f, 1.1f, GameBase.Time, GameBase.Time + 100, EasingType.Out));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Scale, 1.1f, 1f, GameBase.Time + 100, GameBase.Time + 200, EasingType.In));
                _onlineRankText.SetTextColour(Color.YellowGreen);
            }
            else
            {
                _onlineRankText.SetText(StringTable.Lookup(1402510534));
                _onlineRankText.FadeColour(Color.OrangeRed, 400);
                // Rotation goes 0→0.1→−0.1→0 over 200 ms, starting at the current game time.
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Rotation, 0f, 0.1f, GameBase.Time, GameBase.Time + 50, EasingType.None));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Rotation, 0.1f, -0.1f, GameBase.Time + 50, GameBase.Time + 150, EasingType.None));
                _onlineRankText.Transformations.Add(new Transformation(TransformType.Rotation, -0.1f, 0f, GameBase.Time + 150, GameBase.Time + 200, EasingType.None));
            }

            if (!_rankingRefreshed)
            {
                GameBase.OnlineRanking.Refresh();
                _rankingRefreshed = true;
            }

            _rankReceived = false;
        }

        if (_starsActive)
        {
            // Ends as the highest hovered index, or −1 when no star is hovered.
            int track = -1;
            for (int i = 0; i < 10; i++)
            {
                if (_stars[i].IsHovered())
                    track = i;
            }

            for (int i = 0; i < 10; i++)
            {
                // Stars up to the hovered one fade to white. The rest fade to their Parent cast to
                // Color, or to blue when Parent is null.
                _stars[i].FadeColour(i <= track ? Color.White : _stars[i].Parent == null ? new Color(35, 162, 255) : (Color)_stars[i].Parent, 100, false, EasingType.None);
            }
        }
    }

    private void AddSprite(Sprite sprite)
    {
        overlayContainer.Add(sprite);
    }

    /// <summary>
    /// A successful answer opens the star rating: the stars fade in and follow the cursor. The
    /// answer is the player's place among the beatmap's online scores, shown where the online rank
    /// goes when no submission shows it.
    /// </summary>
    private void onRankRequestFinished(pWebRequest request, System.Exception e)
    {
        // An error or an empty reply leaves the stars inactive.
        if (e != null || string.IsNullOrEmpty(request.ResponseString))
            return;
        // The placement is shown only for a positive number and only when no online rank text
        // exists. The sprite is built in a delegate handed to GameBase.Scheduler.
        if (int.TryParse(request.ResponseString, out int place) && place > 0 && _onlineRankText == null)
            GameBase.Scheduler.Add(delegate
            {
                TextSprite placeText = new TextSprite(StringTable.Lookup(1402510081) + place + StringTable.Lookup(1402510542), 22f, new Vector2(GameBase.Window.GetWidth() / 2, 180f), 0.98f, true, Color.YellowGreen);
                placeText.Origin = Anchor.Centre;
                overlayContainer.Add(placeText);
            }, false);
        // Any non-empty reply activates the stars, even one that is not a number.
        _starsActive = true;
        foreach (Sprite star in _stars)
            star.FadeColour(Color.White, 400);
    }

    /// <summary>
    /// The online rank is shown by Update once the submitted score comes back.
    /// </summary>
    private void onScoreSubmitted(object score)
    {
        // Only the flag is set here; the text itself is updated in Update.
        _rankReceived = true;
    }
}
