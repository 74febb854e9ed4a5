/*
 * Orders lobby matches for quick join by a score with two parts: how close each player's rank is
 * to the local user's, and how close the beatmap's difficulty is to the user's TomStars value.
 * Compare puts higher scores first. CalculateScore caches each result by match id, so a match
 * keeps its first score for the comparer's lifetime even if its players or beatmap change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Online.Drawable;
using fenvivik_common.Bancho.Objects;

namespace fenvivik.GameModes.Online
{
    public class QuickJoinMatchComparer : IComparer<LobbyMatch>
    {
        private Dictionary<int, float> cache = new Dictionary<int, float>();

        public int Compare(LobbyMatch x, LobbyMatch y)
        {
            // Taking x from y gives descending order; Sign turns the float difference into -1, 0
            // or 1.
            return System.Math.Sign(CalculateScore(y.match) - CalculateScore(x.match));
        }

        internal float CalculateScore(bMatch match)
        {
            float result;
            if (cache.TryGetValue(match.matchId, out result)) return result;

            float score = 0;
            List<float> slotScores = new List<float>();

            for (int i = 0; i < match.slotId.Length; i++)
            {
                int slot = match.slotId[i];

                // Slots with an id of zero or less hold no user and are skipped, as are users with
                // no stats.
                if (slot > 0)
                {
                    var user = BanchoSession.GetUserStats(slot, true);

                    if (user == null) continue;

                    float slotScore;

                    // A rank of 0 counts as 1,000,000, on both sides.
                    var userRank = user.Rank != 0 ? user.Rank : 1000000;
                    var localRank = GameBase.User.Rank != 0 ? GameBase.User.Rank : 1000000;

                    var diff = localRank - userRank;
                    int diffAbs = System.Math.Abs(diff);

                    // Better-ranked users get half the tolerance of worse-ranked ones. With local
                    // rank 10000, a user at 8000 gives diff 2000, multiplier 5000 and a score of
                    // 0.6; a user at 12000 gives multiplier 20000 and a score of 0.9.
                    float multiplier = diff > 0 ? (localRank * .5f) : localRank * 2;

                    slotScore = (float)((multiplier - diffAbs) / multiplier);

                    if (user.friend) slotScore += .1f;
                    if (user.location == GameBase.User.location) slotScore += .05f;

                    // Negative scores are shrunk to 1% of their size, so a far-off player barely
                    // lowers the total.
                    if (slotScore < 0) slotScore *= .01f;
                    slotScores.Add(slotScore);
                }
            }

            int slotCount = 0;
            if (slotScores.Count > 0)
            {
                // Scores are sorted best first and weighted 1, 1/2, 1/3 and so on. For example,
                // 0.9 and 0.6 give 0.9 + 0.3 = 1.2.
                foreach (float s in slotScores.OrderByDescending(f => f))
                {
                    score += s / (slotCount + 1);
                    slotCount++;
                }
            }

            float bmScore = 0;
            {
                var bm = BeatmapManager.GetBeatmapByChecksum(match.beatmapChecksum);

                // A beatmap not found locally scores a flat 0.3.
                if (bm != null)
                {
                    double target = GameBase.User.TomStars;

                    double d = bm.DifficultyTomStars(match.playMode, match.activeMods);
                    bool isApprox = d < 0;
                    // A negative value is treated as unavailable: the general star rating is used
                    // instead and the result is later averaged with 0.3.
                    if (d < 0)
                        d = bm.GetFenvivikStarRating();

                    double diff = System.Math.Abs(d - target);

                    // Each star of difference costs one point, down to 0. For example, 4.8 against
                    // 5.2 gives 0.6, or (0.3 + 0.6) / 2 = 0.45 when approximate.
                    bmScore = (float)System.Math.Max(0.0, 1.0 - diff);
                    if (isApprox)
                        bmScore = (.3f + bmScore) * .5f;
                }
                else
                    bmScore = .3f;

                result = score + bmScore;
                cache[match.matchId] = result;

                return result;
            }
        }
    }
}
