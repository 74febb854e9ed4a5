/*
 * Gathers several game screens, overlays and editor checks that mostly talk to each other through
 * static state held elsewhere, such as InputState.pressedKeys, LobbyScreen.matches and
 * SkinResources.ActiveSkin. Server packets refill the lobby list, and a click there selects a
 * match and asks to join it. Multiplayer slots sort themselves by team, occupancy, then the metric
 * their scoring type ranks by. Keyboard input enters through KeyboardHandler, which records the
 * held key before any filter runs, so the catcher playfield, the volume overlay and the key
 * counter can all read InputState.pressedKeys in the same frame. Two editor rulesets report
 * metadata, timing and difficulty problems for one map and for its whole set.
 */
using System;
using System.Collections.Generic;

internal sealed partial class MatchInfoPanel
{
    private StartupScreen screen;

    private SpriteManager2 spriteManager;

    /// <summary>
    /// The entry sprites now in the list panel, in the order LoadMatches added them. UpdateLayout
    /// walks this list to stack and tint them, so it must hold exactly what the panel's FrontBuffer
    /// holds.
    /// </summary>
    private List<MatchInfoPanel.MatchEntry> entries = new List<MatchInfoPanel.MatchEntry>();

    /// <summary>
    /// The match last clicked. UpdateLayout compares each entry's match to it with ==, so the
    /// highlight carries over a rebuild only when LoadMatches produces an entry whose match passes
    /// that comparison.
    /// </summary>
    private fenvivik.Online.Drawable.LobbyMatch selectedMatch;

    private SlidingPanel listPanel;

    /// <summary>
    /// Read from StartupScreen.Config once, when the type is first used, with the second lookup as
    /// the default. Panels made later reuse this cached value, so a config change after that point
    /// does not reach them.
    /// </summary>
    private static string displayName = StartupScreen.Config.GetValue<string>(StringTable.Lookup(1402534994), StringTable.Lookup(1402534980));

    /// <summary>
    /// Stacks a title, the name line and a divider downward from the overlay position, then gives
    /// the scrolling match list whatever remains of a 480-unit tall area; h is the depth that all
    /// of these sprites share.
    /// </summary>
    internal MatchInfoPanel(StartupScreen c, SpriteManager2 e, float h)
    {
        this.screen = c;
        // Running layout cursor: each sprite is placed at its current Y, and Y then advances by
        // that sprite's measured height, truncated to an int. With an overlay Y of 20 and a title
        // 14.6 high, the name line lands at 34.
        Microsoft.Xna.Framework.Vector2 vector = c.OverlayPosition;
        TextSprite titleText = new TextSprite(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)1188), 10f, new Microsoft.Xna.Framework.Vector2(0f, vector.Y), h, true, Microsoft.Xna.Framework.Graphics.Color.White);
        e.Add(titleText);
        vector.Y += (int)titleText.MeasureText().Y;
        TextSprite nameText = new TextSprite(MatchInfoPanel.displayName + StringTable.Lookup(1402535097), 10f, new Microsoft.Xna.Framework.Vector2(0f, vector.Y), h, true, Microsoft.Xna.Framework.Graphics.Color.White);
        nameText.SetShadow(true);
        e.Add(nameText);
        vector.Y += (int)nameText.MeasureText().Y;
        // A 480-by-1 divider in white at half alpha, under the name line.
        e.Add(new Sprite(fenvivik.GameBase.WhitePixel, (SpriteType)6, Anchor.TopLeft, (Origin2)0, new Microsoft.Xna.Framework.Vector2(0f, vector.Y), h, true, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 127), null)
        {
            Size = new Microsoft.Xna.Framework.Vector2(480f, 1f)
        });
        // A 3-unit gap between the divider and the list.
        vector.Y += 3f;
        // The list fills the rest of the 480-unit height. With the cursor at 60 the panel is 300
        // wide and 420 tall; its content height stays zero until UpdateLayout measures the
        // entries.
        this.listPanel = new SlidingPanel(new Microsoft.Xna.Framework.Rectangle(0, (int)vector.Y, 300, (int)(480f - vector.Y)), Microsoft.Xna.Framework.Vector2.Zero, true, 0f, (MatrixElement)2);
        this.listPanel.SetContentSize(new Microsoft.Xna.Framework.Vector2(300f, 0f));
        // The screen joins the lobby, whose news of the server's matches refills the list.
        BanchoSession.PacketReceived += this.onPacket;
        // The handler is already attached when the join request is queued, so replies to it reach
        // onPacket.
        BanchoSession.Queue(new fenvivik_common.Bancho.Requests.Request(fenvivik_common.Bancho.Requests.RequestType.Client_LobbyJoin));
        // LoadMatches makes entries with empty text at the origin. UpdateLayout must follow it to
        // fill in names and positions, or the lines stay blank and pile up on top of each other.
        this.LoadMatches();
        this.UpdateLayout();
    }

    /// <summary>
    /// A clickable text line that carries its match, so the one shared click handler can tell from
    /// the sender which match was picked.
    /// </summary>
    private sealed class MatchEntry : TextSprite
    {
        public fenvivik.Online.Drawable.LobbyMatch Match;

        /// <summary>
        /// The text starts empty; UpdateLayout sets it from the match's game name.
        /// </summary>
        public MatchEntry(fenvivik.Online.Drawable.LobbyMatch c, EventHandler e) : base(string.Empty, 7f, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White)
        {
            this.Match = c;
            this.IsClickable = true;
            this.AddClickHandler(e);
        }
    }

    /// <summary>
    /// One entry per lobby match, open matches first.
    /// </summary>
    internal void LoadMatches()
    {
        // Old entries come out of the panel before the list is cleared; otherwise the panel would
        // keep drawing them beside the new ones.
        foreach (MatchInfoPanel.MatchEntry entry in this.entries)
        {
            this.listPanel.FrontBuffer.Remove(entry);
        }
        this.entries.Clear();
        List<fenvivik.Online.Drawable.LobbyMatch> matches;
        // Copies the shared list under its lock, so the sort and the sprite building below neither
        // hold the lock nor see packet handlers change the list mid-loop.
        lock (LobbyScreen.matches)
        {
            matches = new List<fenvivik.Online.Drawable.LobbyMatch>(LobbyScreen.matches);
        }
        // Sorts the copy with LobbyMatch's own comparison, leaving the shared list's order
        // untouched.
        matches.Sort();
        foreach (fenvivik.Online.Drawable.LobbyMatch match in matches)
        {
            MatchInfoPanel.MatchEntry entry = new MatchInfoPanel.MatchEntry(match, new EventHandler(this.onEntryClicked));
            this.entries.Add(entry);
            this.listPanel.FrontBuffer.Add(entry);
        }
    }

    /// <summary>
    /// Stacks the entries, the selected match highlighted.
    /// </summary>
    internal void UpdateLayout()
    {
        // y accumulates the measured heights; Velocity serves as the entry's position here. Three
        // entries 12 units high land at 0, 12 and 24, and the content height becomes 36.
        float y = 0f;
        foreach (MatchInfoPanel.MatchEntry entry in this.entries)
        {
            // A match with a null game name shows an empty line rather than failing.
            entry.Text = entry.Match.match.gameName ?? string.Empty;
            entry.Tint = entry.Match == this.selectedMatch ? Microsoft.Xna.Framework.Graphics.Color.YellowGreen : Microsoft.Xna.Framework.Graphics.Color.White;
            entry.Velocity = new Microsoft.Xna.Framework.Vector2(0f, y);
            y += entry.MeasureText(true).Y;
        }
        // Matches the panel's scroll range to the stacked height, so the last entry can be
        // scrolled into view.
        this.listPanel.SetContentSize(new Microsoft.Xna.Framework.Vector2(300f, y));
    }

    internal void Draw()
    {
        this.listPanel.Draw();
    }

    /// <summary>
    /// ReadMatchPacket decides whether the packet changed the lobby's matches; it receives a
    /// callback that removes a match from LobbyScreen.matches. Only a packet it reports as handled
    /// causes a rebuild, and that rebuild recreates every entry because LoadMatches never patches
    /// single lines.
    /// </summary>
    private void onPacket(fenvivik_common.Bancho.Requests.RequestType type, fenvivik_common.Helpers.SerializationReader reader)
    {
        if (!LobbyScreen.ReadMatchPacket(type, reader, m => LobbyScreen.matches.Remove(m)))
            return;
        this.LoadMatches();
        this.UpdateLayout();
    }

    private void onEntryClicked(object sender, EventArgs e)
    {
        // The sender is always a MatchEntry, since only MatchEntry constructors attach this
        // handler.
        this.selectedMatch = ((MatchInfoPanel.MatchEntry)sender).Match;
        // Re-layout before joining, so the clicked line turns YellowGreen at once.
        this.UpdateLayout();
        // Asks to join by match id, passing an empty string as the second argument.
        LobbyScreen.JoinMatch(this.selectedMatch.match.matchId, string.Empty);
    }
}

/// <summary>
/// A score display with its accuracy sprite pushed down by 80% of the score height.
/// </summary>
internal sealed class ScrollOffsetPanel : ScoreDisplay
{
    internal ScrollOffsetPanel(SpriteManager2 c) : base(c)
    {
        // Velocity serves as a position offset here; with a ScoreSize.Y of 40 the accuracy sprite
        // moves down 32 units.
        this.accuracySprite.Velocity.Y = this.accuracySprite.Velocity.Y + this.ScoreSize.Y * 0.8f;
    }
}

internal partial class MatchSlot : IComparable<MatchSlot>
{
    /// <summary>
    /// Shows the name exactly as it was passed to the constructor; for a null name, Name holds the
    /// empty-slot marker instead.
    /// </summary>
    internal readonly TextSprite Title;

    /// <summary>
    /// Hands out ascending ids, one per slot built; CompareTo uses them as its last tie-break.
    /// </summary>
    private static int instanceCounter;

    private int instanceId;

    /// <summary>
    /// Holds the fallback lookup string when the slot is empty; IsOccupied tests against that same
    /// value.
    /// </summary>
    internal string Name;

    internal int SlotNumber;

    /// <summary>
    /// Total shown in the left label; it comes from the Score, then from the newest frame when one
    /// is given.
    /// </summary>
    internal int Score;

    internal Sprite Background;

    internal List<Sprite> Sprites;

    protected DigitSprite LeftLabel;

    protected DigitSprite RightLabel;

    protected DigitSprite ScoreLabel;

    internal fenvivik_common.PlayModes Mode;

    internal fenvivik_common.Mods Mods;

    internal bool IsReady;

    internal fenvivik_common.MatchScoringTypes ScoringType;

    private fenvivik_common.SlotTeams team;

    /// <summary>
    /// Null until a frame has been applied; only an explicit false greys the background.
    /// </summary>
    private bool? passState;

    internal Score Player;

    internal bool IsHost;

    private bool isLocked;

    internal MenuSection Avatar;

    protected Microsoft.Xna.Framework.Vector2 Position;

    /// <summary>
    /// Chains to the constructor below with the score's BeatmapHash as the name, then marks the
    /// slot host and takes the score's player and total through Refresh.
    /// </summary>
    internal MatchSlot(int c, Score e, fenvivik_common.PlayModes h) : this(c, e.BeatmapHash, h)
    {
        this.IsHost = true;
        this.Refresh(e, null);
    }

    private bool isEnabled = true;

    internal bool isActive = true;

    internal float scale = 1f;

    internal MatchSlot(int c, string e, fenvivik_common.PlayModes h)
    {
        this.SlotNumber = c;
        this.Mode = h;
        // A null name becomes the empty-slot marker, so IsOccupied reports false for this slot.
        this.Name = (e ?? StringTable.Lookup(1402489724));
        // Post-increment: the first slot gets id 0 and the counter moves on to 1.
        this.instanceId = MatchSlot.instanceCounter++;
        // Base depth. The labels sit 3E-06 above the background and the score label 2E-06 above
        // it, so the text draws over the panel.
        float depth = 0.92f;
        this.Background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402532605), fenvivik.Graphics.Skinning.SkinSource.All, null), (SpriteType)6, Anchor.Custom, (Origin2)0, Microsoft.Xna.Framework.Vector2.Zero, depth, true, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 150), null)
        {
            // Starts invisible, but the Refresh at the end of this constructor sets the opacity to
            // 1 or 0.5.
            Opacity = 0f,
            Scale = 0.62f
        };
        this.Title = new TextSprite(e, 14f, new Microsoft.Xna.Framework.Vector2(0f, -2f), Microsoft.Xna.Framework.Vector2.Zero, depth + 3E-06f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 0), true);
        // Created with alpha 0; Show later raises the alpha to 255 and keeps the RGB values.
        this.LeftLabel = new DigitSprite(string.Empty, StringTable.Lookup(1402532576), 2.5f, (SpriteType)6, Anchor.TopLeft, (Origin2)0, new Microsoft.Xna.Framework.Vector2(2f, 18f), depth + 3E-06f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 0), true, fenvivik.Graphics.Skinning.SkinSource.All)
        {
            FixedWidth = true
        };
        this.RightLabel = new DigitSprite(string.Empty, StringTable.Lookup(1402532576), 2.5f, (SpriteType)6, Anchor.TopRight, (Origin2)0, new Microsoft.Xna.Framework.Vector2(82f, 18f), depth + 3E-06f, true, new Microsoft.Xna.Framework.Graphics.Color(153, 251, 255, 0), true, fenvivik.Graphics.Skinning.SkinSource.All)
        {
            FixedWidth = true
        };
        // Shows the slot number only when it is positive; slot 0 or below shows nothing.
        this.ScoreLabel = new DigitSprite((c <= 0) ? string.Empty : c.ToString(), StringTable.Lookup(1402532576), 3f, (SpriteType)6, Anchor.TopRight, (Origin2)0, new Microsoft.Xna.Framework.Vector2(82f, -2f), depth + 2E-06f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 80), true, fenvivik.Graphics.Skinning.SkinSource.All)
        {
            Scale = 2.2f,
            Opacity = 0f
        };
        // The slot's sprites in one list, for an owner to add to a sprite manager together.
        this.Sprites = new List<Sprite>
        {
            this.Background,
            this.Title,
            this.LeftLabel,
            this.RightLabel,
            this.ScoreLabel
        };
        // Fills in the labels and the tint, which also makes the background visible.
        this.Refresh();
    }

    /// <summary>
    /// Ordering: team first, then occupied before empty, then the metric this slot's scoring type
    /// ranks by in descending order, then name ascending, then creation order. Distinct slots never
    /// compare equal, so a sort has no ties to break arbitrarily.
    /// </summary>
    public int CompareTo(MatchSlot c)
    {
        if ((object)c == this)
        {
            return 0;
        }
        if (this.team != c.team)
        {
            // Teams group together, in the order of their enum values.
            return this.team.CompareTo(c.team);
        }
        if (this.IsOccupied() != c.IsOccupied())
        {
            // An occupied slot sorts ahead of an empty one.
            return this.IsOccupied() ? -1 : 1;
        }
        int num;
        if (this.Player != null && c.Player != null)
        {
            // Uses this slot's ScoringType, not the other slot's. Because c is compared against
            // this, higher sorts first: accuracies of 0.98 and 0.95 give a negative result for the
            // 0.98 slot.
            switch (this.ScoringType)
            {
            case (fenvivik_common.MatchScoringTypes)1:
                num = c.Player.GetAccuracy().CompareTo(this.Player.GetAccuracy());
                break;
            case (fenvivik_common.MatchScoringTypes)2:
                num = c.Player.CurrentCombo.CompareTo(this.Player.CurrentCombo);
                break;
            default:
                num = c.Score.CompareTo(this.Score);
                break;
            }
        }
        else
        {
            // Without a player score on both sides, falls back to comparing the totals, still
            // higher first.
            num = c.Score.CompareTo(this.Score);
        }
        if (num != 0)
        {
            return num;
        }
        // A culture-aware string comparison, so names sort alphabetically as the current culture
        // orders them.
        num = this.Name.CompareTo(c.Name);
        if (num == 0)
        {
            // Unique ids make this result consistent: the slot made earlier always sorts first.
            return (this.instanceId > c.instanceId) ? 1 : -1;
        }
        return num;
    }

    /// <summary>
    /// A slot given no name is empty.
    /// </summary>
    internal bool IsOccupied() => this.Name != StringTable.Lookup(1402489724);

    internal fenvivik_common.SlotTeams GetTeam() => this.team;

    /// <summary>
    /// Refresh follows because the background tint depends on the team.
    /// </summary>
    internal void SetTeam(fenvivik_common.SlotTeams team)
    {
        this.team = team;
        this.Refresh();
    }

    /// <summary>
    /// Takes the player's score and, when given, the newest frame's total and pass state.
    /// </summary>
    internal void Refresh(Score score, fenvivik_common.Bancho.Objects.bScoreFrame frame)
    {
        // A null score leaves the current player and total as they are.
        if (score != null)
        {
            this.Player = score;
            this.Score = score.TotalScore;
        }
        // Applied after the score, so the frame's total wins: a score total of 1000 and a frame
        // total of 1200 show 1200.
        if (frame != null)
        {
            this.Score = frame.TotalScore;
            this.passState = frame.pass;
        }
        this.Refresh();
    }

    /// <summary>
    /// Shows the score, the accuracy or combo the scoring type ranks by, and the team colour.
    /// </summary>
    internal void Refresh()
    {
        // An empty slot clears the left label; the right label stays empty for it too.
        bool occupied = this.IsOccupied();
        this.LeftLabel.SetText(occupied ? this.Score.ToString() : string.Empty);
        string right = string.Empty;
        if (occupied && this.Player != null)
        {
            // Accuracy scoring (type 1) shows a percentage with two decimals, so 0.9734 becomes
            // "97.34%". Every other type shows the current combo, such as "123x".
            right = this.ScoringType == (fenvivik_common.MatchScoringTypes)1 ? (this.Player.GetAccuracy() * 100f).ToString("0.00") + "%" : this.Player.CurrentCombo + "x";
        }
        this.RightLabel.SetText(right);
        // Blue and red teams get their own tints at alpha 150; any other team gets the plain
        // black.
        Microsoft.Xna.Framework.Graphics.Color tint = this.team == fenvivik_common.SlotTeams.Blue ? new Microsoft.Xna.Framework.Graphics.Color(0, 40, 120, 150) : this.team == fenvivik_common.SlotTeams.Red ? new Microsoft.Xna.Framework.Graphics.Color(120, 20, 20, 150) : new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 150);
        // A failed player's slot is greyed.
        this.Background.Tint = this.passState == false ? new Microsoft.Xna.Framework.Graphics.Color(60, 60, 60, 150) : tint;
        // The slot is shown at half opacity unless it is both enabled and active.
        this.Background.Opacity = this.isEnabled && this.isActive ? 1f : 0.5f;
    }

    /// <summary>
    /// The name and score labels start clear; a shown slot brings them up.
    /// </summary>
    internal void Show()
    {
        // Keeps each sprite's colour and sets full alpha, so the right label stays cyan. The score
        // label and the background are not touched here.
        foreach (Sprite sprite in new Sprite[] { this.Title, this.LeftLabel, this.RightLabel })
        {
            sprite.Tint = new Microsoft.Xna.Framework.Graphics.Color(sprite.Tint.R, sprite.Tint.G, sprite.Tint.B, 255);
            sprite.Opacity = 1f;
        }
    }
}

/// <summary>
/// A catcher-style playfield: one bar that the arrow keys move across a 512-unit field, or that
/// replay frames position directly. The press flags it sets each update are also read by the key
/// counter overlay.
/// </summary>
internal sealed class ReplayOverlay : GameplayModeBase
{
    private AnimatedSprite2 animatedSprite;

    private readonly List<IndicatorObject> indicators = new List<IndicatorObject>();

    private readonly List<Sprite> effectSprites = new List<Sprite>();

    private float fadeTarget;

    internal float fadeAmount;

    private float fadeVelocity;

    private float speedMultiplier = 1f;

    private SpritePanel panel;

    private fenvivik.Graphics.pTexture[] primaryTextures;

    private fenvivik.Graphics.pTexture[] secondaryTextures;

    private fenvivik.Graphics.pTexture[] tertiaryTextures;

    internal float scaleAmount;

    private int lastFrameTime;

    private bool wasHit;

    private int hitCount;

    private HitObject2 lastHitObject;

    private bool hasStarted;

    internal bool m1Pressed;

    /// <summary>
    /// The catcher's horizontal position in field units, read through CatcherPosition.
    /// </summary>
    private fenvivik.Helpers.Obfuscated<float> protectedPosition;

    internal bool k1Pressed;

    internal bool k2Pressed;

    private bool dashPressed;

    private Microsoft.Xna.Framework.Vector2 lastPosition;

    private int lastTime;

    internal ReplayOverlay(Player c) : base(c)
    {
        // The catcher starts in the middle of the field, just under the line the fruit fall to.
        this.protectedPosition = 256f;
        // A single white-pixel texture, sized 80 by 12 just below, so the catcher draws as a plain
        // bar.
        this.primaryTextures = new fenvivik.Graphics.pTexture[] { fenvivik.GameBase.WhitePixel };
        this.animatedSprite = new AnimatedSprite2(this.primaryTextures, SpriteType.Gamefield, Anchor.TopCentre, Origin2.Game, new Microsoft.Xna.Framework.Vector2(256f, 350f), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        this.animatedSprite.Size = new Microsoft.Xna.Framework.Vector2(80f, 12f);
        // When there is no UI layer, the sprite is still created but never added, so nothing
        // draws.
        this.UiLayer?.Add(this.animatedSprite);
    }

    /// <summary>
    /// Where the catcher stands across the field (0 to 512); a fruit is caught under it.
    /// </summary>
    internal float CatcherPosition => this.protectedPosition;

    /// <summary>
    /// The catcher runs left (k1) and right (k2) with the arrow keys, a field unit a millisecond of
    /// the play's clock, twice as fast while Shift dashes (m1).
    /// </summary>
    internal override void Update()
    {
        int now = TimingHelper.CurrentTime;
        // The first update only sets lastTime, so the first step is zero instead of the whole
        // clock reading.
        if (!this.hasStarted)
        {
            this.hasStarted = true;
            this.lastTime = now;
        }
        this.k1Pressed = InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.Left);
        this.k2Pressed = InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.Right);
        // Either Shift key sets both the dash and the m1 flag that the key counter shows.
        this.m1Pressed = this.dashPressed = InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftShift) || InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.RightShift);
        // Elapsed milliseconds times the speed multiplier, doubled while dashing: 16 ms with a
        // dash gives 32 units. Math.Max turns a clock that has gone backwards into no movement.
        float step = Math.Max(0, now - this.lastTime) * this.speedMultiplier * (this.dashPressed ? 2f : 1f);
        this.lastTime = now;
        // Both arrows held, or neither, cancel out; otherwise the catcher moves and is clamped to
        // 0–512, so 500 plus a 32-unit step stops at 512.
        if (this.k1Pressed != this.k2Pressed)
            this.protectedPosition = FactorialTable.Clamp(this.protectedPosition + (this.k1Pressed ? -step : step), 0f, 512f);
        // A replay's catcher stands where its play recorded it.
        if (InputState.IsReplaying())
            this.protectedPosition = InputState.currentFrame.mouseX;
        // Velocity serves as the sprite's position; only X follows the catcher, and Y stays at
        // 350.
        this.animatedSprite.Velocity = new Microsoft.Xna.Framework.Vector2(this.protectedPosition, 350f);
    }
}

internal sealed partial class ModeButtonsOverlay : fenvivik.Framework.DrawableGameComponent
{
    private VolumeSlider masterSlider;

    private VolumeSlider musicSlider;

    private VolumeSlider effectsSlider;

    private SpriteManager2 spriteManager = new SpriteManager2(true);

    private List<VolumeSlider> sliders = new List<VolumeSlider>();

    /// <summary>
    /// The slider that ChangeVolume adjusts. It starts as the master slider and becomes whichever
    /// slider last raised OnValueChanged.
    /// </summary>
    private VolumeSlider activeSlider;

    /// <summary>
    /// The game time of the last interaction, stamped by showAll.
    /// </summary>
    private int lastChangeTime;

    public ModeButtonsOverlay() : base(fenvivik.GameBase.Instance)
    {
        // Music goes above, master in the middle at the larger scale, effects below. Each slider
        // reports value changes and hovers to this overlay.
        this.sliders.Add(this.musicSlider = new VolumeSlider(TimingHelper.MusicVolume, StringTable.Lookup(1402532766), new Microsoft.Xna.Framework.Vector2(54f, -110f), new Microsoft.Xna.Framework.Vector2(-5f, 0f), 1.1f, false, new EventHandler(this.OnValueChanged), new EventHandler(this.OnHover), new Microsoft.Xna.Framework.Graphics.Color(161, 206, 255)));
        this.sliders.Add(this.masterSlider = new VolumeSlider(TimingHelper.MasterVolume, StringTable.Lookup(1402532753), new Microsoft.Xna.Framework.Vector2(65f, 0f), new Microsoft.Xna.Framework.Vector2(-5f, 0f), 1.5f, true, new EventHandler(this.OnValueChanged), new EventHandler(this.OnHover), new Microsoft.Xna.Framework.Graphics.Color(252, 158, 255)));
        this.sliders.Add(this.effectsSlider = new VolumeSlider(TimingHelper.EffectsVolume, StringTable.Lookup(1402532740), new Microsoft.Xna.Framework.Vector2(54f, 110f), new Microsoft.Xna.Framework.Vector2(-5f, 0f), 1.1f, false, new EventHandler(this.OnValueChanged), new EventHandler(this.OnHover), new Microsoft.Xna.Framework.Graphics.Color(158, 255, 208)));
        this.activeSlider = this.masterSlider;
        // Press and release for three input elements all go to handlers that claim the event only
        // while the active slider is active.
        InputState.RegisterHandler((GameState)1, new fenvivik.Input.InputHandlerDelegate(this.OnPrimaryDown), (MatrixElement)1, (InputMode)1);
        InputState.RegisterHandler((GameState)0, new fenvivik.Input.InputHandlerDelegate(this.OnPrimaryUp), (MatrixElement)1, (InputMode)1);
        InputState.RegisterHandler((GameState)1, new fenvivik.Input.InputHandlerDelegate(this.OnSecondaryDown), (MatrixElement)7, (InputMode)1);
        InputState.RegisterHandler((GameState)0, new fenvivik.Input.InputHandlerDelegate(this.OnSecondaryUp), (MatrixElement)7, (InputMode)1);
        InputState.RegisterHandler((GameState)1, new fenvivik.Input.InputHandlerDelegate(this.OnTertiaryDown), (MatrixElement)8, (InputMode)1);
        InputState.RegisterHandler((GameState)0, new fenvivik.Input.InputHandlerDelegate(this.OnTertiaryUp), (MatrixElement)8, (InputMode)1);
    }

    public override void Draw()
    {
        this.spriteManager.Draw();
        this.masterSlider.Draw();
        this.musicSlider.Draw();
        this.effectsSlider.Draw();
        base.Draw();
    }

    public override void Update()
    {
        this.masterSlider.Update();
        this.musicSlider.Update();
        this.effectsSlider.Update();
        base.Update();
    }

    protected override void Dispose(bool c)
    {
        // Disposes the base first, then the sprite manager and each slider this overlay made.
        base.Dispose(c);
        this.spriteManager.Dispose();
        this.masterSlider.Release();
        this.musicSlider.Release();
        this.effectsSlider.Release();
    }

    // A slider's click makes it the one that changes.
    private void OnValueChanged(object sender, EventArgs e)
    {
        // A sender that is not a VolumeSlider leaves the active slider as it is but still shows
        // the overlay.
        VolumeSlider slider = sender as VolumeSlider;
        if (slider != null)
            this.activeSlider = slider;
        this.showAll();
    }

    private void OnHover(object sender, EventArgs e)
    {
        this.showAll();
    }

    /// <summary>
    /// Stamps the time and makes every slider active at once, not just the one being used.
    /// </summary>
    private void showAll()
    {
        this.lastChangeTime = fenvivik.GameBase.Time;
        foreach (VolumeSlider slider in this.sliders)
            slider.SetActive(true);
    }

    /// <summary>
    /// Changes the active slider's volume by the amount and shows the overlay; input (the wheel or
    /// the volume keys) calls this.
    /// </summary>
    internal void ChangeVolume(int amount)
    {
        // Shows the sliders before the change, so the new value appears with the overlay.
        this.showAll();
        this.activeSlider.Change(amount);
    }

    public override void Initialize()
    {
        // Registered here rather than in the constructor, so the volume key and wheel handlers
        // attach only when the component is initialised.
        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(this.OnKeyPressed));
        InputState.RegisterHandler(GameState.MouseWheel, new fenvivik.Input.InputHandlerDelegate(this.OnWheel), MatrixElement.M11, InputMode.Default);
        base.Initialize();
    }

    // The volume keys work wherever no screen takes them first.
    private bool OnKeyPressed(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        // Keys other than the two volume bindings return false, so later filters still see them.
        if (key != KeyBindings.GetKey(InputAction.VolumeUp) && key != KeyBindings.GetKey(InputAction.VolumeDown))
            return false;
        // Up adds 5 and down takes away 5.
        this.ChangeVolume(key == KeyBindings.GetKey(InputAction.VolumeUp) ? 5 : -5);
        return true;
    }

    // The wheel changes the volume on the main menu, or anywhere while Alt is held.
    private bool OnWheel(object sender, EventArgs e)
    {
        // A zero wheel delta is ignored. Outside the menu only the left Alt key enables the wheel;
        // returning false leaves the event for other handlers.
        if (InputState.mouseWheelValue == 0 || fenvivik.GameBase.Mode != fenvivik.FenvivikModes.Menu && !InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftAlt))
            return false;
        // Only the sign counts, so wheel deltas of 120 and 240 both change the volume by 5.
        this.ChangeVolume(System.Math.Sign(InputState.mouseWheelValue) * 5);
        return true;
    }

    // While the sliders show, mouse presses and releases go to them instead of the screen below.
    private bool OnPrimaryDown(object sender, EventArgs e)
    {
        // Returning true claims the event; once the active slider is not active, clicks fall
        // through.
        return this.activeSlider.IsActive();
    }

    private bool OnPrimaryUp(object sender, EventArgs e)
    {
        return this.activeSlider.IsActive();
    }

    private bool OnSecondaryDown(object sender, EventArgs e)
    {
        return this.activeSlider.IsActive();
    }

    private bool OnSecondaryUp(object sender, EventArgs e)
    {
        return this.activeSlider.IsActive();
    }

    private bool OnTertiaryDown(object sender, EventArgs e)
    {
        return this.activeSlider.IsActive();
    }

    private bool OnTertiaryUp(object sender, EventArgs e)
    {
        return this.activeSlider.IsActive();
    }
}

/// <summary>
/// Static timing values, with the time range and the divisor they start with.
/// </summary>
internal static class TimingValues
{
    private static bool initialised;

    internal static double FirstTime = 0.0;

    internal static double LastTime = 0.0;

    private static double elapsed = 0.0;

    /// <summary>
    /// Starts at 12; nothing shown here changes it.
    /// </summary>
    internal static int Divisor = 12;

    /// <summary>
    /// Whether timing playback runs: off while a replay is watched, unless it is an autoplay.
    /// </summary>
    internal static bool PlaybackEnabled;

    internal static void SetPlaybackEnabled(bool enabled)
    {
        // Sets PlaybackEnabled.
        PlaybackEnabled = enabled;
    }
}

internal sealed partial class BottomBar
{
    private bool visible;

    private StartupScreen screen;

    private SpriteManager2 spriteManager;

    private Sprite background;

    private Sprite cornerSprite;

    private SlidingPanel panel;

    private Sprite panelBackground;

    /// <summary>
    /// Builds a bottom bar with a hidden background, a corner sprite and a chat panel below the
    /// content area. The corner sprite and the panel backdrop stay transparent until the first chat
    /// line arrives.
    /// </summary>
    internal BottomBar(StartupScreen c, SpriteManager2 e, float h)
    {
        this.screen = c;
        this.spriteManager = e;
        // The Y for the bottom-anchored sprites: 1080 divided by the layout scale and the window
        // ratio, so a scale of 1.5 and a ratio of 1.2 give 600.
        float num = 1080f / (ScreenLayout.ScaleFactor * fenvivik.GameBase.Window.GetRatio());
        e.Add(this.background = new Sprite(TextureLoader.Load(System.IO.Path.Combine(StartupScreen.GetSkinFolder(), StringTable.Lookup(1402534647)), fenvivik.Graphics.Skinning.SkinSource.Skin, null), (SpriteType)7, Anchor.BottomCentre, (Origin2)0, new Microsoft.Xna.Framework.Vector2(0f, num), h, true, Microsoft.Xna.Framework.Graphics.Color.White, null));
        // The background starts hidden.
        this.background.SetVisibleState(false, true);
        e.Add(this.cornerSprite = new Sprite(TextureLoader.Load(System.IO.Path.Combine(StartupScreen.GetSkinFolder(), StringTable.Lookup(1402534627)), fenvivik.Graphics.Skinning.SkinSource.Skin, null), (SpriteType)8, Anchor.BottomRight, (Origin2)0, new Microsoft.Xna.Framework.Vector2(0f, num), h + 0.0001f, true, Microsoft.Xna.Framework.Graphics.Color.White, null)
        {
            Opacity = 0f
        });
        // The panel starts at the content area's bottom and fills down to the screen's bottom,
        // both divided by the window ratio.
        float top = ScreenLayout.GetContentRectangle().Bottom / fenvivik.GameBase.Window.GetRatio();
        float left = (fenvivik.GameBase.Window.GetWidth() - 350) / 2f;
        float num2 = ScreenLayout.ScreenHeight / fenvivik.GameBase.Window.GetRatio() - top;
        // A 5-unit margin on every side; on a 1280-wide window the panel starts at x 470 and is
        // 340 wide, which matches the 340-unit width of each chat line.
        float num3 = 5f;
        this.panel = new SlidingPanel(new fenvivik.Graphics.Primitives.RectangleF(left + num3, top + num3, 350f - 2f * num3, num2 - 2f * num3), new Microsoft.Xna.Framework.Vector2(350f - 2f * num3, 0f), true, 0f, (MatrixElement)2)
        {
            ShowScrollbar = false,
            AllowDrag = false
        };
        // A translucent black backdrop 1.6 times the panel's size, drawn just above the other two
        // sprites.
        e.Add(this.panelBackground = new Sprite(fenvivik.GameBase.WhitePixel, (SpriteType)7, Anchor.BottomCentre, (Origin2)0, new Microsoft.Xna.Framework.Vector2(0f, num), h + 0.0002f, true, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 200), null)
        {
            Size = new Microsoft.Xna.Framework.Vector2(350f, num2) * 1.6f,
            Opacity = 0f
        });
        // Each user change now calls OnUserChanged, which adds a chat line to the panel.
        PlayfieldState.UserChanged += new PlayfieldState.UserMatcher(this.OnUserChanged);
    }

    /// <summary>
    /// The running content height, which is also where the next chat line goes.
    /// </summary>
    private float chatHeight;

    /// <summary>
    /// Shows each chat message in the bar's panel, newest at the bottom.
    /// </summary>
    internal bool OnUserChanged(string name, int id, ChatMessage message)
    {
        if (message == null)
        {
            // Returning false means the call was not handled.
            return false;
        }
        // Placed at the current bottom of the content and wrapped to 340 units, in the message's
        // own colour.
        TextSprite line = new TextSprite(name + ": " + message.Content, 10f, new Microsoft.Xna.Framework.Vector2(0f, this.chatHeight), new Microsoft.Xna.Framework.Vector2(340f, 0f), 0.95f, true, message.TextColor);
        this.panel.FrontBuffer.Add(line);
        this.chatHeight += line.MeasureText(true).Y;
        this.panel.SetContentSize(new Microsoft.Xna.Framework.Vector2(340f, this.chatHeight));
        // Keeps the newest line in view after each message.
        this.panel.ScrollToBottom();
        // Fades in only the first time, over 200 ms; later messages find visible already set.
        if (!this.visible)
        {
            this.visible = true;
            this.panelBackground.FadeIn(200);
            this.cornerSprite.FadeIn(200);
        }
        return true;
    }

    internal void Draw()
    {
        this.panel.Draw();
    }
}

internal sealed partial class OptionsScreen : FadeOverlay
{
    /// <summary>
    /// The key count selected when the screen opens.
    /// </summary>
    private int defaultLevel = 4;

    /// <summary>
    /// Holds a key count, not a position in a list; currentMania looks up the skin section whose
    /// column count matches it.
    /// </summary>
    private int selectedIndex;

    private TextSprite[] labels;

    private Sprite previewSprite;

    private CollapsibleSection levelDropdown;

    private CheckBox2 levelCheckBox;

    private CheckBox2 firstCheckBox;

    private CheckBox2 secondCheckBox;

    private CollapsibleSection templateDropdown;

    private CheckBox2 templateCheckBox;

    private ManiaStage stage;

    internal OptionsScreen() : base(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)341), false)
    {
        SkinResources.EnsureLoaded();
        this.overlayContainer.IsTransparent = true;
        BackOverlay backOverlay = new BackOverlay(new EventHandler(this.OnBack), false, true);
        this.overlayContainer.Add(backOverlay.Elements);
        // Horizontal base for the controls, shifted by the window's X offset.
        int num = 225 + (int)fenvivik.GameBase.Window.GetXOffset();
        int num2 = 80;
        int num3 = 35;
        this.levelDropdown = new CollapsibleSection(this.overlayContainer, string.Empty, new Microsoft.Xna.Framework.Vector2((float)(num + 10), (float)num2), 75f, 1f);
        int i = 1;
        // Adds 14 entries: 1 to 10, then 12, 14, 16 and 18. From 10 on, the labels are halves, so
        // 10 shows "5+5" and 18 shows "9+9".
        while (i <= 18)
        {
            this.levelDropdown.Add(this.GetLevelLabel(i, i >= 10), i);
            this.NextLevel(ref i);
        }
        // Attached before any selection is made, so that selection drives the other controls.
        this.levelDropdown.AddChangedHandler(new EventHandler(this.OnLevelChanged));
        this.levelCheckBox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)1156), new Microsoft.Xna.Framework.Vector2((float)(num + 105), (float)num2), 0.8f, false);
        this.levelCheckBox.AddCheckedHandler(new ObjectFlagCallback(this.OnLevelCheckChanged));
        this.overlayContainer.Add(this.levelCheckBox.Sprites);
        // The second group of controls starts at y 300.
        num2 = 300;
        this.templateDropdown = new CollapsibleSection(this.overlayContainer, string.Empty, new Microsoft.Xna.Framework.Vector2((float)(num - 65), (float)num2), 150f, 0.8f, false, false);
        // Tags 0, 1 and 2 are cast straight to the mania special style in OnTemplateChanged.
        this.templateDropdown.Add(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)405), (object)0);
        this.templateDropdown.Add(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)406), (object)1);
        this.templateDropdown.Add(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)407), (object)2);
        this.templateDropdown.AddChangedHandler(new EventHandler(this.OnTemplateChanged));
        this.templateCheckBox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)1157), new Microsoft.Xna.Framework.Vector2((float)(num + 105), (float)num2), 0.8f, false);
        this.templateCheckBox.AddCheckedHandler(new ObjectFlagCallback(this.OnTemplateCheckChanged));
        this.overlayContainer.Add(this.templateCheckBox.Sprites);
        // Rows 35 apart, so the two checkboxes sit at 335 and 370.
        num2 += num3;
        this.firstCheckBox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)337), new Microsoft.Xna.Framework.Vector2((float)num, (float)num2), 0.8f, false);
        this.firstCheckBox.AddCheckedHandler(new ObjectFlagCallback(this.OnFirstCheckChanged));
        this.overlayContainer.Add(this.firstCheckBox.Sprites);
        num2 += num3;
        this.secondCheckBox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)338), new Microsoft.Xna.Framework.Vector2((float)num, (float)num2), 0.8f, false);
        this.secondCheckBox.AddCheckedHandler(new ObjectFlagCallback(this.OnSecondCheckChanged));
        this.overlayContainer.Add(this.secondCheckBox.Sprites);
        // Stays last: OnLevelChanged, attached above, writes to all four other controls, so they
        // must exist before a selection can raise it.
        this.levelDropdown.SetSelected(this.defaultLevel, false);
    }

    protected override void Dispose(bool c)
    {
        // Saves before the base disposes, so settings are written whenever the screen goes away.
        this.SaveSettings();
        base.Dispose(c);
    }

    private void OnBack(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Key counts past 10 are two stages, shown as their halves.
    /// </summary>
    private string GetLevelLabel(int keys, bool split)
    {
        // Integer halves: 12 gives "6+6" and 18 gives "9+9".
        return split ? (keys / 2) + "+" + (keys / 2) : keys.ToString();
    }

    /// <summary>
    /// Single keys up to 10, then even counts for two stages.
    /// </summary>
    private void NextLevel(ref int keys)
    {
        // Steps by 1 below 10 and by 2 from 10 on: 9 goes to 10, and 10 goes to 12.
        keys += keys >= 10 ? 2 : 1;
    }

    /// <summary>
    /// The active skin's mania section for the chosen key count, made when the skin has none.
    /// </summary>
    private fenvivik.Graphics.Skinning.SkinMania currentMania()
    {
        List<fenvivik.Graphics.Skinning.SkinMania> list = SkinResources.ActiveSkin.ManiaSkins;
        // Matches on column count, so there is at most one lookup hit per key count.
        fenvivik.Graphics.Skinning.SkinMania mania = list.Find(m => m.Columns == this.selectedIndex);
        if (mania == null)
        {
            // Adds a new section to the active skin, so the next save writes a section for this
            // key count.
            list.Add(mania = new fenvivik.Graphics.Skinning.SkinMania(this.selectedIndex));
        }
        return mania;
    }

    /// <summary>
    /// Shows the chosen key count's settings without raising their handlers.
    /// </summary>
    private void OnLevelChanged(object sender, EventArgs e)
    {
        // The dropdown's tag is the key count stored with the entry.
        this.selectedIndex = (int)this.levelDropdown.Tag;
        fenvivik.Graphics.Skinning.SkinMania mania = this.currentMania();
        // The true argument keeps each checkbox's handler from writing the value straight back.
        this.levelCheckBox.SetChecked(mania.ResolveSplitStages(), true);
        this.templateDropdown.SetSelected((int)mania.SpecialStyle, true);
        this.templateCheckBox.SetChecked(mania.JudgementLine, true);
        this.firstCheckBox.SetChecked(mania.UpsideDown, true);
        this.secondCheckBox.SetChecked(mania.KeysUnderNotes, true);
    }

    private void OnLevelCheckChanged(object sender, bool value)
    {
        this.currentMania().SetSplitStages(value);
    }

    private void OnTemplateChanged(object sender, EventArgs e)
    {
        // The template tag 0–2 becomes the style value directly.
        this.currentMania().SpecialStyle = (fenvivik.Graphics.Skinning.ManiaSpecialStyle)(int)this.templateDropdown.Tag;
    }

    private void OnTemplateCheckChanged(object sender, bool value)
    {
        this.currentMania().JudgementLine = value;
    }

    private void OnFirstCheckChanged(object sender, bool value)
    {
        this.currentMania().UpsideDown = value;
    }

    private void OnSecondCheckChanged(object sender, bool value)
    {
        this.currentMania().KeysUnderNotes = value;
    }

    /// <summary>
    /// Writes the active skin's skin.ini, mania sections included; the built-in skin has no file.
    /// </summary>
    private void SaveSettings()
    {
        // The skins root is the built-in skin, and a missing folder has nowhere to put the file;
        // both skip saving.
        if (SkinResources.SkinFolderPath == SkinResources.SkinsRoot || !System.IO.Directory.Exists(SkinResources.SkinFolderPath))
        {
            return;
        }
        // Overwrites skin.ini; the using block closes the writer even when SaveFile throws.
        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.Path.Combine(SkinResources.SkinFolderPath, "skin.ini")))
        {
            SkinResources.ActiveSkin.SaveFile(writer);
        }
    }
}

internal partial class OverlayBase
{
    protected readonly SpriteManager2 Container;

    protected DigitSprite titleLabel;

    protected DigitSprite subtitleLabel;

    internal int itemCount;

    private int scrollOffset;

    internal int selected;

    private fenvivik_common.Helpers.VoidDelegate onSelected;

    public OverlayBase(SpriteManager2 c)
    {
        this.Container = c;
        this.Initialise();
    }

    /// <summary>
    /// The counter's two labels in the skin's score font, added to the container; owners place them.
    /// </summary>
    private void Initialise()
    {
        // Both labels start empty at the bottom-left at y 480. The title is drawn just above the
        // subtitle because its depth is 0.92 against 0.91.
        this.titleLabel = new DigitSprite(string.Empty, SkinResources.DefaultSkin.FontScore, SkinResources.DefaultSkin.FontScoreOverlap, SpriteType.Standard, Anchor.BottomLeft, Origin2.Game, new Microsoft.Xna.Framework.Vector2(0f, 480f), 0.92f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        this.subtitleLabel = new DigitSprite(string.Empty, SkinResources.DefaultSkin.FontScore, SkinResources.DefaultSkin.FontScoreOverlap, SpriteType.Standard, Anchor.BottomLeft, Origin2.Game, new Microsoft.Xna.Framework.Vector2(0f, 480f), 0.91f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        this.Container.Add(this.titleLabel);
        this.Container.Add(this.subtitleLabel);
    }

    /// <summary>
    /// Shows the combo while there is one.
    /// </summary>
    internal void SetCombo(int combo)
    {
        // Zero or a negative combo clears the label; 57 shows "57x".
        this.titleLabel.SetText(combo > 0 ? combo + "x" : string.Empty);
    }
}

/// <summary>
/// Places the counter view's icon and animation just past a mania stage's right edge, turned a
/// quarter turn, and leaves them hidden.
/// </summary>
internal sealed class ArrowPairIntro : ScoreCounterView
{
    internal ArrowPairIntro(ManiaStage c) : base(c.overlaySprites)
    {
        this.Glow.SetAdditive(true);
        // -π/2 radians, a quarter turn counter-clockwise.
        this.Icon.Rotation = -1.5707964f;
        this.Animation.Rotation = -1.5707964f;
        this.Icon.Scale = 0.7f;
        this.Animation.Scale = 0.7f;
        // Stretches the sprites vertically by the stage's scale factor.
        this.Icon.Size = new Microsoft.Xna.Framework.Vector2(1f, c.GetScaleFactor());
        this.Animation.Size = new Microsoft.Xna.Framework.Vector2(1f, c.GetScaleFactor());
        // Just right of the stage edge, at the stage's hit position.
        this.Icon.Velocity = new Microsoft.Xna.Framework.Vector2(c.GetLeft() + c.stageWidth + 1f, c.GetTop() + c.GetHitPosition());
        // The two cases use slightly different offsets: 6.6 and 474.8 when hit, 8 and 478
        // otherwise, with the Y scaled by the stage. At a scale of 1, the Y difference is 3.2
        // units.
        if (this.IsHit)
        {
            this.Animation.Velocity = new Microsoft.Xna.Framework.Vector2(c.GetLeft() + c.stageWidth + 6.6f, c.GetTop() + 474.8f * c.GetScaleFactor());
        }
        else
        {
            this.Animation.Velocity = new Microsoft.Xna.Framework.Vector2(c.GetLeft() + c.stageWidth + 8f, c.GetTop() + 478f * c.GetScaleFactor());
        }
        this.IsVisible = false;
        this.Layer.Add(this.Sprites);
    }
}

internal partial class MetaAiRuleset : fenvivik.GameModes.Edit.AiMod.AiModRuleset
{
    /// <summary>
    /// The difficulty label stored by RunAllRules and reported by CompleteRules.
    /// </summary>
    public fenvivik.GameModes.Edit.AiMod.BeatmapDifficulty difficulty;

    /// <summary>
    /// Set to true in the constructor; when false, both rule steps report nothing.
    /// </summary>
    protected bool isActive;

    public MetaAiRuleset()
    {
        this.isActive = true;
    }

    public override fenvivik.GameModes.Edit.AiMod.AiModType Type
    {
        get
        {
            return fenvivik.GameModes.Edit.AiMod.AiModType.Meta;
        }
    }

    protected override void RunAllRules(fenvivik.GameplayElements.HitObjectManagerBase c)
    {
        // A negative star rating is treated as not yet computed, so the difficulty info is applied
        // from the hit objects first.
        if (this.GetBeatmap().DifficultyTomStars(this.GetBeatmap().GetPlayMode(), (fenvivik_common.Mods)0) < 0.0)
        {
            this.GetBeatmap().ApplyDifficultyInfo(c as HitObjectManager);
        }
        // Must come before CompleteRules, which prints this label.
        this.difficulty = this.GetBeatmap().GetDifficultyLabel();
        this.RunRules();
        this.CompleteRules();
    }

    /// <summary>
    /// The metadata every difficulty needs: artist, title, creator, difficulty name and audio.
    /// </summary>
    protected void RunRules()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = this.GetBeatmap();
        // Does nothing while inactive or with no beatmap loaded.
        if (!this.isActive || beatmap == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(beatmap.Artist))
        {
            // -1 stands where a time would go, since these issues apply to the whole map;
            // CompareTimings passes a timing point's time in the same place.
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, @"The artist is missing.");
        }
        if (string.IsNullOrEmpty(beatmap.Title))
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, @"The title is missing.");
        }
        if (string.IsNullOrEmpty(beatmap.creator))
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, @"The creator is missing.");
        }
        if (string.IsNullOrEmpty(beatmap.difficultyName))
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, @"The difficulty name is missing.");
        }
        if (string.IsNullOrEmpty(beatmap.audioPath))
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, @"No audio file is set.");
        }
        // A negative track start offset is reported as a warning, not an error.
        if (beatmap.trackStartOffset < 0)
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Warning, @"No preview point is set.");
        }
    }

    /// <summary>
    /// Tells the difficulty the star rating puts the map at.
    /// </summary>
    protected void CompleteRules()
    {
        if (this.isActive)
        {
            // Reports the label at Info severity, as in "Difficulty: Normal.".
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Info, @"Difficulty: " + this.difficulty + @".");
        }
    }
}

internal sealed partial class MapsetAiRuleset : fenvivik.GameModes.Edit.AiMod.AiModRuleset
{
    /// <summary>
    /// Every loaded beatmap that IsSameSet matches, the current one included.
    /// </summary>
    protected List<fenvivik.GameplayElements.Beatmaps.Beatmap> mapsetBeatmaps;

    /// <summary>
    /// An index into mapsetBeatmaps, or -1 before any beatmap is checked; the same holds for
    /// highestIndex.
    /// </summary>
    private int lowestIndex;

    private int highestIndex;

    /// <summary>
    /// Counts timing mismatches; together with breakCount it decides whether the all-clear message
    /// is reported.
    /// </summary>
    private int timingPointCount;

    /// <summary>
    /// Counts metadata fields that differ.
    /// </summary>
    private int breakCount;

    /// <summary>
    /// The longest drain time in the set, in seconds.
    /// </summary>
    private double drainTime;

    public MapsetAiRuleset()
    {
    }

    public override fenvivik.GameModes.Edit.AiMod.AiModType Type
    {
        get
        {
            return fenvivik.GameModes.Edit.AiMod.AiModType.Mapset;
        }
    }

    protected override void RunAllRules(fenvivik.GameplayElements.HitObjectManagerBase c)
    {
        // The holder carries the current beatmap into the IsSameSet predicate.
        MapsetAiRuleset.BeatmapHolder holder = new MapsetAiRuleset.BeatmapHolder();
        holder.target = BeatmapManager.GetCurrent();
        this.mapsetBeatmaps = BeatmapManager.loadedBeatmaps.FindAll(new Predicate<fenvivik.GameplayElements.Beatmaps.Beatmap>(holder.IsSameSet));
        // Clears totals from any earlier run.
        this.ResetChecks();
        for (int i = 0; i < this.mapsetBeatmaps.Count; i++)
        {
            fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = this.mapsetBeatmaps[i];
            this.CheckBeatmap(beatmap);
            // Compared by file hash, so the current map is never compared with itself; the others
            // are loaded from their files first.
            if (beatmap.fileHash != holder.target.fileHash)
            {
                beatmap.LoadFromFile();
                this.CompareTimings(holder.target, beatmap);
                this.CompareMetadata(holder.target, beatmap);
            }
        }
        // Runs after the loop, once the easiest difficulty and the longest drain time are known.
        this.CheckMapset();
        this.ReportResults();
    }

    private sealed partial class BeatmapHolder
    {
        public fenvivik.GameplayElements.Beatmaps.Beatmap target;
    }

    private void ResetChecks()
    {
        this.lowestIndex = -1;
        this.highestIndex = -1;
        this.timingPointCount = 0;
        this.breakCount = 0;
        this.drainTime = 0.0;
    }

    /// <summary>
    /// Notes the easiest and hardest difficulty and the longest drain time.
    /// </summary>
    private void CheckBeatmap(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
    {
        // IndexOf finds the first equal beatmap in the list.
        int index = this.mapsetBeatmaps.IndexOf(beatmap);
        double stars = beatmap.DifficultyTomStars(beatmap.GetPlayMode(), (fenvivik_common.Mods)0);
        // Strict comparisons keep the earlier map on a tie. Ratings of 2.1, 4.5 and 3.0 end with
        // lowestIndex 0 and highestIndex 1.
        if (this.lowestIndex < 0 || stars < this.mapsetBeatmaps[this.lowestIndex].DifficultyTomStars(this.mapsetBeatmaps[this.lowestIndex].GetPlayMode(), (fenvivik_common.Mods)0))
        {
            this.lowestIndex = index;
        }
        if (this.highestIndex < 0 || stars > this.mapsetBeatmaps[this.highestIndex].DifficultyTomStars(this.mapsetBeatmaps[this.highestIndex].GetPlayMode(), (fenvivik_common.Mods)0))
        {
            this.highestIndex = index;
        }
        this.drainTime = Math.Max(this.drainTime, beatmap.drainTimeSeconds);
    }

    /// <summary>
    /// Uninherited timing points must be the same in every difficulty.
    /// </summary>
    private void CompareTimings(fenvivik.GameplayElements.Beatmaps.Beatmap target, fenvivik.GameplayElements.Beatmaps.Beatmap other)
    {
        // Only uninherited points, those that change timing, are compared.
        List<TimingPoint> mine = target.timingPoints.FindAll(t => t.IsTimingChange());
        List<TimingPoint> theirs = other.timingPoints.FindAll(t => t.IsTimingChange());
        foreach (TimingPoint t in mine)
        {
            // A point counts as matched within 1 ms and 0.001 of beat length, so 1000.4 against
            // 1000 passes. Only the current map's points are searched for in the other map.
            if (!theirs.Exists(o => Math.Abs(o.time - t.time) < 1.0 && Math.Abs(o.beatLength - t.beatLength) < 0.001))
            {
                this.timingPointCount++;
                this.Report((int)t.time, fenvivik.GameModes.Edit.AiMod.Severity.Warning, @"Timing point differs in " + other.difficultyName + @".");
            }
        }
        // An extra point in the other map is caught only by this count check.
        if (mine.Count != theirs.Count)
        {
            this.timingPointCount++;
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Warning, @"Number of uninherited timing points differs in " + other.difficultyName + @".");
        }
    }

    /// <summary>
    /// Artist, title, source, tags and audio must match across the set.
    /// </summary>
    private void CompareMetadata(fenvivik.GameplayElements.Beatmaps.Beatmap target, fenvivik.GameplayElements.Beatmaps.Beatmap other)
    {
        // Each row is a field name, then the current map's value and the other map's. The string
        // != compares by value, so null and empty count as different.
        string[,] fields = { { @"Artist", target.Artist, other.Artist }, { @"Title", target.Title, other.Title }, { @"Source", target.source, other.source }, { @"Tags", target.Tags, other.Tags }, { @"Audio file", target.audioPath, other.audioPath } };
        for (int i = 0; i < fields.GetLength(0); i++)
        {
            if (fields[i, 1] != fields[i, 2])
            {
                this.breakCount++;
                this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Error, fields[i, 0] + @" differs in " + other.difficultyName + @".");
            }
        }
        // Reported as a warning, and not added to the counts.
        if (target.previewTime != other.previewTime)
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Warning, @"Preview point differs in " + other.difficultyName + @".");
        }
    }

    /// <summary>
    /// A set whose drain time is under five minutes needs an Easy or Normal difficulty.
    /// </summary>
    private void CheckMapset()
    {
        // 300 seconds is five minutes; with no beatmaps, or a drain time of five minutes or more,
        // the check is skipped.
        if (this.lowestIndex < 0 || this.drainTime >= 300.0)
        {
            return;
        }
        // Labels compare in enum order, so any label past Normal triggers the warning.
        if (this.mapsetBeatmaps[this.lowestIndex].GetDifficultyLabel() > fenvivik.GameModes.Edit.AiMod.BeatmapDifficulty.Normal)
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Warning, @"The easiest difficulty is harder than Normal.");
        }
    }

    private void ReportResults()
    {
        // Both indexes are set on the first beatmap checked, so lowestIndex is valid here too.
        if (this.highestIndex >= 0)
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Info, this.mapsetBeatmaps.Count + @" difficulties, from " + this.mapsetBeatmaps[this.lowestIndex].difficultyName + @" to " + this.mapsetBeatmaps[this.highestIndex].difficultyName + @".");
        }
        // Only for a set of two or more maps with no timing or metadata mismatch.
        if (this.timingPointCount + this.breakCount == 0 && this.mapsetBeatmaps.Count > 1)
        {
            this.Report(-1, fenvivik.GameModes.Edit.AiMod.Severity.Info, @"Timing and metadata match across the set.");
        }
    }

    private sealed partial class BeatmapHolder
    {
        public bool IsSameSet(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap)
        {
            // The current map always matches. With a positive set id, maps match by id; otherwise
            // they match by folder name.
            return beatmap == this.target || this.target != null && (this.target.beatmapSetId > 0 ? beatmap.beatmapSetId == this.target.beatmapSetId : beatmap.folderName == this.target.folderName);
        }
    }
}

internal sealed partial class KeyCounterOverlay : fenvivik.Framework.DrawableGameComponent
{
    /// <summary>
    /// The declaration order sets the counters' top-to-bottom order, and the &gt;= Mouse1 tests
    /// depend on both mouse kinds coming after the key kinds.
    /// </summary>
    private enum KeyKind
    {
        Key1,

        Key2,

        Mouse1,

        Mouse2
    }

    private sealed partial class KeyCounter
    {
        internal Sprite background;

        internal Sprite nameText;

        internal DigitSprite keyLabel;

        internal int index;

        internal KeyCounterOverlay.KeyKind key;

        private Microsoft.Xna.Framework.Graphics.Color defaultColour = Microsoft.Xna.Framework.Graphics.Color.White;

        private Microsoft.Xna.Framework.Graphics.Color keyColour = new Microsoft.Xna.Framework.Graphics.Color(255, 222, 0);

        private Microsoft.Xna.Framework.Graphics.Color mouseColour = new Microsoft.Xna.Framework.Graphics.Color(248, 0, 158);

        private bool isPressed;

        internal List<Sprite> sprites = new List<Sprite>();

        public KeyCounter(KeyCounterOverlay.KeyKind c, Microsoft.Xna.Framework.Vector2 e)
        {
            this.key = c;
            // A static background centred on the given point, drawn at depth 0.98.
            this.background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402539540), fenvivik.Graphics.Skinning.SkinSource.All, null), (SpriteType)6, Anchor.Centre, (Origin2)0, e)
            {
                IsStatic = true,
                Depth = 0.98f
            };
            this.sprites.Add(this.background);
            // Minimal mode keeps only the background, with no name and no count.
            if (fenvivik.GameBase.MinimalMode)
            {
                return;
            }
            // A counter with no name is greyed and half transparent, and gets no labels.
            if (string.IsNullOrEmpty(this.GetKeyName()))
            {
                this.background.Tint = Microsoft.Xna.Framework.Graphics.Color.LightGray;
                this.background.Opacity = 0.5f;
                return;
            }
            // The label is the enum name, such as "Key1", coloured from the default skin.
            TextSprite text = new TextSprite(this.GetKeyName(), 12f, e, 1f, true, SkinResources.DefaultSkin.Colours[StringTable.Lookup(1402562643)]);
            text.Origin = Anchor.Centre;
            this.nameText = text;
            text.SetBorderColour(Microsoft.Xna.Framework.Graphics.Color.White);
            this.sprites.Add(this.nameText);
            this.keyLabel = new DigitSprite(string.Empty, StringTable.Lookup(1402532576), 1f, (SpriteType)6, Anchor.Centre, (Origin2)0, e, 1f, true, SkinResources.DefaultSkin.Colours[StringTable.Lookup(1402562643)], true, fenvivik.Graphics.Skinning.SkinSource.All);
            // The count stays hidden until the first press.
            this.keyLabel.Opacity = 0f;
            this.sprites.Add(this.keyLabel);
        }
    }

    private SpriteManager2 spriteManager;

    private List<KeyCounterOverlay.KeyCounter> counters = new List<KeyCounterOverlay.KeyCounter>();

    public KeyCounterOverlay() : base(fenvivik.GameBase.Instance)
    {
        this.spriteManager = new SpriteManager2(true);
        this.Initialize();
    }

    protected override void Dispose(bool c)
    {
        this.spriteManager.Dispose();
        base.Dispose(c);
    }

    public override void Initialize()
    {
        // The counters are centred 40 units below the window's middle for team types 2 and 3, and
        // 40 units above it otherwise.
        int num = fenvivik.GameBase.Window.GetHeight() / 2 + ((MultiplayerMode.lobbyData != null && (MultiplayerMode.lobbyData.matchTeamType == (fenvivik_common.MatchTeamTypes)3 || MultiplayerMode.lobbyData.matchTeamType == (fenvivik_common.MatchTeamTypes)2)) ? 40 : -40);
        // Rotated a quarter turn and anchored at the window's right edge, as the backdrop for the
        // column.
        Sprite background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402539573), fenvivik.Graphics.Skinning.SkinSource.All, null), (SpriteType)6, Anchor.TopLeft, (Origin2)0, new Microsoft.Xna.Framework.Vector2((float)fenvivik.GameBase.Window.GetWidth(), (float)num))
        {
            Rotation = 1.5707964f,
            Size = new Microsoft.Xna.Framework.Vector2(1.05f, 1f),
            IsStatic = true,
            Depth = 0.9f
        };
        this.spriteManager.Add(background);
        float num2 = 0f;
        KeyCounterOverlay.KeyKind[] array = (KeyCounterOverlay.KeyKind[])Enum.GetValues(typeof(KeyCounterOverlay.KeyKind));
        for (int i = 0; i < array.Length; i++)
        {
            KeyCounterOverlay.KeyKind c = array[i];
            // 15 units in from the right edge, starting 19 below num and 29.5 apart: with num at
            // 340, the counters sit at 359, 388.5, 418 and 447.5.
            Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2((float)(fenvivik.GameBase.Window.GetWidth() - 15), num + 19f + num2);
            KeyCounterOverlay.KeyCounter counter = new KeyCounterOverlay.KeyCounter(c, vector);
            this.counters.Add(counter);
            this.spriteManager.Add(counter.sprites);
            num2 += 29.5f;
        }
        base.Initialize();
    }

    public override void Draw()
    {
        this.spriteManager.Draw();
        base.Draw();
    }

    public override void Update()
    {
        _ = InputState.ButtonState;
        // Mouse counters respond when mouse buttons are allowed, or whenever blur effects are off.
        bool flag = InputState.MouseButtonsAllowed() || !ConfigBindings.EnableBlurEffects;
        switch (Player.GetCurrentMode())
        {
        case (fenvivik_common.PlayModes)0:
            // Presses made by keys count on the key counters; real mouse presses count on the
            // mouse counters.
            this.SetPressed(KeyCounterOverlay.KeyKind.Mouse1, flag && InputState.LeftButton && !InputState.LeftButtonFromKey);
            this.SetPressed(KeyCounterOverlay.KeyKind.Mouse2, flag && InputState.RightButton && !InputState.RightButtonFromKey);
            this.SetPressed(KeyCounterOverlay.KeyKind.Key1, InputState.LeftButton && InputState.LeftButtonFromKey);
            this.SetPressed(KeyCounterOverlay.KeyKind.Key2, InputState.RightButton && InputState.RightButtonFromKey);
            break;
        // For mode 2 the flags come from the ReplayOverlay's last Update; Mouse2 is left as it
        // was. Other modes update no counter.
        case (fenvivik_common.PlayModes)2:
        {
            ReplayOverlay overlay = Player.Current.playfield as ReplayOverlay;
            this.SetPressed(KeyCounterOverlay.KeyKind.Key1, overlay.k1Pressed);
            this.SetPressed(KeyCounterOverlay.KeyKind.Key2, overlay.k2Pressed);
            this.SetPressed(KeyCounterOverlay.KeyKind.Mouse1, overlay.m1Pressed);
            break;
        }
        }
        base.Update();
    }

    private sealed partial class KeyCounter
    {
        internal int count;

        /// <summary>
        /// Counters for mouse buttons have no name while mouse buttons are off in play.
        /// </summary>
        internal string GetKeyName()
        {
            // Mouse kinds lose their name while mouse buttons are not allowed; the name is read
            // once, in the constructor.
            return key >= KeyKind.Mouse1 && !InputState.MouseButtonsAllowed() ? string.Empty : key.ToString();
        }

        /// <summary>
        /// A new press counts once and lights the counter in its key or mouse colour; a release dims it.
        /// </summary>
        internal void SetPressed(bool pressed)
        {
            // Acts only on a change, so holding a key counts once rather than every frame.
            if (pressed == isPressed)
                return;
            isPressed = pressed;
            // Pressed keys light up in the key colour and mouse buttons in the mouse colour; a
            // release restores white.
            background.Tint = pressed ? (key >= KeyKind.Mouse1 ? mouseColour : keyColour) : defaultColour;
            // A release, or a counter built without labels, stops after the tint.
            if (!pressed || keyLabel == null)
                return;
            count++;
            keyLabel.SetText(count.ToString());
            keyLabel.Opacity = 1f;
            // From the first press on, the count replaces the name.
            if (nameText != null)
                nameText.Opacity = 0f;
        }
    }

    private void SetPressed(KeyKind key, bool pressed)
    {
        // Updates every counter of that kind.
        foreach (KeyCounter counter in counters)
        {
            if (counter.key == key)
                counter.SetPressed(pressed);
        }
    }
}

/// <summary>
/// Invite and channel state shared through static fields, starting empty and idle.
/// </summary>
internal static class InviteState
{
    internal static bool isBusy = false;

    public static List<TextSegment> Users = new List<TextSegment>();

    internal static TextSegment activeChannel = null;

    internal static List<fenvivik.Online.Invite> Invites = new List<fenvivik.Online.Invite>();

    internal static bool hasNewInvites = false;
}

internal sealed partial class HitFeedbackOverlay : fenvivik.Framework.DrawableGameComponent
{
    internal SpriteManager2 spriteManager;

    private Sprite cursor;

    private bool initialised;

    private int lastUpdateTime;

    /// <summary>
    /// The points drawn each frame, rebuilt by Refresh.
    /// </summary>
    private List<PointWithIndex> points = new List<PointWithIndex>();

    public HitFeedbackOverlay(fenvivik.Framework.Game c) : base(c)
    {
        this.spriteManager = new SpriteManager2(true);
    }

    protected override void Dispose(bool c)
    {
        this.spriteManager.Dispose();
        base.Dispose(c);
    }

    public override void Draw()
    {
        // Builds the cursor and points on the first Draw rather than in the constructor.
        if (!this.initialised)
        {
            this.Initialise();
        }
        // A scale of zero skips all drawing, and Update skips its refresh the same way.
        if (this.spriteManager.Scale == 0f)
        {
            return;
        }
        this.spriteManager.Draw();
        fenvivik.GameBase.PrimitiveBatch.Begin();
        foreach (PointWithIndex current in this.points)
        {
            // Alpha is scale × 100 × min(2, 1 + 8·index/100). At scale 1, index 5 gives 140, and
            // from index 13 on the cap gives 200.
            fenvivik.GameBase.PrimitiveBatch.DrawPoint(current.position.X, current.position.Y, new Microsoft.Xna.Framework.Graphics.Color(255, 85, 204, (byte)(this.spriteManager.Scale * 100f * Math.Min(2f, 1f + 8 * current.index / 100f))));
        }
        fenvivik.GameBase.PrimitiveBatch.End();
        base.Draw();
    }

    public override void Update()
    {
        if (this.spriteManager.Scale == 0f)
        {
            return;
        }
        // Rebuilds the points from the score once more than 5000 ms have passed.
        if (fenvivik.GameBase.Time - this.lastUpdateTime > 5000)
        {
            this.Refresh();
        }
        base.Update();
    }

    private void Initialise()
    {
        // A single pink pixel that marks the last point of the path.
        cursor = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Gamefield, Anchor.Centre, Origin2.Audio, Microsoft.Xna.Framework.Vector2.Zero, 1f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 85, 204), null);
        spriteManager.Add(cursor);
        initialised = true;
        Refresh();
    }

    /// <summary>
    /// The cursor path of the current play as points; a spot visited again gets a higher index, so it draws brighter.
    /// </summary>
    private void Refresh()
    {
        lastUpdateTime = fenvivik.GameBase.Time;
        // Cleared first, so a null score leaves nothing to draw.
        points.Clear();
        if (Player.CurrentScore == null)
            return;
        Dictionary<Microsoft.Xna.Framework.Point, PointWithIndex> bySpot = new Dictionary<Microsoft.Xna.Framework.Point, PointWithIndex>();
        foreach (Microsoft.Xna.Framework.Vector2 position in Player.CurrentScore.CursorPath)
        {
            // Buckets positions into a 4-unit grid with integer division: (10.7, 33.2) falls in
            // cell (2, 8).
            Microsoft.Xna.Framework.Point spot = new Microsoft.Xna.Framework.Point((int)position.X / 4, (int)position.Y / 4);
            PointWithIndex point;
            if (bySpot.TryGetValue(spot, out point))
                point.index++;
            else
                points.Add(bySpot[spot] = new PointWithIndex(position));
        }
        // Moves the cursor sprite to the last point in the path.
        if (points.Count > 0)
            cursor.Velocity = points[points.Count - 1].position;
    }
}

internal static class UpdateState
{
    private static bool isChecking;

    private static bool hasUpdate;

    private static string[] files;

    private static int retryCount;

    /// <summary>
    /// Starts an update check unless one is running; a failed check is tried again up to three times.
    /// </summary>
    internal static void CheckForUpdates()
    {
        // A second call while a check is running returns at once.
        if (isChecking)
            return;
        isChecking = true;
        fenvivik_common.Updater.CommonUpdater.Check((updated, error) =>
        {
            // Cleared before any retry, so the recursive call is not blocked by the guard above.
            isChecking = false;
            // The counter is never reset, so a failed check gets at most three further tries in
            // total: the fourth failure makes it 4 and stops retrying.
            if (error != null && ++retryCount <= 3)
            {
                CheckForUpdates();
                return;
            }
            files = System.Array.ConvertAll(updated, f => f.filename);
            // Any listed file means an update is available.
            hasUpdate = files.Length > 0;
        }, ConfigBindings.ReleaseChannel.Value, System.Threading.ThreadPriority.Lowest);
    }
}

/// <summary>
/// A preset that starts at 640 by 480, with an extended height of 768.
/// </summary>
internal sealed class ResolutionPreset
{
    internal int Width = 640;

    internal int Height = 480;

    internal int ExtendedHeight = 768;

    internal ResolutionPreset()
    {
    }
}

internal sealed class KeyboardHandler : IStateProvider
{
    /// <summary>
    /// A filter returns true to claim the key, which stops the filters after it.
    /// </summary>
    internal delegate bool KeyPressFilter(object sender, Microsoft.Xna.Framework.Input.Keys key);

    internal delegate bool KeyStateFilter(object sender, Microsoft.Xna.Framework.Input.Keys key, bool pressed);

    public static bool isRecording;

    public static bool isReplaying;

    public static bool isSuspended;

    private static KeyboardHandler.KeyPressFilter keyDownFilter;

    private static KeyboardHandler.KeyPressFilter keyUpFilter;

    private static KeyboardHandler.KeyStateFilter keyStateFilter;

    /// <summary>
    /// True while either Control key is held.
    /// </summary>
    internal static bool ControlPressed => InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftControl) || InputState.pressedKeys.Contains(Microsoft.Xna.Framework.Input.Keys.RightControl);

    /// <summary>
    /// Adds to the multicast chain; Raise calls the newest addition first.
    /// </summary>
    internal static void AddFilter(KeyboardHandler.KeyPressFilter filter) => keyDownFilter += filter;
    internal static void RemoveFilter(KeyboardHandler.KeyPressFilter filter) => keyDownFilter -= filter;
    internal static void AddStateFilter(KeyboardHandler.KeyStateFilter filter) => keyStateFilter += filter;
    internal static void RemoveStateFilter(KeyboardHandler.KeyStateFilter filter) => keyStateFilter -= filter;

    /// <summary>
    /// A key went down (from the window, or sent by the game itself): the newest filter sees it
    /// first and one that returns true stops the rest.
    /// </summary>
    internal static bool OnKeyDown(Microsoft.Xna.Framework.Input.Keys key)
    {
        // A suspended handler, or the None key, is neither recorded nor passed on.
        if (isSuspended || key == Microsoft.Xna.Framework.Input.Keys.None)
            return false;
        // Kept free of duplicates, so a repeated key-down does not add the key twice.
        if (!InputState.pressedKeys.Contains(key))
            InputState.pressedKeys.Add(key);
        // State filters run first; if one claims the key, || skips the key-down filters.
        bool handled = Raise(keyStateFilter, f => f(null, key, true)) || Raise(keyDownFilter, f => f(null, key));
        // The KeyPress event fires even when a filter claimed the key, and its result is ORed in.
        handled |= InputState.TriggerEvent(GameState.KeyPress);
        return handled;
    }

    internal static void OnKeyUp(Microsoft.Xna.Framework.Input.Keys key)
    {
        // Removed even while suspended, so a key is never left marked as held.
        InputState.pressedKeys.Remove(key);
        // On release, every chain runs and the results are ignored.
        Raise(keyStateFilter, f => f(null, key, false));
        Raise(keyUpFilter, f => f(null, key));
        InputState.TriggerEvent(GameState.KeyRelease);
    }

    /// <summary>
    /// Calls the chain's delegates from the newest to the oldest and stops at the first true. With
    /// A added before B, B runs first, and A never runs if B returns true.
    /// </summary>
    static bool Raise<T>(T chain, System.Func<T, bool> call) where T : System.Delegate
    {
        if (chain == null)
            return false;
        System.Delegate[] list = chain.GetInvocationList();
        for (int i = list.Length - 1; i >= 0; i--)
            if (call((T)list[i]))
                return true;
        return false;
    }

    /// <summary>
    /// Maps a window key code to the game's key, telling the left and right modifier keys apart.
    /// </summary>
    internal static Microsoft.Xna.Framework.Input.Keys FromWindowKey(System.Windows.Forms.Keys code)
    {
        // The generic Shift, Control and Alt codes map to their left-hand keys.
        switch (code)
        {
            case System.Windows.Forms.Keys.ShiftKey: return Microsoft.Xna.Framework.Input.Keys.LeftShift;
            case System.Windows.Forms.Keys.ControlKey: return Microsoft.Xna.Framework.Input.Keys.LeftControl;
            case System.Windows.Forms.Keys.Menu: return Microsoft.Xna.Framework.Input.Keys.LeftAlt;
            case System.Windows.Forms.Keys.Return: return Microsoft.Xna.Framework.Input.Keys.Enter;
            // Masks off the modifier flags and casts by number, since both enums number keys by
            // Windows virtual-key codes.
            default: return (Microsoft.Xna.Framework.Input.Keys)(int)(code & System.Windows.Forms.Keys.KeyCode);
        }
    }

    /// <summary>
    /// Runs while not suspended and never completes; its progress is the number of keys held.
    /// </summary>
    internal override bool IsRunning() => !isSuspended;
    internal override void Process() { }
    internal override void SetActive(bool active) { }
    internal override bool IsComplete() => false;
    internal override int GetProgress() => InputState.pressedKeys.Count;
}

/// <summary>
/// Cursor, key and hit-object tracking state for playback, with host and objects as its only public
/// members.
/// </summary>
internal sealed class PlaybackState
{
    private bool isEnabled = true;

    private bool isPaused;

    private int currentIndex;

    private int nextIndex;

    private HitObject2 currentObject;

    private HitObject2 nextObject;

    private HitObject2 previousObject;

    private int startTime;

    private int endTime;

    private int lastTime;

    private float progress;

    private int frameCount;

    private int skipCount;

    private int lastFrameTime;

    private bool isMoving;

    private bool isHolding;

    private bool wasHolding;

    private bool isSpinning;

    private int spinStartTime;

    private int spinEndTime;

    private bool keyDown;

    private int keyDownTime;

    private int keyUpTime;

    private bool alternate;

    private bool useSecondKey;

    private bool finished;

    public Player host;

    public HitObjectManager objects;

    private Microsoft.Xna.Framework.Vector2 currentPosition = Microsoft.Xna.Framework.Vector2.Zero;

    private Microsoft.Xna.Framework.Vector2 targetPosition = Microsoft.Xna.Framework.Vector2.Zero;

    private Microsoft.Xna.Framework.Vector2 previousPosition = Microsoft.Xna.Framework.Vector2.Zero;

    private Microsoft.Xna.Framework.Vector2 cursorPosition;
}

internal class ContainerComponent : fenvivik.Framework.DrawableGameComponent
{
    internal SpriteManager2 container = new SpriteManager2(true);

    /// <summary>
    /// A null game falls back to GameBase.Instance.
    /// </summary>
    public ContainerComponent(fenvivik.Framework.Game c = null) : base((c == null) ? fenvivik.GameBase.Instance : c)
    {
    }

    public override void Initialize()
    {
        base.Initialize();
        // Reports initialisation to the game after the base has finished.
        fenvivik.GameBase.OnComponentInitialized();
    }

    public override void Draw()
    {
        // The container's sprites are drawn before the base draw.
        this.container.Draw();
        base.Draw();
    }

    public override void Update()
    {
        base.Update();
    }
}

internal sealed class ColourBookmarkAction : fenvivik.GameModes.Edit.Records.BookmarkAction
{
    internal ColourBookmarkAction(fenvivik.GameModes.Edit.Records.BookmarkRecord c, fenvivik.GameModes.Edit.Records.Modifier e) : base(c, e)
    {
        // Marks the action as a colour action.
        this.Type = fenvivik.GameModes.Edit.Records.ActionType.Colour;
    }

    // A bookmark is a bare time with no colour, so there is nothing to capture or restore.
    internal override bool IsStorageEmpty() => true;

    /// <summary>
    /// Nothing is backed up, matching the empty storage above.
    /// </summary>
    internal override bool HasBackupData() => false;

    /// <summary>
    /// Has no state to restore, so applying does nothing.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
    }
}
