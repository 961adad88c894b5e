/*
 * Holds the difficulty and a score ranking kept in descending order and capped at RankNum entries.
 */
using Lib;
using System.Collections.Generic;

namespace VALRAVIO.Data
{
    /// <summary>
    /// どうくつ (GameManagerNew) の難易度とスコアランキング
    /// </summary>
    public class GameData
    {
        public const int RankNum = 10;

        public int difficulty = 1;     // 1:かんたん 2:ふつう 3:むずかしい
        public List<GameScoreData> scores = new List<GameScoreData>();

        /// <summary>
        /// スコアをランキングに入れる。ハイスコアなら true
        /// </summary>
        public bool addGameScore(int chr, int point, int wave, int combo)
        {
            GameScoreData data = new GameScoreData { chr = chr, score = point, wave = wave, combo = combo };
            // This is the first entry with a strictly lower score, so ties go below older scores.
            // For example, with [500, 300] a new 300 gets no match and is appended at index 2.
            int rank = scores.FindIndex(s => s.score < point);
            if (rank < 0)
            {
                rank = scores.Count;
            }
            scores.Insert(rank, data);
            if (scores.Count > RankNum)
            {
                // This drops the eleventh entry, which may be the score just added.
                scores.RemoveAt(RankNum);
            }
            return rank == 0;
        }
    }
}
