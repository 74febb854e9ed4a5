/*
 * A hit circle built from separate whistle, finish and clap flags and retyped as a hold, with
 * HasHeldEnd starting false.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class HoldNote2 : HitCircle
{
    internal bool HasHeldEnd;

    internal HoldNote2(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, bool whistle, bool finish, bool clap, int comboOffset)
        : base(manager, position, startTime, newCombo, whistle, finish, clap, comboOffset)
    {
        Type = HitObjectType.Hold;
        HasHeldEnd = false;
    }
}
