/*
 * Builds the example window by adding two data sets of generated daily prices to the stock chart,
 * and giving the first one an event. CreateDataSet takes a seeded random walk in which each
 * weekday opens at the previous close, and maps the members of Price to the data set through
 * member paths.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AlvaTro.Windows.Stock.Data;

namespace StockChartExample
{
    /// <summary>
    /// Shows a stock chart over two data sets of generated daily prices.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // Fixed seeds make each run draw the same two series.
            DataSet first = CreateDataSet("First stock", 100, 1);
            first.Events.Add(new EventDataItem() { Date = new DateTime(2025, 6, 2), Symbol = "D", Description = "Dividend paid" });
            stockChart.DataSets.Add(first);
            stockChart.DataSets.Add(CreateDataSet("Second stock", 60, 2));
        }

        /// <summary>
        /// A random walk of weekday prices over two years.
        /// </summary>
        private static DataSet CreateDataSet(string title, double price, int seed)
        {
            Random random = new Random(seed);
            List<Price> prices = new List<Price>();
            // The end date is excluded, so the loop covers two whole years.
            for (DateTime date = new DateTime(2024, 1, 1); date < new DateTime(2026, 1, 1); date = date.AddDays(1))
            {
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    continue;
                double open = price;
                // (NextDouble − 0.5) × 4 lies in [−2, 2), so a draw of 0.75 on an open of 100
                // closes at 101. The floor of 1 keeps prices positive.
                double close = Math.Max(1, open + (random.NextDouble() - 0.5) * 4);
                prices.Add(new Price()
                {
                    Date = date,
                    Open = open,
                    High = Math.Max(open, close) + random.NextDouble() * 2,
                    Low = Math.Min(open, close) - random.NextDouble() * 2,
                    Close = close,
                    Volume = random.Next(1000, 10000)
                });
                // The next weekday opens at this close.
                price = close;
            }

            // The path strings must match the property names of Price, since DataSet reads them
            // with DataBinder.Eval.
            return new DataSet()
            {
                Title = title,
                DateMemberPath = "Date",
                OpenMemberPath = "Open",
                HighMemberPath = "High",
                LowMemberPath = "Low",
                CloseMemberPath = "Close",
                VolumeMemberPath = "Volume",
                ItemsSource = prices
            };
        }
    }

    /// <summary>
    /// One day's prices.
    /// </summary>
    public class Price
    {
        /// <summary>
        /// DataSet sorts items by this date, so the list order does not matter.
        /// </summary>
        public DateTime Date { get; set; }

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }

        public double Volume { get; set; }
    }
}
