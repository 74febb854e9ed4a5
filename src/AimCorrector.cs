/*
 * Holds state only, with no methods: per-instance timing values, three hit-object references, a
 * progress value, start, current and target positions and a velocity, plus static values that
 * every instance shares, such as an active flag, a counter, an index and two times.
 */
using Microsoft.Xna.Framework;

internal sealed class AimCorrector
{
    bool isEnabled;

    int startDelay;
    int duration;
    HitObject2 currentObject;
    HitObject2 nextObject;
    HitObject2 lastObject;

    int objectCount;

    float progress;
    public Player Cursor;

    bool isProcessing;
    int processTime;
    bool isPending;
    int lastIndex;
    int nextExecute;

    Vector2 currentPosition = Vector2.Zero;
    Vector2 targetPosition = Vector2.Zero;
    Vector2 startPosition = Vector2.Zero;
    public HitObjectManager Playfield;

    Vector2 velocity;
    public static bool IsActive;
    public static int Counter;

    public static double Elapsed;
    public static int Index;

    public static Vector2 ZeroOffset = Vector2.Zero;

    public static double StartTime = 0;
    public static double LastTime = 0;
}
