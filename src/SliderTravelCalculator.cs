/*
 * Measures how far a cursor must travel to follow a hit object, on a scale normalised by circle
 * radius. Positions and lengths are multiplied by 52 divided by the radius, with up to 10% more
 * for radii under 30. For sliders it samples the path every 10 ms. A cursor moves only when the
 * path gets more than three radii away, and only that catch-up distance counts as travel. The
 * first segment and the second are measured separately. An odd segment count ends where the first
 * pass ends, and an even count ends where the second pass ends.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class SliderTravelCalculator
{
    internal int nodeCount;
    internal HitObject2 hitObject;
    private Vector2 startPosition;
    private Vector2 endPosition;
    private float firstTravelLength;
    private float subsequentTravelLength;
    internal double[] weights = new double[] { 1, 1 };

    internal static readonly double[] smoothingFactors = new double[] { 0.3, 0.15 };
    private static readonly double[] scalingFactors = new double[] { 1400, 26.25 };

    internal SliderTravelCalculator(HitObject2 hitObject, float circleRadius)
    {
        this.hitObject = hitObject;

        if (hitObject.IsType(HitObjectType.Slider))
        {
            SliderObject slider = (SliderObject)hitObject;
            // One node for the head plus one for each repeat.
            nodeCount = 1 + slider.RepeatIndexes.Count;
        }
        else
        {
            nodeCount = 1;
        }

        float scale = 52f / circleRadius;
        if (circleRadius < 30f)
        {
            // Example: radius 27 gives min(3, 5) / 50 = 0.06, so the scale is 52/27 × 1.06, about
            // 2.04.
            float smallCircleBonus = Math.Min(30f - circleRadius, 5f) / 50f;
            scale *= 1f + smallCircleBonus;
        }

        startPosition = hitObject.Position * scale;

        if (hitObject.IsType(HitObjectType.Slider))
        {
            float followRadius = circleRadius * 3f;
            // Length of one segment in ms, capped at 60000; integer division drops any remainder.
            int segmentLength = Math.Min(hitObject.Length / hitObject.SegmentCount, 60000);
            int segmentEnd = hitObject.StartTime + segmentLength;
            Vector2 cursorPosition = hitObject.Position;

            // Sampling starts 10 ms after the head and stops before segmentEnd.
            for (int time = hitObject.StartTime + 10; time < segmentEnd; time += 10)
            {
                Vector2 difference = hitObject.PositionAtTime(time) - cursorPosition;
                float distance = difference.Length();
                // The cursor moves along the difference just far enough to be back at the follow
                // radius.
                if (distance > followRadius)
                {
                    difference.Normalize();
                    distance -= followRadius;
                    cursorPosition += difference * distance;
                    firstTravelLength += distance;
                }
            }

            firstTravelLength *= scale;

            // With an odd count the path finishes where the first segment does.
            if (hitObject.SegmentCount % 2 == 1)
                endPosition = cursorPosition * scale;

            if (hitObject.SegmentCount > 1)
            {
                segmentEnd += segmentLength;

                // The second pass starts from wherever the first pass left the cursor.
                for (int time = segmentEnd - segmentLength + 10; time < segmentEnd; time += 10)
                {
                    Vector2 difference = hitObject.PositionAtTime(time) - cursorPosition;
                    float distance = difference.Length();
                    if (distance > followRadius)
                    {
                        difference.Normalize();
                        distance -= followRadius;
                        cursorPosition += difference * distance;
                        subsequentTravelLength += distance;
                    }
                }

                subsequentTravelLength *= scale;

                if (hitObject.SegmentCount % 2 == 0)
                    endPosition = cursorPosition * scale;
            }
        }
        else
        {
            endPosition = startPosition;
        }
    }
}
