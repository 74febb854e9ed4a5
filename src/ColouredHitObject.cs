/*
 * A scrolling drum-style note built on HitCircle. The sound type decides whether the note is red
 * or blue, and Finish makes it 1.55 times larger. Colour is stored only as the column index, so
 * IsRed and ColumnIndex read and write the same state. The combo number always reads -1, and its
 * setter always stores -1. Every decoration sprite gets a movement from the right to the hit
 * point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.HitObjects;

internal sealed partial class ColouredHitObject : HitCircle
{
    private bool judged;
    private int judgedTime;
    private bool firstKeyPressed;
    private bool secondKeyPressed;
    private bool firstKeyCentre;
    private bool secondKeyCentre;
    private bool doubleHit;
    private bool missed;
    private bool soundPlayed;
    private HitResult result;

    public ColouredHitObject(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, bool hasHitSound)
        : base(manager, position, startTime, newCombo, soundType, 0)
    {
        IsHit = false;
        // Red when SoundType has no bits other than Finish and Normal, for example a Finish-only
        // note; any other sound bit makes it blue.
        IsRed = (SoundType & ~HitObjectSoundType.Finish & ~HitObjectSoundType.Normal) == 0;

        float scale = GetScale();
        foreach (Sprite decoration in Decorations)
        {
            // The scale is multiplied, so any scale the base already gave the decorations is kept.
            decoration.Scale *= scale;
        }

        if (IsRed)
            base.SetColour(new Color(235, 69, 44));
        else
            base.SetColour(new Color(67, 142, 172));

        // The approach circle is hidden; the scrolling movement shows timing instead.
        if (ApproachCircle != null)
            ApproachCircle.Visible = false;

        Decorations.ForEach(PrepareDecoration);
        HasHitSound = hasHitSound;
    }

    public override int ComboNumber
    {
        get { return -1; }
        set { base.ComboNumber = -1; }
    }

    /// <summary>
    /// Red (centre) notes take taiko column 0, blue (rim) notes column 1.
    /// </summary>
    internal bool IsRed
    {
        get { return ColumnIndex == 0; }
        set { ColumnIndex = value ? 0 : 1; }
    }

    /// <summary>
    /// Finish notes are the big ones.
    /// </summary>
    private float GetScale()
    {
        return SoundType.IsType(HitObjectSoundType.Finish) ? 1.55f : 1f;
    }

    /// <summary>
    /// Each part scrolls in from the right and reaches the hit point at the note's time.
    /// </summary>
    private void PrepareDecoration(Sprite sprite)
    {
        Vector2 hitPoint = DifficultyRestoringPlayer.DefaultOrigin;
        // Example: with the hit point at x, each sprite starts at x+600 at StartTime minus PreEmpt
        // and reaches the hit point at StartTime, with no easing.
        sprite.Transformations.Add(new Transformation(new Vector2(hitPoint.X + 600f, hitPoint.Y), hitPoint, StartTime - Game.PreEmpt, StartTime, EasingType.None));
    }
}
