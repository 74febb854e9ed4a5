/*
 * Saves the beatmap's circle size and slider multiplier when the playfield is created and writes
 * them back on dispose, so changes made in between are undone.
 */
using Microsoft.Xna.Framework;

internal sealed class DifficultyRestoringPlayer : HitObjectManager
{
    private float savedCircleSize;
    private double savedSliderMultiplier;

    internal DifficultyRestoringPlayer(bool load = true) : base(load)
    {
    }

    internal static readonly Vector2 DefaultOrigin = new Vector2(160f, 125f);

    public override void Dispose()
    {
        Beatmap.DifficultyCircleSize = savedCircleSize;
        Beatmap.DifficultySliderMultiplier = savedSliderMultiplier;
        base.Dispose();
    }

    internal override HitObjectFactory CreatePlayfield()
    {
        savedCircleSize = Beatmap.DifficultyCircleSize;
        savedSliderMultiplier = Beatmap.DifficultySliderMultiplier;
        return new PlayfieldStage(this);
    }
}
