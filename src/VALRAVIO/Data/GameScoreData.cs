/*
 * One ranking entry: the character played, score, wave reached and combo.
 */
namespace VALRAVIO.Data
{
    /// <summary>
    /// ランキングの 1 件
    /// </summary>
    public class GameScoreData
    {
        public int chr;
        public int score;
        public int wave;
        public int combo;
    }
}
