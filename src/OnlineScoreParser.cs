using System;
using fenvivik_common;
using fenvivik.GameplayElements.Beatmaps;

/// <summary>
/// A score line of the server's beatmap scores, split by '|': player, score, max combo, 300, 100, 50, miss, katu, geki,
/// perfect (1 or 0), mods, position, and the play's unix time in seconds.
/// </summary>
internal static class OnlineScoreParser
{
    internal static Score Parse(PlayModes mode, string line, Beatmap beatmap)
    {
        string[] f = line.Split('|');
        Score s = new Score(beatmap, f[0]) { Mode = mode, Passed = true };
        s.TotalScore = int.Parse(f[1]);
        s.MaxCombo = int.Parse(f[2]);
        s.Count300 = ushort.Parse(f[3]);
        s.Count100 = ushort.Parse(f[4]);
        s.Count50 = ushort.Parse(f[5]);
        s.CountMiss = ushort.Parse(f[6]);
        s.CountKatu = ushort.Parse(f[7]);
        s.CountGeki = ushort.Parse(f[8]);
        s.Perfect = f[9] == "1";
        s.Mods = (Mods)int.Parse(f[10]);
        s.Position = int.Parse(f[11]);
        s.Date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(f[12])).LocalDateTime;
        return s;
    }
}
