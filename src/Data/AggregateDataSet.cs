using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// Contains AggregateDataItems
    /// </summary>
    public class AggregateDataSet
    {
        private List<AggregateDataItem> _items = new List<AggregateDataItem>();
        private Dictionary<DateTime, int> _dateIndices = new Dictionary<DateTime, int>();
        public AggregateDataSet()
        { 

        }

        private DataGroupingInterval _groupingInterval;
        /// <summary>
        /// Gets or sets grouping interval of the data used for grouping
        /// </summary>
        public DataGroupingInterval GroupingInterval
        {
            get { return _groupingInterval; }
            set { _groupingInterval = value; }
        }

        /// <summary>
        /// Gets or sets all contained aggregate data items
        /// </summary>
        public List<AggregateDataItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        /// <summary>
        /// Gets minimum date of all data items inside data set
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                // On an empty set this returns DateTime.MinValue, and EndDate returns
                // DateTime.MaxValue, so an empty set spans the widest possible range.
                if (Items.Count > 0)
                    return Items.Min(f => f.Date);
                else
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets maximum date of all data items inside data set
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (Items.Count > 0)
                    return Items.Max(f => f.Date);
                else
                    return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Moves date forward by one grouping step. An interval not listed here moves by 1
        /// millisecond. Month and year steps use calendar arithmetic, so Jan 31 plus one month
        /// gives Feb 28 or 29.
        /// </summary>
        public DateTime GetNextPeriodDate(DateTime date)
        {
            switch (this.GroupingInterval)
            {
                case DataGroupingInterval.Year: return date.AddYears(1);
                case DataGroupingInterval.Quarter: return date.AddMonths(3);
                case DataGroupingInterval.Month: return date.AddMonths(1);
                case DataGroupingInterval.Week: return date.AddDays(7);
                case DataGroupingInterval.Day: return date.AddDays(1);
                case DataGroupingInterval.SixHours: return date.AddHours(6);
                case DataGroupingInterval.Hour: return date.AddHours(1);
                case DataGroupingInterval.FifteenMinutes: return date.AddMinutes(15);
                case DataGroupingInterval.FiveMinutes: return date.AddMinutes(5);
                case DataGroupingInterval.Minute: return date.AddMinutes(1);
                case DataGroupingInterval.FifteenSeconds: return date.AddSeconds(15);
                case DataGroupingInterval.FiveSeconds: return date.AddSeconds(5);
                case DataGroupingInterval.Second: return date.AddSeconds(1);
                case DataGroupingInterval.HundredMilliseconds: return date.AddMilliseconds(100);
                default: return date.AddMilliseconds(1);
            }
        }

        /// <summary>
        /// Gets aggregated data of items within specified time period
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public AggregateDataItem GetAggregateDataForPeriod(DateTime startDate, DateTime endDate)
        {
            if (Items.Count > 0)
            {
                // All matching items fall into one group, because the key is the first item's date
                // and doesn't depend on the item. That group's first and last items set Open and
                // Close, so Items is assumed to be sorted by date. If nothing falls in the range,
                // no group is formed and null is returned.
                IEnumerable<AggregateDataItem> queryResult = Items.Where(di => di.Date >= startDate && di.Date <= endDate).GroupBy(di => Items[0].Date)
                    .Select(gr => new AggregateDataItem
                    {
                        // define only open/close/high/low and other needed data
                        Date = gr.First().Date,

                        Open = gr.First().Open,
                        OpenSum = gr.Sum(f => f.OpenSum),
                        OpenAverage = gr.Average(f => f.OpenAverage),

                        High = gr.Max(f => Math.Max(Math.Max(f.Open, f.High), f.Close)),
                        HighSum = gr.Sum(f => f.HighSum),
                        HighAverage = gr.Average(f => f.HighAverage),

                        Low = gr.Min(f => Math.Min(Math.Min(f.Open, f.Low), f.Close)),
                        LowSum = gr.Sum(f => f.LowSum),
                        LowAverage = gr.Average(f => f.LowAverage),

                        Close = gr.Last().Close,
                        CloseSum = gr.Sum(f => f.CloseSum),
                        CloseAverage = gr.Average(f => f.CloseAverage),

                        ValueOpen = gr.First().ValueOpen,
                        ValueClose = gr.Last().ValueClose,
                        ValueLow = gr.Min(f => f.ValueLow),
                        ValueHigh = gr.Max(f => f.ValueHigh),
                        ValueSum = gr.Sum(f => f.ValueSum),
                        ValueAverage = gr.Average(f => f.ValueAverage),

                        VolumeOpen = gr.First().VolumeOpen,
                        VolumeClose = gr.Last().VolumeClose,
                        VolumeLow = gr.Min(f => f.VolumeLow),
                        VolumeHigh = gr.Max(f => f.VolumeHigh),
                        VolumeSum = gr.Sum(f => f.VolumeSum),
                        VolumeAverage = gr.Average(f => f.VolumeAverage),

                        BoxTop = gr.First().BoxTop,
                        BoxTopClose = gr.Last().BoxTop,
                        BoxPoc = gr.First().BoxPoc,
                        BoxPocClose = gr.Last().BoxPoc,
                        BoxBot = gr.First().BoxBot,
                        BoxBotClose = gr.Last().BoxBot
                    }
                       );
                // Returns null when no item lies between startDate and endDate, both ends
                // inclusive, even though Items is not empty.
                return queryResult.FirstOrDefault();
            }
            else
                return null;
        }

        /// <summary>
        /// Returns count of aggregate data items for data displayed within specified time period.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public int GetVisiblItemCount(DateTime startDate, DateTime endDate)
        {
            // Both ends are inclusive, so an item dated exactly endDate is counted.
            return Items.Where(di => di.Date >= startDate && di.Date <= endDate).Count();
        }

        /// <summary>
        /// Change of specified period value between start and end dates of the dataset.
        /// The change is calculated as difference between earliest and lates data items in data set equal or within specified date range.
        /// E.g. if endDate is beyond available data values for the latest available available data item are used.
        /// If startDate is beyond available data values for the earliest available available data item are used.
        /// </summary>
        /// <param name="dataField"></param>
        /// <param name="periodValue"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public double GetPeriodValueChange(DataItemField dataField, PeriodValue periodValue, DateTime startDate, DateTime endDate)
        {
            // Takes the first item on or after startDate and the last item on or before endDate,
            // so Items is assumed to be ascending by date. If startDate is after endDate,
            // startItem can be later than endItem and the sign flips.
            AggregateDataItem startItem = Items.FirstOrDefault(f => f.Date >= startDate);
            AggregateDataItem endItem = Items.LastOrDefault(f => f.Date <= endDate);

            // Returns NaN if either bound finds no item, for example when the whole range lies
            // before or after the data.
            if (startItem != null && endItem != null)
                return endItem.GetValue(dataField, periodValue) - startItem.GetValue(dataField, periodValue);
            else
                return double.NaN;
        }

        /// <summary>
        /// (Dynamic) Percent change of specified period value between start and end dates of the dataset.
        /// The change is calculated as difference between earliest and lates data items in data set equal or within specified date range.
        /// E.g. if endDate is beyond available data values for the latest available available data item are used.
        /// If startDate is beyond available data values for the earliest available available data item are used.
        /// </summary>
        /// <param name="dataField"></param>
        /// <param name="periodValue"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public double GetPeriodPercentChange(DataItemField dataField, PeriodValue periodValue, DateTime startDate, DateTime endDate)
        {
            // Finds its bounds the same way as GetPeriodValueChange, so the two results always
            // describe the same pair of items.
            AggregateDataItem startItem = Items.FirstOrDefault(f => f.Date >= startDate);
            AggregateDataItem endItem = Items.LastOrDefault(f => f.Date <= endDate);

            // Gives the change as a percent of the start value. For example, start 50 and end 55
            // gives 55 / 50 * 100 - 100 = 10. A start value of 0 gives Infinity or NaN.
            if (startItem != null && endItem != null)
                return endItem.GetValue(dataField, periodValue) / startItem.GetValue(dataField, periodValue) * 100 - 100;
            else
                return double.NaN;
        }

        /// <summary>
        /// Internal dictionary to faster search for index based on date value. This is used when variable distance between data items is set
        /// </summary>
        public Dictionary<DateTime, int> DateIndices
        {
            get { return _dateIndices; }
        }

        /// <summary>
        /// Fills DateIndices dictionary with dates and indices
        /// </summary>
        internal void SetDateIndices()
        {
            // Rebuild this after Items changes, because the stored indices refer to positions in
            // Items.
            _dateIndices.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                // When a date repeats, the first index is kept. Later duplicates are skipped so
                // that Add doesn't throw.
                if (!_dateIndices.ContainsKey(Items[i].Date))
                    _dateIndices.Add(Items[i].Date, i);
            }
        }
    }
}
