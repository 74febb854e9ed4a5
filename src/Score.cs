/*
 * Keeps the tallies of one play. AddHit updates the counts, combo and score, and GetAccuracy and
 * GetRank derive results from the counts according to Mode. Complete sets Passed and raises
 * Completed. Submit posts the result line from a pool thread and ends by setting submission state
 * 3, which raises SubmissionComplete. Reset clears the tallies for a new play, and Release drops
 * the lists and listeners.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xna.Framework;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik.GameplayElements.Beatmaps;

/// <summary>
/// One play's judgement counts, combo and score; the per-mode subclasses only set Mode.
/// </summary>
internal partial class Score
{
    internal PlayModes Mode;
    internal Mods Mods;
    internal string PlayerName = string.Empty;
    internal string BeatmapHash = string.Empty;
    internal ushort Count300, Count100, Count50, CountGeki, CountKatu, CountMiss;
    internal int TotalScore;
    internal int MaxCombo;
    internal int CurrentCombo;
    /// <summary>
    /// Only a miss clears this flag, and Reset sets it back.
    /// </summary>
    internal bool Perfect = true;
    internal bool Passed;
    internal DateTime Date = DateTime.Now;
    /// <summary>
    /// Set by Submit from the server's reply. It becomes 0 if the reply is not an integer.
    /// </summary>
    internal int Position;
    internal List<Vector2> CursorPath = new List<Vector2>();
    internal List<bool> HitFlags = new List<bool>();
    internal List<int> HitOffsets = new List<int>();
    /// <summary>
    /// The play's input frames as written by SerializationWriter, which a replay of it reads back.
    /// </summary>
    internal byte[] ReplayData;
    internal event ObjectCallback Completed;
    internal event ObjectCallback SubmissionComplete;
    private int submissionState;

    internal Score()
    {
    }

    /// <summary>
    /// Copies only the counts, score and combos from the frame. Mode, Mods and BeatmapHash keep
    /// their defaults.
    /// </summary>
    internal Score(bScoreFrame frame, string playerName)
    {
        PlayerName = playerName;
        Count300 = frame.Count300; Count100 = frame.Count100; Count50 = frame.Count50;
        CountGeki = frame.CountGeki; CountKatu = frame.CountKatu; CountMiss = frame.CountMiss;
        TotalScore = frame.TotalScore; MaxCombo = frame.MaxCombo; CurrentCombo = frame.CurrentCombo;
    }

    internal Score(Beatmap beatmap, string playerName)
    {
        PlayerName = playerName;
        if (beatmap != null)
            BeatmapHash = beatmap.fileHash;
    }

    /// <summary>
    /// Same as the constructor above, with the parameters swapped.
    /// </summary>
    internal Score(string playerName, Beatmap beatmap) : this(beatmap, playerName)
    {
    }

    internal int TotalHits
    {
        // Katu joins the total only in catch and mania, and geki only in mania. For example, a
        // mania play with 10 300s and 5 geki has 15 hits.
        get { return Count300 + Count100 + Count50 + CountMiss + (Mode == PlayModes.CatchTheBeat || Mode == PlayModes.FenvivikMania ? CountKatu : 0) + (Mode == PlayModes.FenvivikMania ? CountGeki : 0); }
    }

    /// <summary>
    /// Counts a judgement: the combo grows on a hit and breaks on a miss; a base value scales with the combo.
    /// </summary>
    internal int AddHit(HitResult result, double difficultyMultiplier)
    {
        int value = 0;
        // The miss flag is checked first, so a result that also carries hit flags counts only as a
        // miss.
        if ((result & HitResult.Miss) > 0)
        {
            CountMiss++;
            CurrentCombo = 0;
            Perfect = false;
            HitFlags.Add(false);
            return 0;
        }
        // Geki hits go to CountGeki instead of Count300, and katu hits go to CountKatu instead of
        // Count100.
        if ((result & HitResult.Hit300) > 0) { value = 300; if ((result & HitResult.Geki) > 0) CountGeki++; else Count300++; }
        else if ((result & HitResult.Hit100) > 0) { value = 100; if ((result & HitResult.Katu) > 0) CountKatu++; else Count100++; }
        else if ((result & HitResult.Hit50) > 0) { value = 50; Count50++; }
        else if ((result & (HitResult.SliderTick | HitResult.SliderRepeat)) > 0) value = (result & HitResult.SliderRepeat) > 0 ? 30 : 10;
        else if ((result & HitResult.SpinnerBonus) > 0) value = 1000;
        else if ((result & HitResult.SpinnerSpin) > 0) value = 100;
        // A result with no recognised flag changes nothing.
        if (value == 0)
            return 0;
        // Only values of 50 or more, including spinner spins and bonuses, grow with combo and add
        // a HitFlags entry. For example, a 300 at combo 11 with multiplier 5 adds 300*10*5/25 =
        // 600, giving 900.
        if (value >= 50)
        {
            value += (int)(value * Math.Max(0, CurrentCombo - 1) * difficultyMultiplier / 25);
            HitFlags.Add(true);
        }
        // Every scored result, ticks included, raises the combo.
        CurrentCombo++;
        MaxCombo = Math.Max(MaxCombo, CurrentCombo);
        TotalScore += value;
        return value;
    }

    internal float GetAccuracy()
    {
        int total = TotalHits;
        // A play with no hits reads as full accuracy.
        if (total == 0)
            return 1f;
        switch (Mode)
        {
            case PlayModes.Taiko:
                // In taiko a 100 counts half and a 50 counts nothing.
                return (Count100 * 0.5f + Count300) / total;
            case PlayModes.CatchTheBeat:
                // Katu count in the total but not in the caught share. For example, 8 caught and 2
                // katu gives 0.8.
                return (float)(Count300 + Count100 + Count50) / total;
            case PlayModes.FenvivikMania:
                // In mania, geki weigh as 300s and katu as 200s.
                return (Count50 * 50f + Count100 * 100f + CountKatu * 200f + (Count300 + CountGeki) * 300f) / (total * 300f);
            default:
                return (Count50 * 50f + Count100 * 100f + Count300 * 300f) / (total * 300f);
        }
    }

    internal Ranks GetRank()
    {
        // A failed play is F whatever its accuracy.
        if (!Passed)
            return Ranks.F;
        float acc = GetAccuracy();
        // The floor of 1 avoids dividing by zero. An empty passed play still reaches X through its
        // full accuracy.
        int total = Math.Max(1, TotalHits);
        float ratio300 = (float)(Count300 + CountGeki) / total;
        if (acc >= 1f)
            return Ranks.X;
        if (Mode == PlayModes.Fenvivik || Mode == PlayModes.Taiko)
        {
            // Standard and taiko grade by the share of 300s. For example, 95 of 100 with no 50s
            // and no misses is S, and with one miss it is A.
            if (ratio300 > 0.9f && (float)Count50 / total < 0.01f && CountMiss == 0) return Ranks.S;
            if (ratio300 > 0.8f && CountMiss == 0 || ratio300 > 0.9f) return Ranks.A;
            if (ratio300 > 0.7f && CountMiss == 0 || ratio300 > 0.8f) return Ranks.B;
            return ratio300 > 0.6f ? Ranks.C : Ranks.D;
        }
        // The other modes grade by accuracy alone.
        if (acc > 0.95f) return Ranks.S;
        if (acc > 0.9f) return Ranks.A;
        if (acc > 0.8f) return Ranks.B;
        return acc > 0.7f ? Ranks.C : Ranks.D;
    }

    internal void Reset()
    {
        // Mode, Mods, names, hash, Date, Position and the event handlers are left as they are.
        Count300 = Count100 = Count50 = CountGeki = CountKatu = CountMiss = 0;
        TotalScore = MaxCombo = CurrentCombo = 0;
        Perfect = true;
        Passed = false;
        HitFlags.Clear();
        HitOffsets.Clear();
        CursorPath.Clear();
    }

    /// <summary>
    /// Marks the play finished and tells the listeners.
    /// </summary>
    internal void Complete(bool passed)
    {
        Passed = passed;
        // This finish time feeds GetCode.
        Date = DateTime.Now;
        if (Completed != null)
            Completed(this);
    }

    internal bool IsValid()
    {
        // Autoplay plays are never valid.
        return Passed && TotalScore > 0 && (Mods & Mods.Autoplay) == 0;
    }

    /// <summary>
    /// Sends the play to the beatmap's online scores; the reply is its place there, which the
    /// results screen shows once the submission completes.
    /// </summary>
    internal void Submit()
    {
        // The fields are joined with | in this fixed order.
        string line = string.Join("|", PlayerName, TotalScore, MaxCombo, Count300, Count100, Count50, CountMiss, CountKatu, CountGeki, Perfect ? 1 : 0, (int)Mods);
        // The request runs on a pool thread, so Position, the state and SubmissionComplete all
        // change on that thread.
        System.Threading.ThreadPool.QueueUserWorkItem(delegate
        {
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                    int.TryParse(client.UploadString(BuildInfo.GetApiEndpoint() + "web/fenvivik-osz2-getscores.php?hash=" + BeatmapHash, line), out Position);
            }
            catch { }
            // The state reaches 3 even when the request throws, so listeners always hear back.
            SetSubmissionState(3);
        });
    }

    internal int GetSubmissionState()
    {
        return submissionState;
    }

    internal void SetSubmissionState(int state)
    {
        submissionState = state;
        // Listeners fire only for states 3 and above.
        if (state >= 3 && SubmissionComplete != null)
            SubmissionComplete(this);
    }

    /// <summary>
    /// A short code identifying this play, made from its beatmap, player, time and result.
    /// </summary>
    internal string GetCode()
    {
        // The parts are joined without separators.
        string text = BeatmapHash + PlayerName + Date.Ticks + TotalScore + MaxCombo + Count300 + Count100 + Count50 + CountMiss;
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            // Keeps the first 4 hash bytes as 8 uppercase hex digits, so "1A-2B-3C-4D" becomes
            // "1A2B3C4D".
            return BitConverter.ToString(hash, 0, 4).Replace("-", string.Empty);
        }
    }

    internal void ClearCursorPath()
    {
        CursorPath.Clear();
    }

    internal void Release()
    {
        CursorPath.Clear();
        HitOffsets.Clear();
        // Clearing the handlers stops this score from keeping its listeners referenced.
        Completed = null;
        SubmissionComplete = null;
    }
}
