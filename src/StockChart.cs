using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Primitives;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// The control that a window puts up: it shows its Charts over the period from StartDate to
    /// EndDate of the main data set, grouped as the period needs, with a period selector, a data
    /// set selector and a scroller.
    /// </summary>
    [TemplatePart(Name = "PART_ChartGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_Scroller", Type = typeof(Scroller))]
    [ContentProperty("Charts")]
    public class StockChart : Control
    {
        /// <summary>
        /// The coarser intervals are taken until the visible period holds at most this many items.
        /// </summary>
        private const int MaximumVisibleItemCount = 150;

        /// <summary>
        /// The share of the period that one notch of the mouse wheel zooms in or out.
        /// </summary>
        private const double WheelZoomShare = 0.1;

        private ObservableCollection<DataSet> _dataSets = new ObservableCollection<DataSet>();
        private ObservableCollection<Chart> _charts = new ObservableCollection<Chart>();
        private ObservableCollection<DataSet> _comparisonDataSets = new ObservableCollection<DataSet>();
        internal ObservableCollection<DataSetWrapper> _mainSelectorDataSets = new ObservableCollection<DataSetWrapper>();
        internal ObservableCollection<DataSetWrapper> _comparisonSelectorDataSets = new ObservableCollection<DataSetWrapper>();
        private DateFormatCollection _dateTimeAxisDateFormats = new DateFormatCollection();
        private DataGroupingInterval _currentGroupingInterval = DataGroupingInterval.Raw;
        private bool _isDateChangeInProgress;
        private bool _isDraggingInProgress;
        private Grid _chartGrid;
        private Scroller _scroller;

        public StockChart()
        {
            DefaultStyleKey = typeof(StockChart);
            _dataSets.CollectionChanged += new NotifyCollectionChangedEventHandler(_dataSets_CollectionChanged);
            _charts.CollectionChanged += new NotifyCollectionChangedEventHandler(_charts_CollectionChanged);
            _comparisonDataSets.CollectionChanged += new NotifyCollectionChangedEventHandler(_comparisonDataSets_CollectionChanged);

            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Year, Format = "yyyy" });
            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Month, Format = "MMM" });
            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Day, Format = "d MMM" });
            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Hour, Format = "HH:mm" });
            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Minute, Format = "HH:mm" });
            _dateTimeAxisDateFormats.Add(new DateFormat() { GroupingInterval = DataGroupingInterval.Second, Format = "HH:mm:ss" });

            PeriodSelector = new PeriodSelector();
            DataSetSelector = new DataSetSelector();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _chartGrid = (Grid)TreeHelper.TemplateFindName("PART_ChartGrid", this);
            _scroller = (Scroller)TreeHelper.TemplateFindName("PART_Scroller", this);
            if (_scroller != null)
                _scroller.StockChart = this;
            SetupChartGrid();
        }

        #region Data sets

        /// <summary>
        /// All data sets that can be picked as the main data set or compared with it.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public ObservableCollection<DataSet> DataSets
        {
            get { return _dataSets; }
        }

        /// <summary>
        /// The data sets compared with the main data set; the main data set is never among them.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public ObservableCollection<DataSet> ComparisonDataSets
        {
            get { return _comparisonDataSets; }
        }

        /// <summary>
        /// The data set that the charts show; the first of DataSets unless another is set.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public DataSet MainDataSet
        {
            get { return (DataSet)GetValue(MainDataSetProperty); }
            set { SetValue(MainDataSetProperty, value); }
        }

        /// <summary>
        /// Only the wrappers of the data sets added or removed change, so the main data set box
        /// keeps its selection; a reset wraps them all anew. A main data set that was removed
        /// gives way to the first that remains.
        /// </summary>
        void _dataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _mainSelectorDataSets.Clear();
                foreach (var dataSet in DataSets)
                    _mainSelectorDataSets.Add(new DataSetWrapper(this, dataSet));
            }
            if (e.OldItems != null)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                    _mainSelectorDataSets.RemoveAt(e.OldStartingIndex);
            }
            if (e.NewItems != null)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    _mainSelectorDataSets.Insert(e.NewStartingIndex + i, new DataSetWrapper(this, (DataSet)e.NewItems[i]));
            }

            bool mainDataSetRemoved = MainDataSet != null && !DataSets.Contains(MainDataSet) && (e.Action == NotifyCollectionChangedAction.Reset || e.OldItems != null && e.OldItems.Contains(MainDataSet));
            if (MainDataSet == null && DataSets.Count > 0 || mainDataSetRemoved)
                MainDataSet = DataSets.FirstOrDefault();
            else
                SetComparisonSelectorDataSets();
        }

        private void SetComparisonSelectorDataSets()
        {
            _comparisonSelectorDataSets.Clear();
            foreach (var dataSet in DataSets.Where(f => f != MainDataSet))
                _comparisonSelectorDataSets.Add(new DataSetWrapper(this, dataSet));
        }

        private static void MainDataSetProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StockChart stockChart = (StockChart)d;
            if (e.OldValue != null)
                ((DataSet)e.OldValue).PropertyChanged -= stockChart.MainDataSet_PropertyChanged;
            if (e.NewValue != null)
                ((DataSet)e.NewValue).PropertyChanged += stockChart.MainDataSet_PropertyChanged;

            // The grouping is found first: the comparison graphs rebuilt below read the new data
            // set at it.
            stockChart.OnMainDataChanged();
            stockChart.ComparisonDataSets.Remove((DataSet)e.NewValue);
            stockChart.SetComparisonSelectorDataSets();
            foreach (var chart in stockChart.Charts)
                chart.SetValue(Chart.MainDataSetProperty, e.NewValue);
        }

        void MainDataSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AggregateData")
                OnMainDataChanged();
        }

        /// <summary>
        /// Takes the main data set's whole range while the dates are unset, finds the grouping
        /// anew and refreshes the charts and the scroller.
        /// </summary>
        private void OnMainDataChanged()
        {
            if (MainDataSet != null && (StartDate == DateTime.MinValue || EndDate == DateTime.MaxValue))
            {
                AggregateDataSet raw = MainDataSet.AggregateData[DataGroupingInterval.Raw];
                IsDateChangeInProgress = true;
                StartDate = raw.StartDate;
                EndDate = raw.EndDate;
                IsDateChangeInProgress = false;
            }
            _currentGroupingInterval = GetGroupingInterval();
            RefreshCharts();
            if (_scroller != null)
                _scroller.SetRange();
        }

        #endregion

        #region Charts

        /// <summary>
        /// The charts, shown one under another.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public ObservableCollection<Chart> Charts
        {
            get { return _charts; }
        }

        void _charts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Chart chart in e.OldItems)
                    BindingOperations.ClearAllBindings(chart);
            }
            if (e.NewItems != null)
            {
                foreach (Chart chart in e.NewItems)
                {
                    chart.StockChart = this;
                    chart._showUnregisteredLabel = true;
                    chart.SetValue(Chart.MainDataSetProperty, MainDataSet);
                    chart.SetBinding(Chart.StartDateProperty, new Binding("StartDate") { Source = this, Mode = BindingMode.TwoWay });
                    chart.SetBinding(Chart.EndDateProperty, new Binding("EndDate") { Source = this, Mode = BindingMode.TwoWay });
                    chart.IsInComparisonMode = ComparisonDataSets.Count > 0;
                }
            }
            SetupChartGrid();
        }

        /// <summary>
        /// Lays the visible charts out one under another, a grid row each, sized by its GridHeight.
        /// </summary>
        public void SetupChartGrid()
        {
            if (_chartGrid == null)
                return;

            _chartGrid.Children.Clear();
            _chartGrid.RowDefinitions.Clear();
            foreach (var chart in Charts.Where(f => f.Visibility == Visibility.Visible))
            {
                _chartGrid.RowDefinitions.Add(new RowDefinition() { Height = chart.GridHeight });
                Grid.SetRow(chart, _chartGrid.RowDefinitions.Count - 1);
                _chartGrid.Children.Add(chart);
            }
        }

        /// <summary>
        /// Redraws the charts and their legends' figures after the data or the grouping changed.
        /// </summary>
        private void RefreshCharts()
        {
            foreach (var chart in Charts)
            {
                chart.Refresh();
                chart.UpdateLegend();
            }
        }

        void _comparisonDataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool isInComparisonMode = ComparisonDataSets.Count > 0;
            foreach (var chart in Charts)
            {
                // A change of the mode rebuilds the comparison graphs by itself.
                if (chart.IsInComparisonMode == isInComparisonMode)
                    chart.ProcessComparisonGraphs();
                else
                    chart.IsInComparisonMode = isInComparisonMode;
            }
        }

        /// <summary>
        /// The period selector shown above the charts; a default one unless another is set.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public PeriodSelector PeriodSelector
        {
            get { return (PeriodSelector)GetValue(PeriodSelectorProperty); }
            set { SetValue(PeriodSelectorProperty, value); }
        }

        private static void PeriodSelectorProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((PeriodSelector)e.NewValue).StockChart = (StockChart)d;
        }

        [System.ComponentModel.Category("Behavior")]
        public DataSetSelector DataSetSelector
        {
            get { return (DataSetSelector)GetValue(DataSetSelectorProperty); }
            set { SetValue(DataSetSelectorProperty, value); }
        }

        private static void DataSetSelectorProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((DataSetSelector)e.NewValue).StockChart = (StockChart)d;
        }

        #endregion

        #region Period and grouping

        [System.ComponentModel.Category("Data")]
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        [System.ComponentModel.Category("Data")]
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        private static void DateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StockChart)d).UpdateGroupingInterval();
        }

        /// <summary>
        /// True while both dates are being changed as one; the grouping is held until it is false
        /// again.
        /// </summary>
        public bool IsDateChangeInProgress
        {
            get { return _isDateChangeInProgress; }
            set
            {
                _isDateChangeInProgress = value;
                UpdateGroupingInterval();
            }
        }

        /// <summary>
        /// True while the user drags the period; the grouping is held until it is false again.
        /// </summary>
        public bool IsDraggingInProgress
        {
            get { return _isDraggingInProgress; }
            set
            {
                _isDraggingInProgress = value;
                UpdateGroupingInterval();
            }
        }

        /// <summary>
        /// The interval that the charts group the main data set by for the current period.
        /// </summary>
        public DataGroupingInterval CurrentGroupingInterval
        {
            get { return _currentGroupingInterval; }
        }

        private void UpdateGroupingInterval()
        {
            if (IsDateChangeInProgress || IsDraggingInProgress)
                return;

            DataGroupingInterval interval = GetGroupingInterval();
            if (interval != _currentGroupingInterval)
            {
                _currentGroupingInterval = interval;
                RefreshCharts();
            }
        }

        /// <summary>
        /// The finest interval, not finer than the data's precision, that shows at most
        /// MaximumVisibleItemCount items over the period; the coarsest when none does.
        /// </summary>
        private DataGroupingInterval GetGroupingInterval()
        {
            if (MainDataSet == null || MainDataSet.AggregateData[DataGroupingInterval.Raw].Items.Count == 0)
                return DataGroupingInterval.Raw;

            var intervals = MainDataSet.AggregateData.Keys.Where(f => f >= MainDataSet.DataPrecision).OrderBy(f => f).ToList();
            foreach (var interval in intervals)
            {
                if (MainDataSet.AggregateData[interval].GetVisiblItemCount(StartDate, EndDate) <= MaximumVisibleItemCount)
                    return interval;
            }
            return intervals.Last();
        }

        /// <summary>
        /// Zooms the period in (Delta above 0) or out about its middle, by WheelZoomShare a notch,
        /// within the main data set's range.
        /// </summary>
        public void MouseWheelOperations(MouseWheelEventArgs e)
        {
            if (MainDataSet == null || StartDate == DateTime.MinValue || EndDate == DateTime.MaxValue)
                return;

            AggregateDataSet raw = MainDataSet.AggregateData[DataGroupingInterval.Raw];
            long ticks = (long)((EndDate - StartDate).Ticks * Math.Pow(1 - WheelZoomShare, e.Delta / 120.0));
            DateTime start = StartDate.AddTicks((EndDate - StartDate).Ticks / 2 - ticks / 2);
            DateTime end = start.AddTicks(ticks);

            IsDateChangeInProgress = true;
            StartDate = start < raw.StartDate ? raw.StartDate : start;
            EndDate = end > raw.EndDate ? raw.EndDate : end;
            IsDateChangeInProgress = false;
            e.Handled = true;
        }

        #endregion

        #region Appearance

        /// <summary>
        /// Whether the items are equally spaced on the date axis, whatever the time between them.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public bool IsEquallySpaced
        {
            get { return (bool)GetValue(IsEquallySpacedProperty); }
            set { SetValue(IsEquallySpacedProperty, value); }
        }

        /// <summary>
        /// The most grid lines that the date axis draws.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public int MaximumGridCount
        {
            get { return (int)GetValue(MaximumGridCountProperty); }
            set { SetValue(MaximumGridCountProperty, value); }
        }

        /// <summary>
        /// The formats of the date axis labels, by the interval of the grid lines.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public DateFormatCollection DateTimeAxisDateFormats
        {
            get { return _dateTimeAxisDateFormats; }
        }

        [System.ComponentModel.Category("Balloon")]
        public Brush BalloonBackground
        {
            get { return (Brush)GetValue(BalloonBackgroundProperty); }
            set { SetValue(BalloonBackgroundProperty, value); }
        }

        [System.ComponentModel.Category("Balloon")]
        public Brush BalloonBorderBrush
        {
            get { return (Brush)GetValue(BalloonBorderBrushProperty); }
            set { SetValue(BalloonBorderBrushProperty, value); }
        }

        [System.ComponentModel.Category("Balloon")]
        public Thickness BalloonBorderThickness
        {
            get { return (Thickness)GetValue(BalloonBorderThicknessProperty); }
            set { SetValue(BalloonBorderThicknessProperty, value); }
        }

        [System.ComponentModel.Category("Balloon")]
        public CornerRadius BalloonCornerRadius
        {
            get { return (CornerRadius)GetValue(BalloonCornerRadiusProperty); }
            set { SetValue(BalloonCornerRadiusProperty, value); }
        }

        [System.ComponentModel.Category("Balloon")]
        public Brush BalloonForeground
        {
            get { return (Brush)GetValue(BalloonForegroundProperty); }
            set { SetValue(BalloonForegroundProperty, value); }
        }

        /// <summary>
        /// NaN leaves the balloon's own font size.
        /// </summary>
        [System.ComponentModel.Category("Balloon")]
        public double BalloonFontSize
        {
            get { return (double)GetValue(BalloonFontSizeProperty); }
            set { SetValue(BalloonFontSizeProperty, value); }
        }

        /// <summary>
        /// The charts draw with these properties, so a change redraws them.
        /// </summary>
        private static void ChartsProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StockChart stockChart = (StockChart)d;
            stockChart.RefreshCharts();
            if (stockChart._scroller != null)
                stockChart._scroller.SetRange();
        }

        #endregion

        #region Dependency Property Definitions
        public static readonly DependencyProperty MainDataSetProperty = DependencyProperty.Register("MainDataSet", typeof(DataSet), typeof(StockChart), new PropertyMetadata(null, MainDataSetProperty_Changed));

        public static readonly DependencyProperty PeriodSelectorProperty = DependencyProperty.Register("PeriodSelector", typeof(PeriodSelector), typeof(StockChart), new PropertyMetadata(null, PeriodSelectorProperty_Changed));

        public static readonly DependencyProperty DataSetSelectorProperty = DependencyProperty.Register("DataSetSelector", typeof(DataSetSelector), typeof(StockChart), new PropertyMetadata(null, DataSetSelectorProperty_Changed));

        /// <summary>
        /// MinValue is the "not set" marker, as on Chart.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(StockChart), new PropertyMetadata(DateTime.MinValue, DateProperty_Changed));

        /// <summary>
        /// MaxValue is the "not set" marker, as on Chart.
        /// </summary>
        public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register("EndDate", typeof(DateTime), typeof(StockChart), new PropertyMetadata(DateTime.MaxValue, DateProperty_Changed));

        public static readonly DependencyProperty IsEquallySpacedProperty = DependencyProperty.Register("IsEquallySpaced", typeof(bool), typeof(StockChart), new PropertyMetadata(true, ChartsProperty_Changed));

        public static readonly DependencyProperty MaximumGridCountProperty = DependencyProperty.Register("MaximumGridCount", typeof(int), typeof(StockChart), new PropertyMetadata(10, ChartsProperty_Changed));

        public static readonly DependencyProperty BalloonBackgroundProperty = DependencyProperty.Register("BalloonBackground", typeof(Brush), typeof(StockChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 255, 225)), ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty BalloonBorderBrushProperty = DependencyProperty.Register("BalloonBorderBrush", typeof(Brush), typeof(StockChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 128, 128, 128)), ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty BalloonBorderThicknessProperty = DependencyProperty.Register("BalloonBorderThickness", typeof(Thickness), typeof(StockChart), new PropertyMetadata(new Thickness(1), ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty BalloonCornerRadiusProperty = DependencyProperty.Register("BalloonCornerRadius", typeof(CornerRadius), typeof(StockChart), new PropertyMetadata(new CornerRadius(5), ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty BalloonForegroundProperty = DependencyProperty.Register("BalloonForeground", typeof(Brush), typeof(StockChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty BalloonFontSizeProperty = DependencyProperty.Register("BalloonFontSize", typeof(double), typeof(StockChart), new PropertyMetadata(double.NaN, ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));
        #endregion
    }
}
