/*
 * Builds a slider for a column stage: it takes the playfield as a PatternGenerator, sets its end
 * time, splits the length evenly per repeat and counts the columns flagged true.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class BezierSlider : SliderObject
{
	internal List<LaneMarker> Markers;

	private ChordFlags chordFlags;

	private int segmentLength;

	private bool[] activeColumns;

	private int activeColumnCount;

	private PatternGenerator patternGenerator;

	internal BezierSlider(HitObjectManager manager, Vector2 position, int startTime, HitObjectSoundType soundType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> sounds, ChordFlags chordFlags, bool[] columns) : base(manager, position, startTime, false, soundType, CurveType.Bezier, repeatCount, length, points, sounds, 0)
	{
		// The as cast gives null when the playfield is another type.
		patternGenerator = (object)Game.CurrentPlayfield as PatternGenerator;
		Markers = new List<LaneMarker>();
		EndTime = this.CalculateEndTime();
		this.chordFlags = chordFlags;
		// Whole-number division: length 300 over 2 repeats gives 150; repeatCount must not be
		// zero.
		segmentLength = Length / repeatCount;
		Game.Scoring.UpdateColumns(position, false);
		activeColumns = columns;
		for (int i = 0; i < columns.Length; i++)
		{
			if (columns[i])
			{
				activeColumnCount++;
			}
		}
	}
}
