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
            // September is its quarter's last month: the quarter still starts on 1 July.
            var date = new DateTime(2024, 9, 15, 17, 59, 59);

            Assert.Equal(new DateTime(2024, 7, 1), date.GetGroupingDateTime(DataGroupingInterval.Quarter));
            Assert.Equal(new DateTime(2024, 9, 15, 12, 0, 0), date.GetGroupingDateTime(DataGroupingInterval.SixHours));
        }

        /// <summary>
        /// Runs the test under an invariant culture whose weeks start on firstDay, and puts the
        /// current culture back after it.
        /// </summary>
        internal static void WithFirstDayOfWeek(DayOfWeek firstDay, Action test)
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.FirstDayOfWeek = firstDay;
            CultureInfo.CurrentCulture = culture;
            try
            {
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void GetGroupingDateTime_WeekStartsOnTheCulturesFirstDay()
        {
            // Wednesday 14 Aug 2024 is in the week of Sunday 11 Aug; DataTests groups weeks that
            // start on Monday.
            WithFirstDayOfWeek(DayOfWeek.Sunday, () =>
                Assert.Equal(new DateTime(2024, 8, 11), new DateTime(2024, 8, 14, 15, 30, 0).GetGroupingDateTime(DataGroupingInterval.Week)));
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
