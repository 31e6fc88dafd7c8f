namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// Periods that data items are grouped into, ordered from the finest to the coarsest.
    /// </summary>
    public enum DataGroupingInterval
    {
        Raw,
        HundredMilliseconds,
        Second,
        FiveSeconds,
        FifteenSeconds,
        Minute,
        FiveMinutes,
        FifteenMinutes,
        Hour,
        SixHours,
        Day,
        Week,
        Month,
        Quarter,
        Year
    }
}
