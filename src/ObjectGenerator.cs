/*
 * Holds the state for a random hit-object generator (beat time, circle limit, counters, recent
 * objects) and builds its base with true.
 */
using System;
using System.Collections.Generic;

internal sealed class ObjectGenerator : HitObjectWrapper
{
    private bool inc;
    private int beatTime, maxCircles;
    private Random random;
    private int count;
    private int lastIndex = -1;

    private List<int> threeCounter = new List<int>();
    private List<HitObject2> lastFew = new List<HitObject2>();

    /// <summary>
    /// Five angles in radians: −π/2, 0, π/3, π/2 and π.
    /// </summary>
    double[] weighted = new double[] { -Math.PI / 2, 0, Math.PI / 3, Math.PI / 2, Math.PI };
    private DrawQueue InterpResult = new DrawQueue();

    public ObjectGenerator()
        : base(true)
    {
    }
}
