using System;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// The dates of the period after a change of it has completed.
    /// </summary>
    public class DateChangeCompletedEventArgs : EventArgs
    {
        public DateChangeCompletedEventArgs(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }
    }
}
