namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// The shape of an event bullet; Inherit takes the chart's.
    /// </summary>
    public enum EventBulletType
    {
        Inherit,
        Sign,
        Flag,
        Pin,
        Round,
        Square,
        TriangleLeft,
        TriangleRight,
        ArrowUp,
        ArrowDown,
        HorizontalLine,
        VerticalLine,
        HorizontalBand,
        VerticalBand,
        GraphHighlight
    }
}
