/*
 * Builds items with Item, hands them to a DataSet or an AggregateDataSet, and checks the grouped
 * buckets, the period totals and changes, the field lookups and the date formats against
 * hand-computed numbers, mostly through AssertItem. Week grouping reads the current culture's
 * first day of the week, so the grouping test runs inside
 * DateTimeExtensionsTests.WithFirstDayOfWeek.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvaTro.Windows.Stock.Data;
using Xunit;

namespace AlvaTro.Windows.Stock.Tests
{
    public class DataTests
    {
        /// <summary>
        /// A raw item as DataSet builds it: each figure set for every statistic, the Value figures
        /// given the close, as a ValueMemberPath naming the close member would.
        /// </summary>
        private static AggregateDataItem Item(DateTime date, double open, double high, double low, double close, double volume)
        {
            // A single item is a one-item period, so its Sum and Average equal the figure itself.
            return new AggregateDataItem()
            {
                Date = date,
                Open = open, OpenSum = open, OpenAverage = open,
                High = high, HighSum = high, HighAverage = high,
                Low = low, LowSum = low, LowAverage = low,
                Close = close, CloseSum = close, CloseAverage = close,
                ValueOpen = close, ValueClose = close, ValueLow = close, ValueHigh = close, ValueSum = close, ValueAverage = close,
                VolumeOpen = volume, VolumeClose = volume, VolumeLow = volume, VolumeHigh = volume, VolumeSum = volume, VolumeAverage = volume
            };
        }

        /// <summary>
        /// Only the date, the four price figures and VolumeSum are checked; averages and the Value
        /// figures are asserted separately where a test needs them.
        /// </summary>
        private static void AssertItem(AggregateDataItem item, DateTime date, double open, double high, double low, double close, double volumeSum)
        {
            Assert.Equal(date, item.Date);
            Assert.Equal(open, item.Open);
            Assert.Equal(high, item.High);
            Assert.Equal(low, item.Low);
            Assert.Equal(close, item.Close);
            Assert.Equal(volumeSum, item.VolumeSum);
        }

        [Fact]
        public void DataSet_GroupsDailyItemsIntoWeeksAndMonths()
        {
            // Pinning Monday makes the week buckets the same on any machine culture.
            DateTimeExtensionsTests.WithFirstDayOfWeek(DayOfWeek.Monday, () =>
            {
                // Mon 29 Jan 2024 to Tue 6 Feb 2024, handed over newest first; Sunday 4 Feb
                // belongs to the week that starts on Monday 29 Jan.
                var items = new List<AggregateDataItem>()
                {
                    Item(new DateTime(2024, 2, 6), 19, 19, 5, 6, 700),
                    Item(new DateTime(2024, 2, 5), 7, 20, 7, 19, 600),
                    Item(new DateTime(2024, 2, 4), 8, 9, 6, 7, 500),
                    Item(new DateTime(2024, 2, 1), 9, 10, 7, 8, 400),
                    Item(new DateTime(2024, 1, 31), 14, 14, 8, 9, 300),
                    Item(new DateTime(2024, 1, 30), 11, 15, 10, 14, 200),
                    Item(new DateTime(2024, 1, 29), 10, 12, 9, 11, 100),
                };
                var dataSet = new DataSet();
                // The items go in newest first, yet the assertions below expect each grouped set
                // in ascending date order, with 29 Jan at index 0.
                dataSet.SetRawItems(items);

                // With every date at midnight the precision comes out as Day, and the finer sets
                // such as Hour are not built.
                Assert.Equal(DataGroupingInterval.Day, dataSet.DataPrecision);
                Assert.False(dataSet.AggregateData.ContainsKey(DataGroupingInterval.Hour));
                Assert.Equal(7, dataSet.AggregateData[DataGroupingInterval.Day].Items.Count);

                var weeks = dataSet.AggregateData[DataGroupingInterval.Week];
                Assert.Equal(DataGroupingInterval.Week, weeks.GroupingInterval);
                Assert.Equal(2, weeks.Items.Count);
                // Week of 29 Jan to 4 Feb: open 10 from 29 Jan, high 15 on 30 Jan, low 6 on 4 Feb,
                // close 7 on 4 Feb, volume 100+200+300+400+500 = 1500. Week of 5 Feb: open 7, high
                // 20, low 5, close 6, volume 600+700 = 1300.
                AssertItem(weeks.Items[0], new DateTime(2024, 1, 29), 10, 15, 6, 7, 1500);
                AssertItem(weeks.Items[1], new DateTime(2024, 2, 5), 7, 20, 5, 6, 1300);
                // DateIndices maps a bucket's start date to its index in Items.
                Assert.Equal(1, weeks.DateIndices[new DateTime(2024, 2, 5)]);

                var months = dataSet.AggregateData[DataGroupingInterval.Month];
                Assert.Equal(2, months.Items.Count);
                // Month buckets cut across the week buckets. January holds 29 to 31 Jan: open 10,
                // high 15, low 8, close 9, volume 600. February holds 1, 4, 5 and 6 Feb: open 9,
                // high 20, low 5, close 6, volume 400+500+600+700 = 2200.
                AssertItem(months.Items[0], new DateTime(2024, 1, 1), 10, 15, 8, 9, 600);
                AssertItem(months.Items[1], new DateTime(2024, 2, 1), 9, 20, 5, 6, 2200);
                Assert.Equal(1, months.DateIndices[new DateTime(2024, 2, 1)]);
            });
        }

        [Fact]
        public void DataSet_ItemsSharingAMomentLeaveRawPrecisionAndAreMergedFromHundredMilliseconds()
        {
            var dataSet = new DataSet();
            dataSet.SetRawItems(new List<AggregateDataItem>()
            {
                Item(new DateTime(2024, 1, 1, 10, 0, 0), 1, 2, 1, 2, 5),
                Item(new DateTime(2024, 1, 1, 10, 0, 0), 2, 3, 1, 3, 7),
            });

            // Two items that share one moment keep the precision at Raw, and the Raw set keeps
            // both of them.
            Assert.Equal(DataGroupingInterval.Raw, dataSet.DataPrecision);
            Assert.Equal(2, dataSet.AggregateData[DataGroupingInterval.Raw].Items.Count);
            // Merged: open 1 from the first item, high 3, low 1, close 3 from the last item,
            // volume 5+7 = 12.
            AssertItem(dataSet.AggregateData[DataGroupingInterval.HundredMilliseconds].Items.Single(), new DateTime(2024, 1, 1, 10, 0, 0), 1, 3, 1, 3, 12);
        }

        [Fact]
        public void DataSet_EmptyItemListGivesRawPrecisionAndEmptySets()
        {
            var dataSet = new DataSet();
            dataSet.SetRawItems(new List<AggregateDataItem>());

            // An empty list still creates the sets, here Raw and Year, each with no items.
            Assert.Equal(DataGroupingInterval.Raw, dataSet.DataPrecision);
            Assert.Empty(dataSet.AggregateData[DataGroupingInterval.Raw].Items);
            Assert.Empty(dataSet.AggregateData[DataGroupingInterval.Year].Items);
        }

        /// <summary>
        /// Closes 50, 52, 48, 55, 60 on 1 to 5 Jan 2024.
        /// </summary>
        private static AggregateDataSet FiveDays()
        {
            return new AggregateDataSet()
            {
                GroupingInterval = DataGroupingInterval.Day,
                Items = new List<AggregateDataItem>()
                {
                    Item(new DateTime(2024, 1, 1), 50, 51, 49, 50, 1),
                    Item(new DateTime(2024, 1, 2), 50, 53, 50, 52, 2),
                    Item(new DateTime(2024, 1, 3), 52, 52, 47, 48, 3),
                    Item(new DateTime(2024, 1, 4), 48, 56, 48, 55, 4),
                    Item(new DateTime(2024, 1, 5), 55, 61, 55, 60, 5),
                }
            };
        }

        [Fact]
        public void AggregateDataSet_GetAggregateDataForPeriod()
        {
            var data = FiveDays();

            var period = data.GetAggregateDataForPeriod(new DateTime(2024, 1, 2), new DateTime(2024, 1, 4));
            // 2 to 4 Jan, both ends included: open 50 on 2 Jan, high 56 on 4 Jan, low 47 on 3 Jan,
            // close 55 on 4 Jan, volume 2+3+4 = 9. The result is dated at the period start.
            AssertItem(period, new DateTime(2024, 1, 2), 50, 56, 47, 55, 9);
            // CloseSum is 52+48+55 = 155, and CloseAverage divides it by the 3 items.
            Assert.Equal(155, period.CloseSum);
            Assert.Equal(155 / 3.0, period.CloseAverage, 10);

            // A range with no items gives null, and so does a set with no items at all.
            Assert.Null(data.GetAggregateDataForPeriod(new DateTime(2024, 2, 1), new DateTime(2024, 2, 5)));
            Assert.Null(new AggregateDataSet().GetAggregateDataForPeriod(DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public void AggregateDataSet_PeriodChangeTakesFirstItemFromStartAndLastItemToEnd()
        {
            var data = FiveDays();
            DateTime start = new DateTime(2023, 12, 31);
            DateTime end = new DateTime(2024, 1, 4, 12, 0, 0);

            // The start lies before the first item, so the first close is 50 on 1 Jan; the last
            // item up to noon on 4 Jan closes at 55. The change is 55-50 = 5, and 5/50 gives 10
            // percent.
            Assert.Equal(5, data.GetPeriodValueChange(DataItemField.Close, PeriodValue.Last, start, end), 10);
            Assert.Equal(10, data.GetPeriodPercentChange(DataItemField.Close, PeriodValue.Last, start, end), 10);
            // A range with no items gives NaN rather than zero.
            Assert.True(double.IsNaN(data.GetPeriodValueChange(DataItemField.Close, PeriodValue.Last, new DateTime(2024, 2, 1), new DateTime(2024, 2, 5))));
            Assert.True(double.IsNaN(data.GetPeriodPercentChange(DataItemField.Close, PeriodValue.Last, new DateTime(2023, 1, 1), new DateTime(2023, 1, 5))));
        }

        [Fact]
        public void AggregateDataSet_GetVisiblItemCountCountsBothEnds()
        {
            // Items on 2, 3 and 4 Jan are all counted, because both ends are inclusive.
            Assert.Equal(3, FiveDays().GetVisiblItemCount(new DateTime(2024, 1, 2), new DateTime(2024, 1, 4)));
        }

        [Fact]
        public void AggregateDataItem_GetValueAndFieldSelectorAgree()
        {
            var item = new AggregateDataItem();
            double number = 1;
            // Each double property gets its own number, so a getter that reads the wrong property
            // returns a different value and the test fails.
            foreach (var property in typeof(AggregateDataItem).GetProperties().Where(p => p.PropertyType == typeof(double)))
                property.SetValue(item, number++);

            // Every pairing of field and period value must give the same number through GetValue
            // and through the FieldSelector delegate.
            foreach (DataItemField field in Enum.GetValues(typeof(DataItemField)))
            {
                foreach (PeriodValue periodValue in Enum.GetValues(typeof(PeriodValue)))
                    Assert.Equal(item.GetValue(field, periodValue), AggregateDataItem.FieldSelector(field, periodValue)(item));
            }
            // Spot checks of the mapping, which is not uniform: Min on Value reads ValueLow, First
            // on High reads High, and Sum on BoxPoc reads BoxPocClose.
            Assert.Equal(item.VolumeSum, item.GetValue(DataItemField.Volume, PeriodValue.Sum));
            Assert.Equal(item.ValueLow, item.GetValue(DataItemField.Value, PeriodValue.Min));
            Assert.Equal(item.CloseAverage, item.GetValue(DataItemField.Close, PeriodValue.Average));
            Assert.Equal(item.High, item.GetValue(DataItemField.High, PeriodValue.First));
            Assert.Equal(item.BoxPocClose, item.GetValue(DataItemField.BoxPoc, PeriodValue.Sum));
        }

        [Fact]
        public void DateFormatCollection_KeepsOneFormatPerIntervalAndFallsBackToG()
        {
            var formats = new DateFormatCollection();
            formats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Day, Format = "d" });
            formats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Month, Format = "" });
            formats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Day, Format = "dd MMM" });

            // The second Day format replaces the first, so only two entries remain.
            Assert.Equal(2, formats.Count);
            Assert.Equal("dd MMM", formats.GetFormat(DataGroupingInterval.Day));
            // An empty format falls back to "G", and so does an interval that has no entry.
            Assert.Equal("G", formats.GetFormat(DataGroupingInterval.Month));
            Assert.Equal("G", formats.GetFormat(DataGroupingInterval.Year));
        }
    }
}
