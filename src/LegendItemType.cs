namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// The figures that the legend shows for a graph.
    /// </summary>
    public enum LegendItemType
    {
        Value,
        OpenHighLowClose,
        Change,
        PercentChange
    }
}
