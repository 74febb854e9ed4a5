/*
 * Shows a rolling score and an accuracy percentage as digit sprites in one column. The full
 * constructor creates each sprite on request, puts accuracy below the score at 0.6 size when both
 * are shown, and records where the accuracy text ends. Update, given the real values, eases the
 * shown score toward them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal class ScoreDisplay
{
    protected readonly SpriteManager2 container;
    protected readonly DigitSprite scoreSprite;
    protected readonly DigitSprite accuracySprite;
    private double displayedScore;
    private double displayedAccuracy;
    internal int ComboCount;
    internal double Accuracy;
    internal Vector2 AccuracyPosition;
    protected Vector2 ScoreSize;
    protected float Scale;

    /// <summary>
    /// Defaults: right-aligned at (6, 0), scale 0.96, both sprites shown.
    /// </summary>
    internal ScoreDisplay(SpriteManager2 container)
        : this(container, new Vector2(6f, 0f), true, 0.96f, true, true)
    {
    }

    internal ScoreDisplay(SpriteManager2 container, Vector2 position, bool alignRight, float scale, bool showScore, bool showAccuracy)
    {
        this.container = container;
        // Scale keeps the value passed in; the 1.4 large-layout factor applies only to the local
        // used for the sprites.
        Scale = scale;

        if (GameBase.IsLargeLayout)
            scale *= 1.4f;

        float y = position.Y;
        ScoreSize = Vector2.Zero;

        if (showScore)
        {
            scoreSprite = new DigitSprite(StringTable.Lookup(1402532263), SkinResources.DefaultSkin.FontScore, SkinResources.DefaultSkin.FontScoreOverlap,
                alignRight ? SpriteType.TopRight : SpriteType.TopLeft, alignRight ? Anchor.TopRight : Anchor.TopLeft, Origin2.Game,
                Vector2.Zero, 0.95f, true, Color.White, true, SkinSource.All);
            scoreSprite.FixedWidth = true;
            ScoreSize = scoreSprite.MeasureText() * 0.625f * scale;
            scoreSprite.Velocity = new Vector2(position.X, y);
            scoreSprite.Scale = scale;
            y += ScoreSize.Y;
        }

        // Skins that need it push the accuracy 3 units lower.
        if (SkinResources.NeedsScoreOffset())
            y += 3f;

        if (showAccuracy)
        {
            accuracySprite = new DigitSprite(StringTable.Lookup(1402532184), SkinResources.DefaultSkin.FontScore, SkinResources.DefaultSkin.FontScoreOverlap,
                alignRight ? SpriteType.TopRight : SpriteType.TopLeft, alignRight ? Anchor.TopRight : Anchor.TopLeft, Origin2.Game,
                Vector2.Zero, 0.95f, true, Color.White, true, SkinSource.All);
            // Worked example: scale 0.96 with both shown gives accuracy at 0.576, or about 0.806
            // in the large layout.
            accuracySprite.Scale = scale * (showScore ? 0.6f : 1f);
            accuracySprite.FixedWidth = true;
            accuracySprite.Velocity = new Vector2(position.X, y);
            // 24 units right of the accuracy text's measured end, at its vertical middle.
            AccuracyPosition = accuracySprite.Velocity + new Vector2(
                accuracySprite.MeasureText().X * 0.625f * accuracySprite.Scale + 24f,
                accuracySprite.MeasureText().Y * 0.625f * accuracySprite.Scale / 2f);
        }

        container.Add(scoreSprite);
        container.Add(accuracySprite);
    }

    /// <summary>
    /// Rolls the shown score toward the real one and shows the accuracy as a percentage.
    /// </summary>
    internal void Update(double score, double accuracy)
    {
        // Each call closes 30% of the gap: from 0 toward 1000 the shown score reads 300, 510, 657,
        // and it snaps to the real score once within 1.
        displayedScore += (score - displayedScore) * 0.3;
        if (System.Math.Abs(score - displayedScore) < 1)
            displayedScore = score;
        displayedAccuracy = Accuracy = accuracy;
        if (scoreSprite != null)
            scoreSprite.SetText(((long)displayedScore).ToString("D8"));
        if (accuracySprite != null)
            accuracySprite.SetText((displayedAccuracy * 100).ToString("0.00", GameBase.NumberFormat) + "%");
    }
}
