/*
 * A player screen with live statistics. Each update closes it when loading isn't done or the
 * player index is 0. It also turns hitsounds off once when the previous overlay's disposal asked
 * for it, and shows a clock and strain readout when performance info is on. It also rewrites the
 * hit counts, accuracy and mean offset at most once per 200 ms. Dispose restores hitsounds outside
 * Edit and Play and records whether the next overlay must turn them off.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed partial class StatisticsOverlay : Player
{
    int accurateHits;

    double offsetSum;
    double offsetCount;

    TextSprite performanceText;

    TextSprite stats;

    TextSprite summaryText;

    internal int GreatHits;
    internal int OkHits;
    internal int JudgedTotal;

    /// <summary>
    /// Static, so the request survives from one overlay's Dispose to the next overlay's Update.
    /// </summary>
    static bool shouldDisableHitsoundsNextUpdate;

    internal static List<int> RecentTimes;

    Score score;

    /// <summary>
    /// −1 forces a stats refresh on the first update.
    /// </summary>
    int lastNoteMapTime = -1;

    public StatisticsOverlay()
        : base()

    {

    }

    public override void Update()
    {
        if (!loader.IsLoaded || objectManager.PlayerIndex == 0)
        {
            Close();
            return;
        }

        // Applied once, then cleared.
        if (shouldDisableHitsoundsNextUpdate && !hitsoundsDisabled())
        {
            setHitsoundsDisabled(true);
            shouldDisableHitsoundsNextUpdate = false;
        }

        // Strain is sampled ahead of the audio clock by the sum of three sprite layers'
        // priorities.
        float strain = GameBase.StrainCalculator.StrainAt(GameBase.AudioClock.CurrentTime() + scoreManager.HudSprites.Priority + scoreManager.BackgroundSprites.Priority + scoreManager.ForegroundSprites.Priority);

        if (GameBase.ShowPerformanceInfo)
        {
            // Strain above 5 turns the readout red and highlighted.
            performanceText.Tint = strain > 5 ? Color.Red : Color.White;
            performanceText.SetHighlighted(strain > 5);
            // Clock parts are minutes, seconds and hundredths: 83450 ms gives 1, 23 and 45.
            performanceText.SetText(string.Format(StringTable.Lookup(1402533639), TimingHelper.CurrentTime / 1000 / 60,
                TimingHelper.CurrentTime % 60000 / 1000,
                TimingHelper.CurrentTime % 1000 / 10, strain));
        }

        // After the first update, a refresh needs the current time to be more than 200 ms past the
        // end of the object at index SliderSpeedScale, and a new 200 ms bucket.
        if (lastNoteMapTime == -1 || objectManager.SliderSpeedScale >= 0 && TimingHelper.CurrentTime - objectManager.HitObjects[objectManager.SliderSpeedScale].EndTime > 200 && TimingHelper.CurrentTime / 200 > lastNoteMapTime)
        {
            // Time 1250 falls in bucket 6, so the next refresh waits until 1400, bucket 7.
            lastNoteMapTime = TimingHelper.CurrentTime / 200;

            // Mania also shows geki and katu counts. Accuracy is accurate hits over judged hits ×
            // 100, or 0 when nothing is judged; the offset is the rounded mean's absolute value,
            // labelled early when the sum is negative.
            if (Player.GetCurrentMode() == PlayModes.FenvivikMania)
                stats.SetText(
                    string.Format(StringTable.Lookup(1402505422), Player.CurrentScore.CountGeki, Player.CurrentScore.Count300, Player.CurrentScore.CountKatu, Player.CurrentScore.Count100, Player.CurrentScore.Count50,
                        Player.CurrentScore.CountMiss, JudgedTotal > 0 ? (float)accurateHits / JudgedTotal * 100f : 0f, offsetCount > 0 ? (int)Math.Round(Math.Abs(offsetSum / offsetCount)) : 0,
                        offsetSum < 0 ? LocalisationManager.GetString(FenvivikString.StatisticsOverlay_Early) : LocalisationManager.GetString(FenvivikString.StatisticsOverlay_Late)));
            else
                stats.SetText(
                    string.Format(StringTable.Lookup(1402505379), Player.CurrentScore.Count300, Player.CurrentScore.Count100, Player.CurrentScore.Count50,
                        Player.CurrentScore.CountMiss, JudgedTotal > 0 ? (float)accurateHits / JudgedTotal * 100f : 0f, offsetCount > 0 ? (int)Math.Round(Math.Abs(offsetSum / offsetCount)) : 0,
                        offsetSum < 0 ? LocalisationManager.GetString(FenvivikString.StatisticsOverlay_Early) : LocalisationManager.GetString(FenvivikString.StatisticsOverlay_Late)));
        }

        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        // Hitsounds are re-enabled only when not going on to Edit or Play.
        if (GameBase.Mode != FenvivikModes.Edit && GameBase.Mode != FenvivikModes.Play)
            GameBase.DisableHitsounds = false;

        // Whether the next overlay must disable hitsounds comes from the volume check, and is
        // false if the player never initialised.
        shouldDisableHitsoundsNextUpdate = Player.Initialized ? InputState.CheckVolume() : false;
        InputState.CheckVolume(false);

        base.Dispose(disposing);
    }

    public override void Initialize()
    {

        base.Initialize();
    }
}
