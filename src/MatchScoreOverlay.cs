/*
 * Team-versus-team score overlay. The constructor adds red and blue labels, two score bars, and a
 * yellow centre sprite with a looping additive pulse copy to the given sprite manager.
 * UpdateScores sums each team's slot scores and averages their accuracy, feeds both values to the
 * bars, and tints the centre sprite for the leading team under the lobby's scoring type. Close
 * removes the labels and both centre sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik_common;
using System;

internal sealed class MatchScoreOverlay : IDisposable
{
    private readonly MultiplayerMode multiplayerMode;
    private readonly SpriteManager2 spriteManager;
    private Sprite centreSprite;
    private Sprite centrePulseSprite;
    internal ScoreDisplay redTeamBar;
    internal ScoreDisplay blueTeamBar;
    private TextSprite redTeamLabel;
    private TextSprite blueTeamLabel;
    private bool accuracyScoring;

    internal MatchScoreOverlay(MultiplayerMode multiplayerMode, SpriteManager2 spriteManager)
    {
        this.multiplayerMode = multiplayerMode;
        this.spriteManager = spriteManager;

        redTeamLabel = new TextSprite(StringTable.Lookup(1402535309), 16f, new Vector2(0f, 100f), 1f, true, Color.White);
        redTeamLabel.SetBold(true);
        redTeamLabel.SetWrap(true);
        spriteManager.Add(redTeamLabel);

        // The blue label sits at the window's right edge and is anchored top-right, so its text
        // extends leftward from there.
        blueTeamLabel = new TextSprite(StringTable.Lookup(1402535357), 16f, new Vector2(GameBase.Window.GetWidth(), 100f), 1f, true, Color.White);
        blueTeamLabel.SetWrap(true);
        blueTeamLabel.SetBold(true);
        blueTeamLabel.Origin = Anchor.TopRight;
        spriteManager.Add(blueTeamLabel);

        // The scoring type is read once here, and both the bar flags and the lead check in
        // UpdateScores use this stored value.
        accuracyScoring = MultiplayerMode.lobbyData.matchScoringType == MatchScoringTypes.Accuracy;

        // Both bars share a position and differ only in the third argument, false for red and true
        // for blue; the last two flags are always opposites.
        redTeamBar = new ScoreDisplay(spriteManager, new Vector2(0f, 120f), false, 0.7f, !accuracyScoring, accuracyScoring);
        blueTeamBar = new ScoreDisplay(spriteManager, new Vector2(0f, 120f), true, 0.7f, !accuracyScoring, accuracyScoring);

        float centreX = GameBase.Window.GetWidth() / 2;

        centreSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530942), SkinSource.Fenvivik, null), Anchor.Centre, new Vector2(centreX, 90f), 0.99f, true, Color.Yellow);
        centreSprite.Scale = 1.2f;
        spriteManager.Add(centreSprite);

        // The pulse copy sits at depth 1 above the main sprite at 0.99 and is drawn additively on
        // top of it.
        centrePulseSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402530942), SkinSource.Fenvivik, null), Anchor.Centre, new Vector2(centreX, 90f), 1f, true, Color.Yellow);
        centrePulseSprite.Additive = true;

        // The two looped transforms form a 2000 ms cycle starting at the current time: scale 1.2
        // to 1.3 eased out over the first second, then back to 1.2 eased in over the next.
        Transformation pulse = new Transformation(TransformType.Scale, 1.2f, 1.3f, GameBase.Time, GameBase.Time + 1000, EasingType.Out);
        pulse.IsLooped = true;
        pulse.Sequence = 1000;
        centrePulseSprite.Transformations.Add(pulse);

        pulse = new Transformation(TransformType.Scale, 1.3f, 1.2f, GameBase.Time + 1000, GameBase.Time + 2000, EasingType.In);
        pulse.IsLooped = true;
        pulse.Sequence = 1000;
        centrePulseSprite.Transformations.Add(pulse);

        centrePulseSprite.Scale = 1.2f;
        spriteManager.Add(centrePulseSprite);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Both bars follow their team's total (or mean accuracy); the star turns to the leading
    /// team's colour.
    /// </summary>
    internal void UpdateScores()
    {
        double red = 0, blue = 0, redAcc = 0, blueAcc = 0;
        int redCount = 0, blueCount = 0;
        foreach (PlayerSlotDisplay slot in multiplayerMode.playerList)
        {
            // Null slots are skipped, and slots on neither team add nothing to either side.
            if (slot == null)
                continue;
            // A slot with no player adds 0 accuracy but still counts toward its team's mean.
            double acc = slot.Player != null ? slot.Player.GetAccuracy() : 0;
            if (slot.GetTeam() == SlotTeams.Red)
            {
                red += slot.Score;
                redAcc += acc;
                redCount++;
            }
            else if (slot.GetTeam() == SlotTeams.Blue)
            {
                blue += slot.Score;
                blueAcc += acc;
                blueCount++;
            }
        }
        // An empty team gets 0 instead of a division by zero; for example, red slots at 0.9 and
        // 0.8 average to 0.85.
        redAcc = redCount > 0 ? redAcc / redCount : 0;
        blueAcc = blueCount > 0 ? blueAcc / blueCount : 0;
        redTeamBar.Update(red, redAcc);
        blueTeamBar.Update(blue, blueAcc);
        // Leads are strict comparisons, so a tie leaves both false and the centre sprite yellow.
        bool redLeads = accuracyScoring ? redAcc > blueAcc : red > blue;
        bool blueLeads = accuracyScoring ? blueAcc > redAcc : blue > red;
        centreSprite.Tint = redLeads ? Color.Red : blueLeads ? Color.Blue : Color.Yellow;
    }

    internal void Close()
    {
        spriteManager.Remove(redTeamLabel);
        spriteManager.Remove(blueTeamLabel);
        spriteManager.Remove(centreSprite);
        spriteManager.Remove(centrePulseSprite);
        // Dispose has an empty body, so only the four removals above have any effect.
        Dispose();
    }
}
