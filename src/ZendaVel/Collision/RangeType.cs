namespace ZendaVel.Collision{
    /// <summary>
    /// 範囲の形
    /// </summary>
    public enum RangeType{
        /// <summary>
        /// Sphere is the only shape.
        /// </summary>
        Sphere
    }
}
