/*
 * Draws a date-based horizontal chart axis: it picks where grid lines fall between StartDate and
 * EndDate, draws tick marks and date labels there, and converts between dates and horizontal
 * coordinates. Two layouts are supported. When the chart is not equally spaced, position is linear
 * in elapsed time. When it is equally spaced, every item of the main data set at the current
 * grouping interval gets one equal slot, so gaps in time take no room. Changing either date marks
 * the cached grid places and visible-item count stale. The next read rebuilds them, and
 * MeasureOverride creates the labels, measures them and only then positions them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives {
    /// <summary>
    /// Default constructor; the axis is usable only after StartDate and EndDate move off their
    /// MinValue/MaxValue defaults (see DatesAreSet).
    /// </summary>
    public class DateTimeAxis : Axis {
        public DateTimeAxis() {
        }

        /// <summary>
        /// Defaults to DateTime.MinValue, which DatesAreSet treats as "not set", so no grid lines
        /// or labels appear until a real start is given.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty
            = DependencyProperty.Register(
            "StartDate",
            typeof(DateTime),
            typeof(DateTimeAxis),
            new PropertyMetadata(DateTime.MinValue, StartDateProperty_Changed)
            );

        [System.ComponentModel.Category("Data")]
        public DateTime StartDate {
            get {
                return (DateTime)GetValue(StartDateProperty);
            }
            set {
                SetValue(StartDateProperty, value);
            }
        }

        /// <summary>
        /// Any change to the start date makes both caches stale, so the grid places and visible
        /// count are rebuilt on their next read, then asks for a new measure and arrange.
        /// </summary>
        private static void StartDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DateTimeAxis axis = (DateTimeAxis)d;
            axis._gridLinePlacesInvalid = true;
            axis.InvalidateVisibleItemsCount();

            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisualParentMeasureArrange(d, e);
        }

        /// <summary>
        /// Defaults to DateTime.MaxValue, the "not set" marker for the end of the range checked by
        /// DatesAreSet.
        /// </summary>
        public static readonly DependencyProperty EndDateProperty
            = DependencyProperty.Register(
            "EndDate",
            typeof(DateTime),
            typeof(DateTimeAxis),
            new PropertyMetadata(DateTime.MaxValue, EndDateProperty_Changed)
            );

        

        [System.ComponentModel.Category("Data")]
        public DateTime EndDate {
            get {
                return (DateTime)GetValue(EndDateProperty);
            }
            set {
                SetValue(EndDateProperty, value);
            }
        }

        /// <summary>
        /// Mirrors StartDateProperty_Changed: the end date bounds both the grid lines and the
        /// visible-item filter, so both caches are flagged stale.
        /// </summary>
        private static void EndDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DateTimeAxis axis = (DateTimeAxis)d;
            axis._gridLinePlacesInvalid = true;
            axis.InvalidateVisibleItemsCount();

            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisualParentMeasureArrange(d, e);
        }

        /// <summary>
        /// Use this when the data set or grouping interval changes, since only date changes reset
        /// the caches automatically; it forces grid places and visible count to be recomputed on
        /// the next measure.
        /// </summary>
        public void InvalidateEverything() {
            _gridLinePlacesInvalid = true;
            InvalidateVisibleItemsCount();
            InvalidateMeasure();
        }

        #region Visible items count
        /// <summary>
        /// Cache flag for _visibleItemsCount and _firstVisibleItemIndex; both are refilled together
        /// inside VisibleItemsCount.
        /// </summary>
        bool _visibleItemsCountInvalid = true;
        /// <summary>
        /// Index into the grouped item list of the first item at or after the grouped start date;
        /// -1 when there is no data set.
        /// </summary>
        int _firstVisibleItemIndex = -1;

        private void InvalidateVisibleItemsCount() {
            _visibleItemsCountInvalid = true;
        }

        

        /// <summary>
        /// Lazily counts grouped items whose date lies from the grouped StartDate through EndDate
        /// inclusive, and records the first index in the same pass. Without a main data set the
        /// count is 0 and the index -1. The value is cached until a date change or
        /// InvalidateEverything.
        /// </summary>
        public int VisibleItemsCount {
            get {
                if (_visibleItemsCountInvalid) {
                    _visibleItemsCountInvalid = false;

                    var mds = Chart.StockChart.MainDataSet;
                    // The lower bound uses the grouped form of StartDate, so an item whose group
                    // begins before a mid-interval start is still counted, while the upper bound
                    // uses EndDate as given.
                    _visibleItemsCount = mds != null ? mds.AggregateData[Chart.GroupingInterval].Items.Where(f => f.Date >= StartDate.GetGroupingDateTime(Chart.GroupingInterval) && f.Date <= EndDate).Count() : 0;
                    // FindIndex only checks the lower bound, so this can point at an item past
                    // EndDate when nothing is visible; FirstVisibleItemIndex hides that by
                    // returning -1 when the count is 0.
                    _firstVisibleItemIndex = mds != null ? mds.AggregateData[Chart.GroupingInterval].Items.FindIndex(f => f.Date >= StartDate.GetGroupingDateTime(Chart.GroupingInterval)) : -1;
                }

                return _visibleItemsCount;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read with the same filter as VisibleItemsCount, not cached;
        /// returns an empty list when there is no main data set.
        /// </summary>
        public List<AggregateDataItem> VisibleDataItems {
            get {
                var ds = Chart.StockChart.MainDataSet;
                return ds != null ? ds.AggregateData[Chart.GroupingInterval].Items.Where(f => f.Date >= StartDate.GetGroupingDateTime(Chart.GroupingInterval) && f.Date <= EndDate).ToList() : new List<AggregateDataItem>();
            }
        }

        /// <summary>
        /// Reading VisibleItemsCount here refreshes the cache first, so _firstVisibleItemIndex is
        /// current before it is returned.
        /// </summary>
        public int FirstVisibleItemIndex {
            get {
                if (VisibleItemsCount > 0) {
                    return _firstVisibleItemIndex;
                } else return -1;
            }
        }
        #endregion

        private int _visibleItemsCount;

        #region Coordinate conversion
        /// <summary>
        /// Tests whether two dates fall in the same grid bucket, using the interval chosen by the
        /// last SetUpGridLines run, not the chart's grouping interval. SixHours compares down to
        /// the hour and the five- and fifteen-unit cases compare down to the minute or second, so
        /// they match only the same single hour, minute or second. Any interval not listed, such as
        /// Raw, returns false.
        /// </summary>
        public bool IsDateInGridInterval(DateTime value, DateTime intervalDate) {
            bool result = false;
            switch (_gridInterval) {
                case DataGroupingInterval.Year:
                    result = value.Year == intervalDate.Year;
                    break;
                case DataGroupingInterval.Quarter:
                    // Integer division maps months to quarters: months 1–3 give 0, 4–6 give 1, and
                    // so on, so March and February match but March and April do not.
                    result = value.Year == intervalDate.Year && (value.Month - 1) / 3 == (intervalDate.Month - 1) / 3;
                    break;
                case DataGroupingInterval.Month:
                    result = value.Year == intervalDate.Year && value.Month == intervalDate.Month;
                    break;
                case DataGroupingInterval.Week:
                    result = value.GetFirstDayOfWeekDate() == intervalDate.GetFirstDayOfWeekDate();
                    break;
                case DataGroupingInterval.Day:
                    result = value.Year == intervalDate.Year && value.Month == intervalDate.Month && value.Day == intervalDate.Day;
                    break;
                case DataGroupingInterval.Hour:
                case DataGroupingInterval.SixHours:
                    result = value.Year == intervalDate.Year && value.Month == intervalDate.Month && value.Day == intervalDate.Day && value.Hour == intervalDate.Hour;
                    break;
                case DataGroupingInterval.Minute:
                case DataGroupingInterval.FiveMinutes:
                case DataGroupingInterval.FifteenMinutes:
                    result = value.Year == intervalDate.Year && value.Month == intervalDate.Month && value.Day == intervalDate.Day && value.Hour == intervalDate.Hour && value.Minute == intervalDate.Minute;
                    break;
                case DataGroupingInterval.Second:
                case DataGroupingInterval.FiveSeconds:
                case DataGroupingInterval.FifteenSeconds:
                    result = value.Year == intervalDate.Year && value.Month == intervalDate.Month && value.Day == intervalDate.Day && value.Hour == intervalDate.Hour && value.Minute == intervalDate.Minute && value.Second == intervalDate.Second;
                    break;
            }
            return result;
        }

        /// <summary>Returns a coordinate for a specified date in the axis</summary>
        /// <param name="value">Date to search for</param>
        /// <returns>An axis coordinate</returns>
        public double GetCoordinateByValue(DateTime value) {
            return GetCoordinateByValue(value, true);
        }

        /// <summary>Returns a coordinate for a specified date in the axis</summary>
        /// <param name="value">Date to search for</param>
        /// <param name="matchExact">Whether to return NaN if specified date is not present in the data source or closest coordinate otherwise</param>
        /// <returns>An axis coordinate</returns>
        public double GetCoordinateByValue(DateTime value, bool matchExact) {
            return GetCoordinateByValue(value, null, matchExact);
        }

        /// <summary>Returns a coordinate for a specified date in the axis</summary>
        /// <param name="value">Date to search for</param>
        /// <param name="index">An index that <paramref name="value"/> corresponds to (if known)</param>
        /// <returns>An axis coordinate</returns>
        public double GetCoordinateByValue(DateTime value, int? index) {
            return GetCoordinateByValue(value, index, true);
        }

        /// <summary>Returns a coordinate for a specified date in the axis</summary>
        /// <param name="value">Date to search for</param>
        /// <param name="index">An index that <paramref name="value"/> corresponds to (if known)</param>
        /// <param name="matchExact">Whether to return NaN if specified date is not present in the data source or closest coordinate otherwise</param>
        /// <returns>An axis coordinate</returns>
        public double GetCoordinateByValue(DateTime value, int? index, bool matchExact) {
            // NaN lets callers such as DrawTicks and AddValues skip a place when the axis is not
            // attached to a chart yet.
            if (Chart == null || Chart.StockChart == null) return double.NaN;
            else if (!Chart.StockChart.IsEquallySpaced) {
                // Time-proportional layout: milliseconds per pixel is the range length divided by
                // the plot width, so a date halfway between StartDate and EndDate on a 600-pixel
                // plot lands at 300.
                var totalLength = EndDate - StartDate;
                var step = totalLength.TotalMilliseconds / Chart.PlotAreaInnerSize.Width;
                return (value - StartDate).TotalMilliseconds / step;
            } else {
                // Equally spaced layout: the plot width is split into VisibleItemsCount - 1 gaps,
                // so 7 visible items on 600 pixels give a step of 100; a single item uses a
                // divisor of 1 to avoid dividing by zero.
                var step = Chart.PlotAreaInnerSize.Width / (VisibleItemsCount > 1 ? (VisibleItemsCount - 1) : 1);

                var mainDataSet = Chart.StockChart.MainDataSet;
                int i;

                if (!index.HasValue) {
                    if (matchExact) {
                        // Exact matching looks the date up in the DateIndices dictionary; a date
                        // not present yields -1 and therefore NaN.
                        i = mainDataSet.AggregateData[Chart.GroupingInterval].DateIndices.ContainsKey(value) ? mainDataSet.AggregateData[Chart.GroupingInterval].DateIndices[value] : -1;
                    } else {
                        // Closest matching takes the first item on or after the date, and if none
                        // exists falls back to the last item before it, so a date beyond the data
                        // snaps to the final item.
                        i = mainDataSet.AggregateData[Chart.GroupingInterval].Items.FindIndex(f => f.Date >= value);
                        if (i == -1) i = mainDataSet.AggregateData[Chart.GroupingInterval].Items.FindLastIndex(f => f.Date < value);
                    }
                } else {
                    // A caller-supplied index skips the lookup entirely and is trusted as the item
                    // position in the grouped list.
                    i = index.Value;
                }

                if (i > -1) {
                    // Positions are relative to the first visible item: with FirstVisibleItemIndex
                    // 10 and step 100, item 12 is at 200, and items before the visible range give
                    // negative coordinates.
                    return (i - FirstVisibleItemIndex) * step;
                }

                return double.NaN;
            }
        }

        

        /// <summary>Returns a value for a specified canvas coordinate in the axis</summary>
        /// <param name="coordinate">An axis coordinate</param>
        /// <returns>A value matching to the specified coordinate</returns>
        public DateTime GetValueByCoordinate(double coordinate) {
            // Inverse of the time-proportional branch of GetCoordinateByValue, except that it
            // scales by the axis Length rather than PlotAreaInnerSize.Width.
            if (!Chart.StockChart.IsEquallySpaced) {
                var totalLength = EndDate - StartDate;
                var step = totalLength.TotalMilliseconds / Length;
                return StartDate.AddMilliseconds(step * coordinate);
            } else {
                // Same slot width as the equally spaced coordinate mapping, but based on Length.
                var step = Length / (VisibleItemsCount - 1);

                var mainDataSet = Chart.StockChart.MainDataSet;

                // Rounds to the nearest slot, then shifts by the first visible index to get a
                // position in the full grouped list.
                int i = (int)Math.Round(coordinate / step);
                i += FirstVisibleItemIndex;
                // Clamped into the list bounds so clicks outside the visible range return the
                // first or last item; with an empty list the clamp yields -1, which falls through
                // to DateTime.MinValue.
                i = Math.Min(Math.Max(0, i), mainDataSet.AggregateData[Chart.GroupingInterval].Items.Count - 1);
                if (i > -1) {
                    return mainDataSet.AggregateData[Chart.GroupingInterval].Items[i].Date;
                } else return DateTime.MinValue;
            }
        }

        /// <summary>Returns a grouped value for a specified canvas coordinate in the axis</summary>
        /// <param name="coordinate">An axis coordinate</param>
        /// <returns>A grouped value matching to the specified coordinate</returns>
        public DateTime GetGroupedValueByCoordinate(double coordinate) {
            // Resolves a coordinate to a date that exists in the grouped data set, preferring the
            // grouped form of the raw date.
            var realValue = GetValueByCoordinate(coordinate);
            // If that grouped date is an actual item, it wins outright; otherwise the nearest
            // existing item on either side is chosen.
            var groupedValue = realValue.GetClosestGroupingDateTime(Chart.GroupingInterval);

            var groupedDs = Chart.StockChart.MainDataSet.AggregateData[Chart.GroupingInterval];
            if (groupedDs.Items.FirstOrDefault(f => f.Date == groupedValue) != null) {
                return groupedValue;
            } else {
                var prev = groupedDs.Items.LastOrDefault(f => f.Date < realValue);
                var next = groupedDs.Items.FirstOrDefault(f => f.Date > realValue);

                if (prev != null && next != null) {
                    // Ties go to the later item because the comparison is strict: a value exactly
                    // between two items returns next.Date.
                    return realValue - prev.Date < next.Date - realValue ? prev.Date : next.Date;
                } else if (prev != null) {
                    return prev.Date;
                } else if (next != null) {
                    return next.Date;
                } else {
                    // Reached only when the grouped list is empty; the unconfirmed grouped date is
                    // returned as is.
                    return groupedValue;
                }
            }
        }

        /// <summary>
        /// Pixel width of one grouping unit, NaN when not attached to a chart.
        /// </summary>
        public double StepWidth {
            get {
                double result = double.NaN;
                if (Chart != null && Chart.StockChart != null) {
                    if (!Chart.StockChart.IsEquallySpaced) {
                        var total = EndDate - StartDate;

                        // Time-proportional case: the range is first expressed as a number of
                        // grouping units. For example, 30 days with Week grouping gives about 4.29
                        // units, and a Length of 600 then yields roughly 140 pixels per unit.
                        switch (Chart.GroupingInterval) {
                            case DataGroupingInterval.Year:
                                // 365.2425 is the mean Gregorian year length in days, so years,
                                // quarters and months are averaged rather than calendar-exact.
                                result = total.TotalDays / 365.2425;
                                break;
                            case DataGroupingInterval.Quarter:
                                result = total.TotalDays / (365.2425 / 4);
                                break;
                            case DataGroupingInterval.Month:
                                result = total.TotalDays / (365.2425 / 12);
                                break;
                            case DataGroupingInterval.Week:
                                result = total.TotalDays / 7;
                                break;
                            case DataGroupingInterval.Day:
                                result = total.TotalDays;
                                break;
                            case DataGroupingInterval.SixHours:
                                result = total.TotalHours / 6;
                                break;
                            case DataGroupingInterval.Hour:
                                result = total.TotalHours;
                                break;
                            case DataGroupingInterval.FifteenMinutes:
                                result = total.TotalMinutes / 15;
                                break;
                            case DataGroupingInterval.FiveMinutes:
                                result = total.TotalMinutes / 5;
                                break;
                            case DataGroupingInterval.Minute:
                                result = total.TotalMinutes;
                                break;
                            case DataGroupingInterval.FifteenSeconds:
                                result = total.TotalSeconds / 15;
                                break;
                            case DataGroupingInterval.FiveSeconds:
                                result = total.TotalSeconds / 5;
                                break;
                            case DataGroupingInterval.Second:
                                result = total.TotalSeconds;
                                break;
                            case DataGroupingInterval.HundredMilliseconds:
                                result = total.TotalMilliseconds / 100;
                                break;
                            case DataGroupingInterval.Raw:
                            default:
                                result = total.TotalMilliseconds;
                                break;
                        }

                        result = Length / result;
                    } else {
                        // Equally spaced case: one unit is one gap between adjacent visible items.
                        result = Length / (VisibleItemsCount - 1);
                    }
                }

                return result;
            }
        }
        #endregion

        #region Grid
        /// <summary>
        /// Bucket size chosen by the last SetUpGridLines run; also drives IsDateInGridInterval.
        /// </summary>
        DataGroupingInterval _gridInterval;
        /// <summary>
        /// Cleared inside SetUpGridLines and set by the date change handlers and
        /// InvalidateEverything.
        /// </summary>
        bool _gridLinePlacesInvalid = true;
        /// <summary>
        /// Reassigned, not just refilled, at the end of SetUpGridLines, so callers should read
        /// GridLinePlaces again rather than keep an old list reference.
        /// </summary>
        List<DateTime> _gridLinePlaces = new List<DateTime>();

        /// <summary>Gets a list of places (dates) at which grid lines must be drawn</summary>
        public List<DateTime> GridLinePlaces {
            // Rebuilds lazily. With unset dates the list is emptied but the stale flag stays set,
            // so it is checked again on the next read.
            get {
                if (_gridLinePlacesInvalid) {
                    if (DatesAreSet) SetUpGridLines();
                    else if (_gridLinePlaces.Count > 0) _gridLinePlaces.Clear();
                }

                return _gridLinePlaces;
            }
        }

        /// <summary>Sets up grid lines between the starting and ending dates</summary>
        /// <remarks>If there is too big number of grid lines, every other line is removed</remarks>
        private void SetUpGridLines() {
            // Marked fresh before the work so a nested read of GridLinePlaces during the build
            // does not start another rebuild.
            _gridLinePlacesInvalid = false;

            _gridLinePlaces.Clear();

            // With no chart or main data set the list stays empty.
            if (Chart != null && Chart.StockChart != null && Chart.StockChart.MainDataSet != null) {
                // start
                _gridLinePlaces.Add(StartDate.GetGroupingDateTime(Chart.GroupingInterval));

                // Each branch below is taken when the range spans more than this many units, so
                // the coarsest unit that fits at least three times is used.
                int divisions = 3;
                var total = EndDate - StartDate;

                var increment = 1;
                DateTime start;

                // Years use 366 days per unit. For a 4000-day range, 4000/366 ≈ 10.9 selects Year;
                // divided by 10 gives 1.09 and by 5 gives 2.19, both too small, while by 2 gives
                // 5.46, so every second year is marked.
                if (total.TotalDays / 366.0 > divisions) {
                    _gridInterval = DataGroupingInterval.Year;
                    increment = 1;
                    if (total.TotalDays / 366.0 / 10 > divisions) increment = 10;
                    else if (total.TotalDays / 366.0 / 5 > divisions) increment = 5;
                    else if (total.TotalDays / 366.0 / 2 > divisions) increment = 2;
                    // Aligns to a multiple of the increment, so with increment 2 an odd start year
                    // rounds down to the previous even year; the loop then adds places strictly
                    // after that anchor and strictly before EndDate.
                    start = new DateTime(StartDate.Year - StartDate.Year % increment, 1, 1);
                    for (var startPlace = start.AddYears(increment); startPlace < EndDate; startPlace = startPlace.AddYears(increment)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalDays / 92.0 > divisions) {
                    _gridInterval = DataGroupingInterval.Quarter;
                    // Snaps to the first month of the quarter: month 5 gives (4/3)*3+1 = 4.
                    start = new DateTime(StartDate.Year, (StartDate.Month - 1) / 3 * 3 + 1, 1);
                    for (var startPlace = start.AddMonths(3); startPlace < EndDate; startPlace = startPlace.AddMonths(3)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalDays / 30.0 > divisions) {
                    _gridInterval = DataGroupingInterval.Month;
                    start = new DateTime(StartDate.Year, StartDate.Month, 1);
                    for (var startPlace = start.AddMonths(1); startPlace < EndDate; startPlace = startPlace.AddMonths(1)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalDays / 7.0 > divisions) {
                    _gridInterval = DataGroupingInterval.Week;
                    start = StartDate.GetFirstDayOfWeekDate();
                    for (var startPlace = start.AddDays(7); startPlace < EndDate; startPlace = startPlace.AddDays(7)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalDays > divisions) {
                    _gridInterval = DataGroupingInterval.Day;
                    start = StartDate.Date;
                    for (var startPlace = start.AddDays(1); startPlace < EndDate; startPlace = startPlace.AddDays(1)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalHours > divisions) {
                    _gridInterval = DataGroupingInterval.Hour;
                    increment = 1;
                    if (total.TotalHours / 12.0 > divisions) increment = 12;
                    else if (total.TotalHours / 6.0 > divisions) increment = 6;
                    else if (total.TotalHours / 3.0 > divisions) increment = 3;
                    // A 50-hour range is not more than three days, so it lands here; 50/12 ≈ 4.2
                    // picks increment 12, and a start at hour 17 aligns to hour 12.
                    start = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour - StartDate.Hour % increment, 0, 0);
                    for (var startPlace = start.AddHours(increment); startPlace < EndDate; startPlace = startPlace.AddHours(increment)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else if (total.TotalMinutes > divisions) {
                    _gridInterval = DataGroupingInterval.Minute;
                    increment = 1;
                    if (total.TotalMinutes / 30.0 > divisions) increment = 30;
                    else if (total.TotalMinutes / 15.0 > divisions) increment = 15;
                    else if (total.TotalMinutes / 10.0 > divisions) increment = 10;
                    else if (total.TotalMinutes / 5.0 > divisions) increment = 5;
                    start = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute - StartDate.Minute % increment, 0);
                    for (var startPlace = start.AddMinutes(increment); startPlace < EndDate; startPlace = startPlace.AddMinutes(increment)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                } else {
                    _gridInterval = DataGroupingInterval.Second;
                    increment = 1;
                    if (total.TotalSeconds / 30.0 > divisions) increment = 30;
                    else if (total.TotalSeconds / 15.0 > divisions) increment = 15;
                    else if (total.TotalSeconds / 10.0 > divisions) increment = 10;
                    else if (total.TotalSeconds / 5.0 > divisions) increment = 5;
                    start = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, StartDate.Second - StartDate.Second % increment);
                    for (var startPlace = start.AddSeconds(increment); startPlace < EndDate; startPlace = startPlace.AddSeconds(increment)) {
                        _gridLinePlaces.Add(startPlace);
                    }
                }

                // Halves the lines until no more than MaximumGridCount gaps remain. Removal runs
                // from the end and stops above index 0, so the start place always survives: 9
                // places with a maximum of 4 lose indices 8, 6, 4 and 2, leaving 5.
                while (_gridLinePlaces.Count - 1 > Chart.StockChart.MaximumGridCount) {
                    // if we have too many lines here, remove every other line
                    for (var i = _gridLinePlaces.Count - 1; i > 0; i -= 2) {
                        _gridLinePlaces.RemoveAt(i);
                    }
                }

                // end
                _gridLinePlaces.Add(EndDate);

                // In equally spaced layout only dates that are items have coordinates, so each
                // place is moved to the next visible item or dropped.
                if (Chart.StockChart.IsEquallySpaced) {
                    // move each place to the closest following visible date, or drop it if there is none
                    var vis = this.VisibleDataItems;
                    // Walking backwards keeps RemoveAt from shifting entries that have not been
                    // checked yet.
                    for (int i = _gridLinePlaces.Count - 1; i >= 0; i--) {
                        if (vis.FirstOrDefault(f => f.Date == _gridLinePlaces[i]) == null) {
                            var closestItem = vis.FirstOrDefault(f => f.Date > _gridLinePlaces[i]);
                            if (closestItem != null) {
                                _gridLinePlaces[i] = closestItem.Date;
                            } else {
                                _gridLinePlaces.RemoveAt(i);
                            }
                        }
                    }
                }

                // The grouped end date is appended after the snapping pass, and Distinct then
                // removes duplicates from snapping, keeping the first occurrence so ascending
                // order is preserved.
                _gridLinePlaces.Add(EndDate.GetGroupingDateTime(Chart.GroupingInterval));
                _gridLinePlaces = _gridLinePlaces.Distinct().ToList();
            }
        }

        /// <summary>
        /// Adds one half-pixel tick per grid place on top of the base ticks; places that map to NaN
        /// or to the left of the axis origin get no tick.
        /// </summary>
        protected override void DrawTicks() {
            base.DrawTicks();

            for (var i = 0; i < GridLinePlaces.Count; i++) {
                var x = GetCoordinateByValue(GridLinePlaces[i]);
                if (!double.IsNaN(x) && x >= 0) {
                    // Ticks point up (negative Y) when values sit inside the plot and down
                    // otherwise, matching the label side.
                    var y2 = ((ValuesInside) ? -1 : 1) * TickLength;

                    Line l = new Line();
                    l.Stroke = Stroke;
                    l.StrokeThickness = 0.5;
                    l.X1 = x;
                    l.Y1 = 0;
                    l.X2 = x;
                    l.Y2 = y2;

                    ContentCanvas.Children.Add(l);
                }
            }
        }

        /// <summary>
        /// Chooses which date format a label uses, judging the grid spacing from the second and
        /// third places. The first and last entries come from the range ends, not the spacing,
        /// hence the minimum of four places. With fewer places the chart's grouping interval is
        /// used.
        /// </summary>
        public DataGroupingInterval GetGridLinePlaceInterval(int index) {
            if (GridLinePlaces.Count > 3) { // you need to have at least 4 dates for the 1st and last not to count as the grid line marker inadvertedly
                DataGroupingInterval correctInterval;
                var timeDiff = GridLinePlaces[2] - GridLinePlaces[1];

                // Spacing maps to a format unit; a quarter spacing of about 90 days reads as Month
                // and a week spacing of 7 days as Day.
                if (timeDiff.TotalDays >= 365.0) correctInterval = DataGroupingInterval.Year;
                else if (timeDiff.TotalDays >= 30.0) correctInterval = DataGroupingInterval.Month;
                else if (timeDiff.TotalDays >= 1.0) correctInterval = DataGroupingInterval.Day;
                else if (timeDiff.TotalHours >= 1.0) correctInterval = DataGroupingInterval.Hour;
                else if (timeDiff.TotalMinutes >= 1.0) correctInterval = DataGroupingInterval.Minute;
                else if (timeDiff.TotalSeconds >= 1.0) correctInterval = DataGroupingInterval.Second;
                else correctInterval = DataGroupingInterval.Raw;

                switch (correctInterval) {
                    case DataGroupingInterval.Year:
                        return DataGroupingInterval.Year;

                    case DataGroupingInterval.Month:
                    case DataGroupingInterval.Day:
                        // Month and day labels switch to the Year format on the first label and
                        // wherever the year changes from the previous place, so the year appears
                        // once per year.
                        if (index == 0 || GridLinePlaces[index].Year != GridLinePlaces[index - 1].Year) return DataGroupingInterval.Year;
                        else return correctInterval;

                    default:
                        // Sub-day labels switch to the Day format on the first label and at each
                        // calendar-day change.
                        if (index == 0 || GridLinePlaces[index].Date != GridLinePlaces[index - 1].Date) return DataGroupingInterval.Day;
                        else return correctInterval;
                }
            } else {
                return Chart.GroupingInterval;
            }
        }
        #endregion

        #region Values
        /// <summary>
        /// Set by AddValues so the newly created labels are positioned once in ArrangeValues.
        /// </summary>
        bool _valuesPositionsInvalid = true;

        /// <summary>
        /// Creates one TextBlock per grid place, optionally skipping the first and/or last,
        /// positioned at the tick end; final offsets are applied later in ArrangeValues.
        /// </summary>
        protected void AddValues() {
            _valuesPositionsInvalid = true;

            if (ValuesEnabled && GridLinePlaces.Count > 0) {
                int count = SkipLastValue ? (GridLinePlaces.Count - 1) : (GridLinePlaces.Count);

                for (int i = SkipFirstValue ? 1 : 0; i < count; i++) {
                    double x = GetCoordinateByValue(GridLinePlaces[i]);
                    if (!double.IsNaN(x)) {
                        int direction = (ValuesInside) ? -1 : 1;
                        double y = direction * TickLength;
                        TextBlock valueTextBlock = new TextBlock();
                        // Padding is a tenth of the font size, e.g. 1.2 for size 12, falling back
                        // to the chart font and then to 1.
                        valueTextBlock.Padding = new Thickness(!double.IsNaN(ValuesFontSize) ? ValuesFontSize / 10.0 : !double.IsNaN(Chart.FontSize) ? Chart.FontSize / 10.0 : 1.0);
                        if (ValuesForeground != null) valueTextBlock.Foreground = ValuesForeground;
                        if (ValuesBackground != null) valueTextBlock.Background = ValuesBackground;
                        if (!double.IsNaN(ValuesFontSize)) valueTextBlock.FontSize = ValuesFontSize;
                        // The format string is picked per label through GetGridLinePlaceInterval,
                        // so neighbouring labels may show different levels of detail.
                        valueTextBlock.Text = GridLinePlaces[i].ToString(Chart.StockChart.DateTimeAxisDateFormats.GetFormat(GetGridLinePlaceInterval(i)));
                        valueTextBlock.TextAlignment = TextAlignment.Center;
                        valueTextBlock.SetValue(Canvas.TopProperty, y);
                        valueTextBlock.SetValue(Canvas.LeftProperty, x);
                        ContentCanvas.Children.Add(valueTextBlock);
                    }
                }
            }
        }

        /// <summary>
        /// MinValue and MaxValue are the property defaults, so either one still in place means the
        /// range has not been given.
        /// </summary>
        public bool DatesAreSet {
            get {
                return StartDate > DateTime.MinValue && EndDate < DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Order matters: labels are created, then measured so DesiredSize is valid, then arranged
        /// using those sizes.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            var s = base.MeasureOverride(constraint);

            if (DatesAreSet) {
                AddValues();

                foreach (UIElement o in ContentCanvas.Children) o.Measure(constraint);

                ArrangeValues();
            }

            return s;
        }

        /// <summary>
        /// Applies size-dependent offsets to every TextBlock on the content canvas, once per
        /// AddValues. It also hides labels that would overlap.
        /// </summary>
        private void ArrangeValues() {
            if (_valuesPositionsInvalid) {
                _valuesPositionsInvalid = false;

                bool valuesInside = ValuesInside;

                double previousRight = double.NegativeInfinity, left;
                foreach (UIElement o in ContentCanvas.Children) {
                    if (o is TextBlock) {
                        TextBlock tb = o as TextBlock;
                        var sz = tb.DesiredSize;

                        #region Y coordinate
                        if (valuesInside) {
                            // Inside labels are lifted by their own height so they sit above the
                            // axis line.
                            tb.SetValue(Canvas.TopProperty, (double)tb.GetValue(Canvas.TopProperty) - sz.Height);
                        }
                        #endregion

                        #region X coordinate
                        if (ValuesRotationAngle != 0) {
                            var angle = ValuesRotationAngle;
                            // Angles beyond ±180 are reduced with the remainder, so 270 becomes 90
                            // and -200 becomes -20.
                            if (Math.Abs(angle) > 180) angle %= 180;

                            tb.RenderTransform = new RotateTransform() { Angle = angle };
                            // When the rotation swings the text away from the axis it pivots on
                            // its left edge; otherwise it is shifted left by its width and pivots
                            // on its right edge, so the text end stays at the tick.
                            if ((angle > 0 && !valuesInside) || (angle < 0 && valuesInside)) {
                                // move transform origin to the left
                                tb.RenderTransformOrigin = new Point(0.0, 0.5);
                            } else {
                                tb.SetValue(Canvas.LeftProperty, (double)tb.GetValue(Canvas.LeftProperty) - sz.Width);

                                // move transform origin to the right
                                tb.RenderTransformOrigin = new Point(1.0, 0.5);
                            }
                        } else {
                            if (!valuesInside) {
                                // Outside labels are centred under their tick.
                                tb.SetValue(Canvas.LeftProperty, (double)tb.GetValue(Canvas.LeftProperty) - sz.Width / 2);
                            } else {
                                left = (double)tb.GetValue(Canvas.LeftProperty);

                                // Inside labels start at the tick and extend right, so one that
                                // would run past the axis end is hidden.
                                if (left + sz.Width >= Length) tb.Visibility = Visibility.Collapsed;

                                tb.SetValue(Canvas.TopProperty, (double)tb.GetValue(Canvas.TopProperty) + TickLength);
                            }

                            left = (double)tb.GetValue(Canvas.LeftProperty);

                            // Overlap check in canvas child order: a label is kept only if it
                            // starts at least 10% of its width past the previous kept label's
                            // right edge. With a previous right edge at 100 and a width of 50 it
                            // needs a left of 105 or more. Rotated labels skip this check.
                            if (left < previousRight + sz.Width * .1) {
                                tb.Visibility = Visibility.Collapsed;
                            } else {
                                previousRight = left + sz.Width;
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion
    }
}
