namespace ZendaVel.Layout{
    /// <summary>
    /// CSS text_align
    /// </summary>
    internal enum TextAlign{
        Left,
        Center,
        Right
    }
}
