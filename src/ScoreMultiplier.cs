internal sealed partial class ScoreMultiplier
{
    internal HitObject2 Beatmap;
    private Stage stage;
    private double elapsed;
    /// <summary>
    /// Multiplier starts at 1; the readonly minimum, step and maximum are 0.75, 0.2 and 2.
    /// </summary>
    internal double Multiplier = 1d;
    private int direction = 1;
    private readonly double minMultiplier = 0.75;
    private readonly double baseMultiplier = 1d;
    private readonly double step = 0.2;
    private readonly double maxMultiplier = 2d;

    internal ScoreMultiplier(HitObject2 beatmap)
    {
        Beatmap = beatmap;
    }

    /// <summary>
    /// Shared by all instances.
    /// </summary>
    internal static readonly double DefaultSpeed = 0.3;
}
