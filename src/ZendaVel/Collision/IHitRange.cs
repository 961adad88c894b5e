namespace ZendaVel.Collision{
    /// <summary>
    /// ヒットテストの範囲
    /// </summary>
    public interface IHitRange{
    }
}
