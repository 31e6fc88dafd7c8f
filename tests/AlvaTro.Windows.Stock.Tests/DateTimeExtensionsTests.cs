using System;
using System.Globalization;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;
using Xunit;

namespace AlvaTro.Windows.Stock.Tests
{
    public class DateTimeExtensionsTests
    {
        [Fact]
        public void GetGroupingDateTime_QuarterAndSixHours()
        {
            var date = new DateTime(2024, 8, 15, 17, 59, 59);

            Assert.Equal(new DateTime(2024, 7, 1), date.GetGroupingDateTime(DataGroupingInterval.Quarter));
            Assert.Equal(new DateTime(2024, 8, 15, 12, 0, 0), date.GetGroupingDateTime(DataGroupingInterval.SixHours));
        }

        [Theory]
        [InlineData(DayOfWeek.Monday, 14, 12)]
        [InlineData(DayOfWeek.Monday, 18, 12)]
        [InlineData(DayOfWeek.Sunday, 14, 11)]
        [InlineData(DayOfWeek.Sunday, 18, 18)]
        public void GetGroupingDateTime_WeekStartsOnTheCulturesFirstDay(DayOfWeek firstDay, int day, int expectedDay)
        {
            // 14 Aug 2024 is a Wednesday, 18 Aug a Sunday.
            CultureInfo saved = CultureInfo.CurrentCulture;
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.FirstDayOfWeek = firstDay;
            CultureInfo.CurrentCulture = culture;
            try
            {
                Assert.Equal(new DateTime(2024, 8, expectedDay), new DateTime(2024, 8, day, 15, 30, 0).GetGroupingDateTime(DataGroupingInterval.Week));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void GetClosestGroupingDateTime_TakesTheNearerBucketStartAndTheOwnStartOnATie()
        {
            Assert.Equal(new DateTime(2024, 2, 1), new DateTime(2024, 1, 20).GetClosestGroupingDateTime(DataGroupingInterval.Month));
            Assert.Equal(new DateTime(2024, 1, 1), new DateTime(2024, 1, 10).GetClosestGroupingDateTime(DataGroupingInterval.Month));
            Assert.Equal(new DateTime(2024, 1, 10), new DateTime(2024, 1, 10, 12, 0, 0).GetClosestGroupingDateTime(DataGroupingInterval.Day));
        }
    }
}
