/*
 * Runs an offset calibration screen. Markers scroll to the metronome in time with the playing
 * track, and taps, key presses or the arrow keys change ConfigBindings.PreviewDelayMs. Initialize
 * registers the handlers, builds the sprites and starts the current beatmap if its track is
 * stopped. Update derives the timings from the beat length on first use, spawns markers ahead of
 * their beats, clicks and flashes the metronome on counted beats, resets when time goes backwards
 * and removes markers that have finished. Beats are counted in halves, since beatLength is half of
 * TimingHelper.BeatLength.
 */
using System.Collections.Generic;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed partial class ResultsScreen2 : ContainerComponent
{
    private SpriteManager2 spriteManager;
    private TextSprite offsetText;
    private CheckBox2 soundCheckbox;
    private Sprite metronome;
    private List<Sprite> markers;
    private int travelDistance;
    private Sprite marker;
    private fenvivik.GameplayElements.Beatmaps.Beatmap beatmap;
    private bool clearMarkers;
    private bool waitingForRelease;
    private bool listening;
    private int lastHitTime;
    private int lastBeat;
    private int lastSpawnedBeat;
    private CheckBox2 rightCheckbox;
    private CheckBox2 leftCheckbox;
    private int leadIn;
    private double beatLength;
    private BackOverlay backOverlay;

    internal ResultsScreen2(fenvivik.Framework.Game game) : base(game)
    {
    }

    /// <summary>
    /// The key press handler is registered both as a key state filter and as an input handler;
    /// Dispose removes the filter and both handlers.
    /// </summary>
    public override void Initialize()
    {
        KeyboardHandler.AddStateFilter(new KeyboardHandler.KeyStateFilter(OnArrowKey));
        InputState.RegisterHandler(GameState.KeyPress, new fenvivik.Input.InputHandlerDelegate(OnKeyPress), MatrixElement.High, InputMode.Default);
        InputState.RegisterHandler(GameState.Click, new fenvivik.Input.InputHandlerDelegate(OnTap), MatrixElement.High, InputMode.Default);

        spriteManager = new SpriteManager2(true);
        // The back handler is created once, kept in a static field and reused by later screens.
        backOverlay = new BackOverlay(HandlerCache.cachedHandler ?? (HandlerCache.cachedHandler = new System.EventHandler(HandlerCache.Shared.OnBack)), true, false);
        spriteManager.Add<Sprite>(backOverlay.Elements);

        TextSprite description = new TextSprite(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)420), 16f, new Vector2(fenvivik.GameBase.Window.GetWidth() / 2, 400f), new Vector2(500f, 0f), 0.8f, true, Color.White, false);
        description.Alignment = DrawLayer.Centre;
        description.Origin = Anchor.TopCentre;
        spriteManager.Add(description);

        metronome = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529392), SkinSource.All, null), SpriteType.Stage, Anchor.Centre, Origin2.Default, new Vector2(fenvivik.GameBase.Window.GetWidth() / 2, 240f), 0.8f, true, Color.White, null);
        metronome.Size = new Vector2(0.1f, 2f);
        spriteManager.Add(metronome);

        offsetText = new TextSprite(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)421), 30f, new Vector2(50f, 20f), 0.8f, true, Color.White);
        spriteManager.Add(offsetText);
        // offsetText is reassigned: the label sprite stays in the manager, and the field now holds
        // the value text placed just right of the label's measured width, which RefreshOffset
        // rewrites.
        offsetText = new TextSprite(ConfigBindings.PreviewDelayMs.ToString(), 30f, new Vector2(50f + offsetText.MeasureText().X, 20f), 0.8f, true, Color.YellowGreen);
        offsetText.SetBold(true);
        spriteManager.Add(offsetText);

        soundCheckbox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)422), new Vector2(50f, 80f), 0.8f, false);
        spriteManager.Add<Sprite>(soundCheckbox.Sprites);
        soundCheckbox.AddCheckedHandler(new ObjectFlagCallback(OnSoundChecked));

        leftCheckbox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)423), new Vector2(50f, 60f), 0.8f, false);
        spriteManager.Add<Sprite>(leftCheckbox.Sprites);
        leftCheckbox.AddCheckedHandler(new ObjectFlagCallback(OnHalfBeatsChecked));

        rightCheckbox = new CheckBox2(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)424), new Vector2(150f, 60f), 0.8f, false);
        spriteManager.Add<Sprite>(rightCheckbox.Sprites);
        rightCheckbox.AddCheckedHandler(new ObjectFlagCallback(OnHideMarkersChecked));

        soundCheckbox.Show();
        markers = new List<Sprite>();

        // With no track at all, the null-conditional gives null, which is not false, so playback
        // is started only for an existing track that is stopped.
        if (TimingHelper.AudioTrack?.IsPlaying() == false)
        {
            TimingHelper.Play(BeatmapManager.GetCurrent(), false, false, true, false);
            TimingHelper.ResetRate();
            TimingHelper.StartPlayback();
        }

        base.Initialize();
        RefreshOffset(false);
    }

    protected override void Dispose(bool disposing)
    {
        KeyboardHandler.RemoveStateFilter(new KeyboardHandler.KeyStateFilter(OnArrowKey));
        InputState.UnregisterHandler(new fenvivik.Input.InputHandlerDelegate(OnKeyPress));
        InputState.UnregisterHandler(new fenvivik.Input.InputHandlerDelegate(OnTap));
        spriteManager.Dispose();
        base.Dispose(disposing);
    }

    public override void Update()
    {
        RefreshOffset(false);

        // Each timing is derived on the first frame it comes out nonzero. travelDistance and
        // leadIn are how many 120-unit steps fit in 1120 minus the width and in 560 minus half the
        // width, times the beat length. A 640 window and 500 ms beats give travelDistance 2000,
        // leadIn 1000 and beatLength 250.
        if (travelDistance == 0)
        {
            travelDistance = (int)((1120 - fenvivik.GameBase.Window.GetWidth()) / 120f * TimingHelper.BeatLength());
        }
        if (leadIn == 0)
        {
            leadIn = (int)((560 - fenvivik.GameBase.Window.GetWidth() / 2) / 120f * TimingHelper.BeatLength());
        }
        if (beatLength == 0d)
        {
            beatLength = TimingHelper.BeatLength() / 2d;
        }

        double time = TimingHelper.BeatTime();
        // Markers are spawned leadIn early: at time 9000 with leadIn 1000 and beatLength 250 the
        // spawn beat is 40, whose marker reaches the metronome on half beat 40.
        int spawnBeat = (int)((time + leadIn) / beatLength);
        if (spawnBeat > lastSpawnedBeat)
        {
            lastSpawnedBeat = spawnBeat;
            if (IsCountedBeat(lastSpawnedBeat))
            {
                SpawnMarker();
            }
        }

        int currentBeat = (int)(time / beatLength);
        // Time going backwards, e.g. the track looping, resets state through RefreshOffset(true).
        if (currentBeat < lastBeat)
        {
            RefreshOffset(true);
        }
        else if (currentBeat > lastBeat)
        {
            lastBeat = currentBeat;
            // After a tap the clicks stay muted until a half beat passes lastHitTime plus half of
            // leadIn. A tap at 9000 with leadIn 1000 unmutes on the first half beat after 9500,
            // and that beat itself stays silent.
            if (listening && !waitingForRelease)
            {
                if (IsCountedBeat(lastBeat))
                {
                    TimingHelper.PlaySample(StringTable.Lookup(1402490214), 100, SkinSource.ExceptBeatmap);
                    // The metronome flashes from white to black over 80 ms.
                    metronome.Transformations.Add(new Transformation(Color.White, Color.Black, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 80));
                }
            }
            else if (listening && time > lastHitTime + leadIn / 2)
            {
                waitingForRelease = false;
            }
        }

        for (int i = 0; i < markers.Count; i++)
        {
            // A marker whose x has reached its path's end, window width minus 560, is removed from
            // both the manager and the list.
            if (markers[i].Velocity.X <= fenvivik.GameBase.Window.GetWidth() - 560)
            {
                spriteManager.Remove(markers[i]);
                markers.RemoveAt(i);
            }
        }

        if (clearMarkers)
        {
            // Faded markers stay in the list until they reach that end.
            markers.ForEach(HandlerCache.cachedAction ?? (HandlerCache.cachedAction = new System.Action<Sprite>(HandlerCache.Shared.FadeOutMarker)));
            clearMarkers = false;
        }

        base.Update();
    }

    public override void Draw()
    {
        spriteManager.Draw();
        base.Draw();
    }

    [System.Serializable]
    private sealed partial class HandlerCache
    {
        public static System.EventHandler cachedHandler;
        public static System.Action<Sprite> cachedAction;
        public static readonly HandlerCache Shared = new HandlerCache();

        /// <summary>
        /// The back button leaves the wizard for the main menu.
        /// </summary>
        internal void OnBack(object sender, System.EventArgs e)
        {
            fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Menu);
        }

        internal void FadeOutMarker(Sprite marker)
        {
            marker.FadeOut(100);
        }
    }

    /// <summary>
    /// Shows the current offset; with reset, drops the markers and restarts the beat count from now.
    /// </summary>
    private void RefreshOffset(bool reset)
    {
        offsetText.Text = ConfigBindings.PreviewDelayMs.Value.ToString();
        if (!reset || beatLength == 0d)
            return;
        clearMarkers = true;
        waitingForRelease = false;
        // Both counters jump to the current half beat, so the next Update spawns only the marker
        // leadIn ahead, not the ones in between.
        lastBeat = lastSpawnedBeat = (int)(TimingHelper.BeatTime() / beatLength);
    }

    /// <summary>
    /// A marker for the beat just spawned: it starts 560 to the right, passes the metronome on its beat
    /// (leadIn later) and leaves after travelDistance. The right box hides the markers.
    /// </summary>
    private void SpawnMarker()
    {
        if (rightCheckbox.Checked)
            return;
        // leadIn is always half of travelDistance, so the marker is at the path's midpoint, width
        // / 2, at beatTime. A 640 window moves it from x 560 to 80 and puts it at 320 on its beat.
        int beatTime = (int)(lastSpawnedBeat * beatLength + TimingHelper.FirstBeatOffset());
        marker = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529392), SkinSource.All, null), SpriteType.Stage, Anchor.Centre, Origin2.Audio, new Vector2(560f, 240f), 0.9f, false, Color.YellowGreen, null);
        marker.Size = new Vector2(0.1f, 1f);
        marker.Transformations.Add(new Transformation(new Vector2(560f, 240f), new Vector2(fenvivik.GameBase.Window.GetWidth() - 560f, 240f), beatTime - leadIn, beatTime - leadIn + travelDistance));
        markers.Add(marker);
        spriteManager.Add(marker);
    }

    /// <summary>
    /// Whole beats only, or every half beat with the left box.
    /// </summary>
    private bool IsCountedBeat(int halfBeat)
    {
        return halfBeat % 2 == 0 || leftCheckbox.Checked;
    }

    /// <summary>
    /// A tap moves the offset halfway towards the tap's distance from the nearest counted beat.
    /// </summary>
    private bool OnTap(object sender, System.EventArgs e)
    {
        if (beatLength == 0d)
            return false;
        double time = TimingHelper.BeatTime();
        double step = leftCheckbox.Checked ? beatLength : beatLength * 2;
        // Error from the nearest counted beat: with step 500, time 10120 gives 120, so the offset
        // rises by 60; time 9890 gives -110, so it falls by 55.
        double error = time - System.Math.Round(time / step) * step;
        // Math.Round rounds halves to even, so an error of 5 moves the offset by 2.
        ConfigBindings.PreviewDelayMs.Value += (int)System.Math.Round(error / 2);
        lastHitTime = (int)time;
        // Mutes the metronome clicks until Update clears this flag.
        waitingForRelease = true;
        RefreshOffset(false);
        return true;
    }

    private bool OnKeyPress(object sender, System.EventArgs e)
    {
        // Any key press handled here counts as a tap.
        return OnTap(sender, e);
    }

    /// <summary>
    /// Left and right step the offset by one millisecond.
    /// </summary>
    private bool OnArrowKey(object sender, Microsoft.Xna.Framework.Input.Keys key, bool pressed)
    {
        // Other keys return false. Left and right return true on both press and release, but the
        // offset changes only on press.
        if (key != Microsoft.Xna.Framework.Input.Keys.Left && key != Microsoft.Xna.Framework.Input.Keys.Right)
            return false;
        if (pressed)
        {
            ConfigBindings.PreviewDelayMs.Value += key == Microsoft.Xna.Framework.Input.Keys.Left ? -1 : 1;
            RefreshOffset(false);
        }
        return true;
    }

    /// <summary>
    /// The sound box turns the metronome clicks on.
    /// </summary>
    private void OnSoundChecked(object sender, bool flag)
    {
        listening = flag;
    }

    private void OnHalfBeatsChecked(object sender, bool flag)
    {
        // Switching between whole and half beats clears the markers and restarts the count from
        // now.
        RefreshOffset(true);
    }

    private void OnHideMarkersChecked(object sender, bool flag)
    {
        // Checking fades out the markers already shown, and SpawnMarker makes no new ones while it
        // stays checked; unchecking does nothing to existing markers.
        clearMarkers = flag;
    }
}
