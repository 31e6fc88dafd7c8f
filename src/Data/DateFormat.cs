namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// A date format string for one grouping interval; an item of <see cref="DateFormatCollection"/>.
    /// </summary>
    public class DateFormat
    {
        public DataGroupingInterval GroupingInterval { get; set; }

        public string Format { get; set; }
    }
}
