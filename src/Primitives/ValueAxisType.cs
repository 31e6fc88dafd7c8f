namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// How a value axis places the values of its graphs: as they are, stacked on the graphs
    /// before them, or stacked as percents of their total.
    /// </summary>
    public enum ValueAxisType
    {
        Linear,
        Stacked,
        Stacked100Percent
    }
}
