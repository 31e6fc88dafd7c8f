namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// The value axis of the chart that a graph is plotted against.
    /// </summary>
    public enum GraphValueAxis
    {
        Left,
        Right
    }
}
