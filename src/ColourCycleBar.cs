/*
 * Draws an editor widget with four beat lights, a reset button and a tap button. Draw lights the
 * current beat of the measure and fades it across the beat. The tap button collects tap times in
 * beatTimes and rewrites the active timing point's beat length from them, and the reset button
 * clears them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik_common.Helpers;

internal sealed partial class ColourCycleBar : fenvivik.Framework.DrawableGameComponent
{
    private EditorMode2 editor;
    private TimingEditor timingEditor;
    internal SpriteManager2 spriteManager;
    /// <summary>
    /// Index 0 is the rightmost light and marks the first beat of a measure; indices 1 to 3 run
    /// leftwards.
    /// </summary>
    private ColourCycleSprite[] beatSprites;
    internal Vector2 anchorPosition;
    internal float spacing;
    /// <summary>
    /// Tap times in milliseconds of song time, oldest first.
    /// </summary>
    private List<int> beatTimes = new List<int>();

    internal ColourCycleBar(fenvivik.Framework.Game game, EditorMode2 editor, Vector2 position) : base(game)
    {
        this.editor = editor;
        timingEditor = editor.ToolbarLayerInstance;
        anchorPosition = position;
        spacing = 34f;
        // The constructor builds the sprites itself by calling Initialize.
        Initialize();
    }

    public override void Initialize()
    {
        spriteManager = new SpriteManager2(true);
        spriteManager.Add(new Sprite(TextureLoader.Load(StringTable.Lookup(1402502700), SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.TopLeft, Origin2.Game, anchorPosition, 0f, true, Color.White, null));

        // With spacing 34, the lights sit at X-77, X-111, X-145 and X-179 relative to the anchor,
        // from index 0 to 3.
        float x = anchorPosition.X - 179f;
        float y = anchorPosition.Y + 18f;
        beatSprites = new ColourCycleSprite[]
        {
            new ColourCycleSprite(new Vector2(x + spacing * 3f, y)),
            new ColourCycleSprite(new Vector2(x + spacing * 2f, y)),
            new ColourCycleSprite(new Vector2(x + spacing, y)),
            new ColourCycleSprite(new Vector2(x, y))
        };
        spriteManager.Add<ColourCycleSprite>(beatSprites);

        x = anchorPosition.X - 60f;
        y = anchorPosition.Y + spacing;
        ArrowSelector wideButton = new ArrowSelector(LocalisationManager.GetString((FenvivikString)945), new Vector2(x, y), new Vector2(136f, 25f), 1f, Color.SkyBlue, new EventHandler(onFirstButtonClicked), true, true, 12f, true);
        wideButton.IgnoreBeatmapSkin = false;
        wideButton.SetTooltip(LocalisationManager.GetString((FenvivikString)946));
        spriteManager.Add<Sprite>(wideButton.Sprites);

        x = anchorPosition.X - 3f;
        y = anchorPosition.Y + 4f;
        ArrowSelector squareButton = new ArrowSelector(LocalisationManager.GetString((FenvivikString)947), new Vector2(x, y), new Vector2(58f, 58f), 1f, Color.Orange, new EventHandler(onSecondButtonClicked), true, true, 12f, true);
        spriteManager.Add<Sprite>(squareButton.Sprites);
    }

    public override void Draw()
    {
        double progress;
        byte red = 0;
        byte green = 0;
        byte blue = 0;
        byte second = 0;
        byte third = 0;
        byte fourth = 0;

        if (TimingHelper.HasTiming() && TimingHelper.CurrentTime >= TimingHelper.FirstBeatOffset())
        {
            // progress is the position within the measure, counted in beats. For example, beat
            // length 500 in 4/4 gives a measure of 2000, and BeatTime 1250 gives 1250 % 2000 / 500
            // = 2.5.
            progress = TimingHelper.BeatTime() % (TimingHelper.BeatLength() * (int)TimingHelper.GetTimeSignature()) / TimingHelper.BeatLength();
            if (progress < 1d)
            {
                // The first beat tints light 0 with a colour that fades linearly to black by the
                // end of the beat.
                red = (byte)(187d * (1d - progress));
                green = (byte)(255d * (1d - progress));
                blue = (byte)(51d * (1d - progress));
            }
            else
            {
                // Later beats map through modulo 3: beat 1 goes to light 1, beat 2 to light 2 and
                // beat 3 to light 3. At progress 2.5, third = 255 * 0.5 = 127. In measures longer
                // than four beats, beat 4 goes back to light 1.
                progress %= 3d;
                if (progress < 1d)
                    fourth = (byte)(255d * (1d - progress));
                else if (progress < 2d)
                    second = (byte)(255d * (2d - progress));
                else if (progress < 3d)
                    third = (byte)(255d * (3d - progress));
            }
        }

        // All channels stay zero before the first beat offset or when there is no timing, so every
        // light goes dark.
        beatSprites[0].Tint = new Color(red, green, blue, 0);
        beatSprites[1].Tint = new Color(second, second, second, 0);
        beatSprites[2].Tint = new Color(third, third, third, 0);
        beatSprites[3].Tint = new Color(fourth, fourth, fourth, 0);
        spriteManager.Draw();
    }

    protected sealed class ColourCycleSprite : Sprite
    {
        internal ColourCycleSprite(Vector2 position)
            : base(TextureLoader.Load(StringTable.Lookup(1402502673), SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.Centre, Origin2.Game, position, 0.9f, true, Color.White, null)
        {
        }
    }

    /// <summary>
    /// Starts the tapping over.
    /// </summary>
    private void onFirstButtonClicked(object sender, EventArgs e)
    {
        beatTimes.Clear();
    }

    /// <summary>
    /// A tap on the beat: from the second tap on, the timing point in force takes the mean
    /// interval of the taps as its beat length, as one undoable change.
    /// </summary>
    private void onSecondButtonClicked(object sender, EventArgs e)
    {
        int now = TimingHelper.CurrentTime;
        // A pause of over two seconds, or a seek back, begins a new series of taps.
        if (beatTimes.Count > 0 && (now - beatTimes[beatTimes.Count - 1] > 2000 || now <= beatTimes[beatTimes.Count - 1]))
            beatTimes.Clear();
        beatTimes.Add(now);
        TimingPoint point = TimingHelper.GetActiveTimingPoint();
        // The first tap of a series only records its time.
        if (beatTimes.Count < 2 || point == null)
            return;
        // The old beat length is recorded before it changes and committed afterwards, so one undo
        // restores it.
        editor.ChangeHistory.RecordObjectAction(fenvivik.GameModes.Edit.Records.ChangeType.Timing, fenvivik.GameModes.Edit.Records.ActionType.ChangeBeatLength, point);
        // The mean interval is the span divided by the number of gaps. For example, taps at 1000,
        // 1500 and 2010 give (2010 - 1000) / 2 = 505.
        point.beatLength = (double)(now - beatTimes[0]) / (beatTimes.Count - 1);
        editor.ChangeHistory.CommitChange(false, false);
        TimingHelper.RefreshTimingPoints(false);
        editor.IsDirty = true;
    }
}
