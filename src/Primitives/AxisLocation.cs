namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// The side of the plot area that an axis lies on.
    /// </summary>
    public enum AxisLocation
    {
        Left,
        Right,
        Bottom
    }
}
