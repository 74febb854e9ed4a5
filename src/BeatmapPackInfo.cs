/*
 * Holds one beatmap pack's fields, its result list and a sprite manager that Dispose releases;
 * Search matches text against the name or the acronym, ignoring case.
 */
using System;
using System.Collections.Generic;
using fenvivik.GameModes.Select;

internal sealed class BeatmapPackInfo : IDisposable, pSearchable
{
	public int chart_id;
	public string acronym;
	public string name;
	public DateTime start_date;
	public DateTime end_date;
	public string type;
	internal SpriteManager2 SpriteList = new SpriteManager2(true){ClampToBounds = true};
	public List<BeatmapSetResult> beatmaps = new List<BeatmapSetResult>();

	internal BeatmapPackInfo()
	{
	}

	public void Dispose()
	{
		SpriteList.Dispose();
	}

	public bool Search(string terms)
	{
		// Both name and acronym must be non-null for this test.
		return name.IndexOf(terms, StringComparison.CurrentCultureIgnoreCase) >= 0 || acronym.IndexOf(terms, StringComparison.CurrentCultureIgnoreCase) >= 0;
	}
}
