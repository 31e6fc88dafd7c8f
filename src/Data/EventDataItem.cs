using System;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// An event shown by an event bullet: a date or date range, optional values, a symbol and a
    /// description. Values that are not given are NaN.
    /// </summary>
    public class EventDataItem
    {
        public DateTime? Date { get; set; }

        public DateTime? ToDate { get; set; }

        public double Value { get; set; } = double.NaN;

        public double ToValue { get; set; } = double.NaN;

        public double PercentValue { get; set; } = double.NaN;

        public double ToPercentValue { get; set; } = double.NaN;

        public string Symbol { get; set; }

        public string Description { get; set; }
    }
}
