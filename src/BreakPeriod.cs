/*
 * A timeline break whose start lives in Time and end in Index; breaks order by start time.
 */
using System;

internal sealed class BreakPeriod : TimelineItem, IComparable<BreakPeriod>
{
	public bool IsFlagged;

	public bool IsHighlighted;

	internal BreakPeriod(int startTime, int endTime, bool exact = true)
	{
		MediaType = StoryboardLayerType.Break;
		// Inexact bounds are pulled inward: 1000 to 5000 with pre-empt 1200 becomes 1200 to 3800.
		if (!exact)
		{
			startTime += 200;
			endTime -= EditorMode2.Instance.Tracker.PreEmpt;
		}
		Time = startTime;
		Index = endTime;
		IsEnabled = true;
	}

	public int CompareTo(BreakPeriod other)
	{
		return Time.CompareTo(other.Time);
	}

	internal override void SetStartTime(int time)
	{
		Time = time;
	}

	internal override void SetEndTime(int time)
	{
		Index = time;
	}
}
