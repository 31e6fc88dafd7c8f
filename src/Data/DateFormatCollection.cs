using System.Linq;
using System.Collections.ObjectModel;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// A collection of string formats for date conversion. These formats are used by System.DateTime.ToString() method
    /// </summary>
    public class DateFormatCollection : ObservableCollection<DateFormat>
    {
        /// <summary>
        /// Overridden insertitem to replace DateFormat definitions with the same grouping interval
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, DateFormat item)
        {
            // Only one format is kept per grouping interval.
            DateFormat foundFormat = this.FirstOrDefault(f => f.GroupingInterval == item.GroupingInterval);
            if (foundFormat == null)
            {
                base.InsertItem(index, item);
            }
            else
            {
                // A duplicate interval is removed and then appended at the end, ignoring the
                // requested index. Add calls InsertItem again, and by then the old entry is gone,
                // so this does not recurse.
                this.Remove(foundFormat);
                this.Add(item);
            }
        }

        public string GetFormat(DataGroupingInterval interval)
        {
            DateFormat df = this.FirstOrDefault(f => f.GroupingInterval == interval);

            // Falls back to the general date/time pattern "G" when no format is set for the
            // interval or its text is empty.
            if (df != null && !string.IsNullOrEmpty(df.Format))
                return df.Format;
            else
                return "G";
        }
    }
}
