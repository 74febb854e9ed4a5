/*
 * Holds a score and a time window over a list of object states; the constructor only stores the
 * score.
 */
using System.Collections.Generic;

internal sealed class TimelineQuery
{
    private Score score;
    private List<ObjectState2> states = new List<ObjectState2>();
    private int startIndex;
    private int endIndex;
    internal double MinTime;
    private double currentTime;
    internal double MaxTime;

    public TimelineQuery(Score score)
    {
        this.score = score;
    }
}
