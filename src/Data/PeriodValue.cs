namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// The statistic taken over the raw items of a grouped period.
    /// </summary>
    public enum PeriodValue
    {
        First,
        Last,
        Min,
        Max,
        Sum,
        Average
    }
}
