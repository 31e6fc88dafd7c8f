namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// How a graph draws its items.
    /// </summary>
    public enum GraphType
    {
        Line,
        Column,
        Candlestick,
        Ohlc
    }
}
