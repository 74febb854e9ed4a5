/*
 * Holds data for animating along a path between two hit objects: end points, two control points,
 * segment count, progress, and the manager, layout and transform to use.
 */
using System;
using Microsoft.Xna.Framework;

internal sealed class PathAnimator
{
    Vector2 start;
    Vector2 end;
    Vector2 controlA;
    Vector2 controlB;
    HitObject2 fromObject;
    HitObject2 toObject;
    int segmentCount;
    float progress;
    ScoreVersion version;
    Func<Vector2, Vector2> transform;
    HitObjectManager hitObjectManager;
    ScaledLayout layout;

    public PathAnimator()
    {
    }
}
