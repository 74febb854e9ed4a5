/*
 * Keeps local scores in memory, grouped by beatmap hash with the highest total first, and mirrors
 * them as one pipe-separated text file per score. The first call to Add or GetScores loads every
 * file in the directory. Each file is parsed by LoadFromPath, which adds the score without writing
 * it back. Add with save writes the score to a file named from its code and date ticks.
 */
using System;
using System.IO;
using System.Collections.Generic;

internal sealed class ResourceCache
{
    /// <summary>
    /// Incremented on every Add, including adds made while loading.
    /// </summary>
    private static int diffCounter;
    internal static Dictionary<string, List<Score>> filesByKey;

    internal static bool isLoaded;

    /// <summary>
    /// Local scores are kept one file each, under the game folder, and listed per beatmap hash.
    /// </summary>
    internal static string GetDirectory()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "r");
    }

    private static void EnsureLoaded()
    {
        if (isLoaded)
            return;
        // Set before the files are read: each load calls Add, which calls back into this method,
        // and the flag stops that call from loading again.
        isLoaded = true;
        if (filesByKey == null)
            filesByKey = new Dictionary<string, List<Score>>();
        if (Directory.Exists(GetDirectory()))
            foreach (string file in Directory.GetFiles(GetDirectory()))
                LoadFromPath(file, false);
    }

    internal static Score LoadFromPath(string path, bool save)
    {
        if (filesByKey == null)
            filesByKey = new Dictionary<string, List<Score>>();
        // Field order: mode, hash, player, six hit counts, total score, max combo, passed flag,
        // mods, date ticks, then an optional Base64 replay.
        string[] f = File.ReadAllText(path).Split('|');
        // Files with fewer than 14 fields are skipped; a field that fails to parse throws.
        if (f.Length < 14)
            return null;
        Score score = new Score { Mode = (fenvivik_common.PlayModes)int.Parse(f[0]), BeatmapHash = f[1], PlayerName = f[2], Count300 = ushort.Parse(f[3]), Count100 = ushort.Parse(f[4]), Count50 = ushort.Parse(f[5]), CountGeki = ushort.Parse(f[6]), CountKatu = ushort.Parse(f[7]), CountMiss = ushort.Parse(f[8]), TotalScore = int.Parse(f[9]), MaxCombo = int.Parse(f[10]), Passed = f[11] == "1", Mods = (fenvivik_common.Mods)int.Parse(f[12]), Date = new DateTime(long.Parse(f[13])) };
        // An empty fifteenth field means no replay.
        if (f.Length > 14 && f[14].Length > 0)
            score.ReplayData = Convert.FromBase64String(f[14]);
        Add(score, save);
        return score;
    }

    internal static void Add(Score score, bool save = true)
    {
        EnsureLoaded();
        List<Score> list;
        if (!filesByKey.TryGetValue(score.BeatmapHash, out list))
            filesByKey[score.BeatmapHash] = list = new List<Score>();
        list.Add(score);
        // The whole list is sorted again after each add, highest total first.
        list.Sort((a, b) => b.TotalScore.CompareTo(a.TotalScore));
        diffCounter++;
        if (!save)
            return;
        Directory.CreateDirectory(GetDirectory());
        // Uses the same field order LoadFromPath reads; a null replay is written as an empty
        // field.
        string line = string.Join("|", new object[] { (int)score.Mode, score.BeatmapHash, score.PlayerName, score.Count300, score.Count100, score.Count50, score.CountGeki, score.CountKatu, score.CountMiss, score.TotalScore, score.MaxCombo, score.Passed ? 1 : 0, (int)score.Mods, score.Date.Ticks, Convert.ToBase64String(score.ReplayData ?? new byte[0]) });
        File.WriteAllText(Path.Combine(GetDirectory(), score.GetCode() + score.Date.Ticks + ".txt"), line);
    }

    internal static List<Score> GetScores(string beatmapHash)
    {
        EnsureLoaded();
        List<Score> list;
        // A null hash is looked up as the empty string; an unknown hash gets a new empty list that
        // is not stored.
        return filesByKey.TryGetValue(beatmapHash ?? string.Empty, out list) ? list : new List<Score>();
    }

    /// <summary>
    /// The 1-based place of a score among the local scores of its beatmap (and mode), or -1 when it is not listed.
    /// </summary>
    internal static int GetLocalRank(Score score, bool sameMode, bool passedOnly)
    {
        if (score == null)
            return -1;
        // Example: for the list A (other mode), B, C with sameMode set, asking for C counts only
        // B, so C is rank 2.
        int rank = 1;
        foreach (Score s in GetScores(score.BeatmapHash))
        {
            // Matched by reference, so an equal but separate Score object is not found.
            if (s == score)
                return rank;
            if ((!sameMode || s.Mode == score.Mode) && (!passedOnly || s.Passed))
                rank++;
        }
        return -1;
    }
}
