namespace VALRAVIO.NetworkGame
{
    /// <summary>
    /// 自動マッチングの種類
    /// </summary>
    public enum MatchingType
    {
        NONE,
        BattleRoyal,
    }

    /// <summary>
    /// バトルロイヤルの部屋の状態 (部屋のコメント)
    /// </summary>
    public enum RoomState
    {
        BR_WAIT,
        BR_PLAY,
    }
}
