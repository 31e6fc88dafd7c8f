using System;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// An event shown by an event bullet: a date or date range, optional values, a symbol and a
    /// description. Values that are not given are NaN.
    /// </summary>
    public class EventDataItem
    {
        public EventDataItem()
        {
            Value = double.NaN;
            ToValue = double.NaN;
            PercentValue = double.NaN;
            ToPercentValue = double.NaN;
        }

        public DateTime? Date { get; set; }

        public DateTime? ToDate { get; set; }

        public double Value { get; set; }

        public double ToValue { get; set; }

        public double PercentValue { get; set; }

        public double ToPercentValue { get; set; }

        public string Symbol { get; set; }

        public string Description { get; set; }
    }
}
