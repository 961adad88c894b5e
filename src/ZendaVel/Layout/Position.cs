namespace ZendaVel.Layout{
    /// <summary>
    /// CSS position
    /// </summary>
    internal enum Position{
        Static,
        Relative,
        Absolute,
        /// <summary>
        /// Center has no counterpart among CSS position values.
        /// </summary>
        Center
    }
}
