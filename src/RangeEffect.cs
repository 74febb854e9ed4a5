/*
 * Holds an owning action record and a min..max range; the base effect is built from the minimum
 * and 1.
 */
using System.Collections.Generic;

internal sealed class RangeEffect : ModifierEffect
{
    internal readonly ActionRecord Owner;
    internal int maxValue;
    internal int minValue;
    private List<Transformation> transformations;

    public RangeEffect(ActionRecord owner, int min, int max) : base(min, 1)
    {
        Owner = owner;
        maxValue = max;
        minValue = min;
    }
}
