namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// The figure of a data item that a graph shows.
    /// </summary>
    public enum DataItemField
    {
        Value,
        Open,
        High,
        Low,
        Close,
        Volume,
        BoxTop,
        BoxPoc,
        BoxBot
    }
}
