using System;
using System.Globalization;
using AlvaTro.Windows.Stock.Data;

namespace AlvaTro.Windows.Stock.Util
{
    /// <summary>
    /// Date helpers for data grouping.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns the start of the grouping bucket that holds the date; Raw returns the date
        /// itself.
        /// </summary>
        public static DateTime GetGroupingDateTime(this DateTime date, DataGroupingInterval interval)
        {
            switch (interval)
            {
                case DataGroupingInterval.Year: return new DateTime(date.Year, 1, 1, 0, 0, 0, date.Kind);
                case DataGroupingInterval.Quarter: return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1, 0, 0, 0, date.Kind);
                case DataGroupingInterval.Month: return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
                case DataGroupingInterval.Week: return date.GetFirstDayOfWeekDate();
                case DataGroupingInterval.Day: return date.Date;
                case DataGroupingInterval.SixHours: return date.Date.AddHours(date.Hour - date.Hour % 6);
                case DataGroupingInterval.Hour: return date.Date.AddHours(date.Hour);
                case DataGroupingInterval.FifteenMinutes: return date.Date.AddHours(date.Hour).AddMinutes(date.Minute - date.Minute % 15);
                case DataGroupingInterval.FiveMinutes: return date.Date.AddHours(date.Hour).AddMinutes(date.Minute - date.Minute % 5);
                case DataGroupingInterval.Minute: return date.Date.AddHours(date.Hour).AddMinutes(date.Minute);
                case DataGroupingInterval.FifteenSeconds: return TruncateToSeconds(date, 15);
                case DataGroupingInterval.FiveSeconds: return TruncateToSeconds(date, 5);
                case DataGroupingInterval.Second: return TruncateToSeconds(date, 1);
                case DataGroupingInterval.HundredMilliseconds: return TruncateToSeconds(date, 1).AddMilliseconds(date.Millisecond - date.Millisecond % 100);
                default: return date;
            }
        }

        private static DateTime TruncateToSeconds(DateTime date, int step)
        {
            return date.Date.AddHours(date.Hour).AddMinutes(date.Minute).AddSeconds(date.Second - date.Second % step);
        }

        /// <summary>
        /// Returns whichever is nearer to the date: the start of its bucket or the start of the
        /// next bucket; a tie goes to the bucket's own start.
        /// </summary>
        public static DateTime GetClosestGroupingDateTime(this DateTime date, DataGroupingInterval interval)
        {
            DateTime start = date.GetGroupingDateTime(interval);
            DateTime next = new AggregateDataSet() { GroupingInterval = interval }.GetNextPeriodDate(start);
            return next - date < date - start ? next : start;
        }

        /// <summary>
        /// Returns midnight of the first day of the date's week, by the current culture's
        /// FirstDayOfWeek.
        /// </summary>
        public static DateTime GetFirstDayOfWeekDate(this DateTime date)
        {
            int offset = (7 + (date.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
            return date.Date.AddDays(-offset);
        }
    }
}
