using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Primitives;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// Draws the in-view items of its data set at the chart's grouping as a line, columns,
    /// candlesticks or OHLC bars, on a canvas rebuilt on every measure pass and clipped to the
    /// graph's size (the plot area).
    /// </summary>
    public class Graph : ContentControl
    {
        private const double MarkerSize = 7;

        /// <summary>
        /// The colours of graphs without a Brush, by their index in the chart's Graphs.
        /// </summary>
        private static readonly Brush[] _palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.DarkOrchid, Brushes.Goldenrod, Brushes.Teal, Brushes.Crimson, Brushes.SlateGray };

        private DataSet _dataSet;
        private ObservableCollection<EventBullet> _eventBullets = new ObservableCollection<EventBullet>();
        private Dictionary<EventDataItem, EventBullet> _dataSetEventBullets = new Dictionary<EventDataItem, EventBullet>();

        public Graph()
        {
            ContentCanvas = new Canvas();
            Content = ContentCanvas;
        }

        private Canvas ContentCanvas { get; set; }

        public Chart Chart { get; internal set; }

        /// <summary>
        /// True for the graphs that the chart builds for the comparison data sets.
        /// </summary>
        public bool IsCompareGraph { get; set; }

        /// <summary>
        /// The data set shown; without one, the main data set of the chart's StockChart.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public DataSet DataSet
        {
            get
            {
                if (_dataSet != null)
                    return _dataSet;
                return Chart != null && Chart.StockChart != null ? Chart.StockChart.MainDataSet : null;
            }
            set
            {
                _dataSet = value;
                ElementInvalidator.Invalidate(this, InvalidationType.Measure | InvalidationType.Arrange | InvalidationType.Visual);
            }
        }

        [System.ComponentModel.Category("Data")]
        public GraphType GraphType
        {
            get { return (GraphType)GetValue(GraphTypeProperty); }
            set { SetValue(GraphTypeProperty, value); }
        }

        [System.ComponentModel.Category("Data")]
        public DataItemField DataField
        {
            get { return (DataItemField)GetValue(DataFieldProperty); }
            set { SetValue(DataFieldProperty, value); }
        }

        /// <summary>
        /// The field that the comparison graphs built from this graph show; without one, DataField.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public DataItemField? ComparisonDataField
        {
            get { return (DataItemField?)GetValue(ComparisonDataFieldProperty); }
            set { SetValue(ComparisonDataFieldProperty, value); }
        }

        [System.ComponentModel.Category("Data")]
        public PeriodValue PeriodValue
        {
            get { return (PeriodValue)GetValue(PeriodValueProperty); }
            set { SetValue(PeriodValueProperty, value); }
        }

        [System.ComponentModel.Category("Data")]
        public GraphValueAxis ValueAxis
        {
            get { return (GraphValueAxis)GetValue(ValueAxisProperty); }
            set { SetValue(ValueAxisProperty, value); }
        }

        [System.ComponentModel.Category("Appearance")]
        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        [System.ComponentModel.Category("Appearance")]
        public DoubleCollection DashArray
        {
            get { return (DoubleCollection)GetValue(DashArrayProperty); }
            set { SetValue(DashArrayProperty, value); }
        }

        [System.ComponentModel.Category("Appearance")]
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendValueLabelText
        {
            get { return (string)GetValue(LegendValueLabelTextProperty); }
            set { SetValue(LegendValueLabelTextProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendOpenLabelText
        {
            get { return (string)GetValue(LegendOpenLabelTextProperty); }
            set { SetValue(LegendOpenLabelTextProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendHighLabelText
        {
            get { return (string)GetValue(LegendHighLabelTextProperty); }
            set { SetValue(LegendHighLabelTextProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendLowLabelText
        {
            get { return (string)GetValue(LegendLowLabelTextProperty); }
            set { SetValue(LegendLowLabelTextProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendCloseLabelText
        {
            get { return (string)GetValue(LegendCloseLabelTextProperty); }
            set { SetValue(LegendCloseLabelTextProperty, value); }
        }

        [System.ComponentModel.Category("Legend")]
        public string LegendValueFormatString
        {
            get { return (string)GetValue(LegendValueFormatStringProperty); }
            set { SetValue(LegendValueFormatStringProperty, value); }
        }

        /// <summary>
        /// The figures the legend shows while the cursor is on a date.
        /// </summary>
        [System.ComponentModel.Category("Legend")]
        public LegendItemType LegendItemType
        {
            get { return (LegendItemType)GetValue(LegendItemTypeProperty); }
            set { SetValue(LegendItemTypeProperty, value); }
        }

        /// <summary>
        /// The figures the legend shows for the visible period while the cursor is off the plot.
        /// </summary>
        [System.ComponentModel.Category("Legend")]
        public LegendItemType LegendPeriodItemType
        {
            get { return (LegendItemType)GetValue(LegendPeriodItemTypeProperty); }
            set { SetValue(LegendPeriodItemTypeProperty, value); }
        }

        [System.ComponentModel.Category("Event bullets")]
        public bool ShowDataSetEvents
        {
            get { return (bool)GetValue(ShowDataSetEventsProperty); }
            set { SetValue(ShowDataSetEventsProperty, value); }
        }

        /// <summary>
        /// The graph's own event bullets.
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public ObservableCollection<EventBullet> EventBullets
        {
            get { return _eventBullets; }
        }

        /// <summary>
        /// The date under the chart's cursor, bound by the chart; null when the cursor is off the plot.
        /// </summary>
        public DateTime? CurrentDateTime
        {
            get { return (DateTime?)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        /// <summary>
        /// The brush of its line, columns or candles: Brush when set, else the palette colour of
        /// the graph's place in its chart's Graphs, so that comparison graphs differ.
        /// </summary>
        public Brush CalculatedBrush
        {
            get
            {
                if (Brush != null)
                    return Brush;
                int index = Chart != null ? Math.Max(0, Chart.Graphs.IndexOf(this)) : 0;
                return _palette[index % _palette.Length];
            }
        }

        /// <summary>
        /// One event bullet per event of the data set, the same objects on every read; none while
        /// ShowDataSetEvents is off.
        /// </summary>
        public IEnumerable<EventBullet> DataSetEventBullets
        {
            get
            {
                var bullets = new List<EventBullet>();
                if (ShowDataSetEvents && DataSet != null)
                {
                    foreach (EventDataItem item in DataSet.Events)
                    {
                        EventBullet bullet;
                        if (!_dataSetEventBullets.TryGetValue(item, out bullet))
                        {
                            bullet = new EventBullet() { DataItem = item };
                            _dataSetEventBullets.Add(item, bullet);
                        }
                        bullets.Add(bullet);
                    }
                }
                return bullets;
            }
        }

        /// <summary>
        /// The graph's value (DataField, PeriodValue) at the grouped date; NaN when it has no item
        /// there.
        /// </summary>
        public double GetValueAtDate(DateTime date)
        {
            AggregateDataSet data = GroupedData;
            int index;
            if (data != null && data.DateIndices.TryGetValue(date.GetGroupingDateTime(Chart.GroupingInterval), out index))
                return data.Items[index].GetValue(DataField, PeriodValue);
            return double.NaN;
        }

        /// <summary>
        /// With the chart's RecalculateValues on, the percent change of the value from the base
        /// value (the first item in view, the first item when RecalculateFromStart, or the item at
        /// RecalculateFromDateTime); NaN when the base is 0 or missing. Otherwise the value.
        /// </summary>
        public double AdjustValue(double value)
        {
            if (Chart == null || !Chart.RecalculateValues)
                return value;
            double baseValue = GetBaseValue();
            return baseValue == 0 || double.IsNaN(baseValue) ? double.NaN : value / baseValue * 100 - 100;
        }

        public void InvalidateEverything()
        {
            ElementInvalidator.Invalidate(this, InvalidationType.Measure | InvalidationType.Visual);
        }

        /// <summary>
        /// The area under the plotted line down to its axis' zero line (held inside the plot),
        /// computed on each call; the next graph of a stacked axis cuts it out of its own fill.
        /// Null when nothing is plotted.
        /// </summary>
        internal PathGeometry GetGraphFillVisual()
        {
            List<KeyValuePair<DateTime, Point>> points = GetLinePoints();
            return points.Count > 0 ? CreateArea(points, Chart.GetGraphStartPoint(this).Y) : null;
        }

        /// <summary>
        /// The in-view items of the data set at the chart's grouping, from the bucket that holds
        /// startDate to endDate; none while the data set, the grouping or the dates are missing.
        /// </summary>
        internal List<AggregateDataItem> GetVisibleItems(DateTime startDate, DateTime endDate)
        {
            AggregateDataSet data = GroupedData;
            if (data == null || !Chart.DatesAreSet)
                return new List<AggregateDataItem>();
            DateTime start = startDate.GetGroupingDateTime(Chart.GroupingInterval);
            return data.Items.Where(f => f.Date >= start && f.Date <= endDate).ToList();
        }

        /// <summary>
        /// The data set grouped at the chart's interval; null without one (a comparison data set
        /// coarser than the grouping has none).
        /// </summary>
        private AggregateDataSet GroupedData
        {
            get
            {
                AggregateDataSet data = null;
                if (Chart != null && Chart.StockChart != null && DataSet != null)
                    DataSet.AggregateData.TryGetValue(Chart.GroupingInterval, out data);
                return data;
            }
        }

        /// <summary>
        /// The value that AdjustValue takes as 0 %: the first item's when RecalculateFromStart,
        /// else the item's at RecalculateFromDateTime, else the first in-view item's.
        /// </summary>
        private double GetBaseValue()
        {
            AggregateDataSet data = GroupedData;
            if (data == null)
                return double.NaN;
            if (!Chart.RecalculateFromStart && Chart.RecalculateFromDateTime.HasValue)
                return GetValueAtDate(Chart.RecalculateFromDateTime.Value);

            AggregateDataItem item = null;
            if (Chart.RecalculateFromStart)
                item = data.Items.FirstOrDefault();
            else if (Chart.DatesAreSet)
            {
                // The first item from the grouped start date, if it is not past the end date.
                DateTime start = Chart.StartDate.GetGroupingDateTime(Chart.GroupingInterval);
                item = data.Items.FirstOrDefault(f => f.Date >= start && f.Date <= Chart.EndDate);
            }
            return item != null ? item.GetValue(DataField, PeriodValue) : double.NaN;
        }

        /// <summary>
        /// The plotted point of the item's field; NaN coordinates when it has none.
        /// </summary>
        private Point GetPoint(AggregateDataItem item, DataItemField field)
        {
            return Chart.GetValueCoordinates(this, item.Date, AdjustValue(item.GetValue(field, PeriodValue)));
        }

        private static bool IsValid(Point point)
        {
            return !double.IsNaN(point.X) && !double.IsNaN(point.Y);
        }

        /// <summary>
        /// The plotted points of DataField for the in-view items, with their dates; none until
        /// the chart, its axes and its main data set are set up.
        /// </summary>
        private List<KeyValuePair<DateTime, Point>> GetLinePoints()
        {
            var points = new List<KeyValuePair<DateTime, Point>>();
            if (IsReady)
            {
                foreach (AggregateDataItem item in GetVisibleItems(Chart.StartDate, Chart.EndDate))
                {
                    Point point = GetPoint(item, DataField);
                    if (IsValid(point))
                        points.Add(new KeyValuePair<DateTime, Point>(item.Date, point));
                }
            }
            return points;
        }

        private bool IsReady
        {
            get
            {
                return Chart != null && Chart.StockChart != null && Chart.StockChart.MainDataSet != null && Chart.ChartCanvas != null && Chart.DateTimeAxis != null
                    && (ValueAxis == GraphValueAxis.Left ? Chart.LeftValueAxis : Chart.RightValueAxis) != null;
            }
        }

        /// <summary>
        /// A closed area from the points down to a horizontal line and back.
        /// </summary>
        private static PathGeometry CreateArea(List<KeyValuePair<DateTime, Point>> points, double baseline)
        {
            return CreateArea(points, points.Select(f => new Point(f.Value.X, baseline)).ToList());
        }

        /// <summary>
        /// A closed area from the top points to the bottom points taken backwards.
        /// </summary>
        private static PathGeometry CreateArea(List<KeyValuePair<DateTime, Point>> top, List<Point> bottom)
        {
            var segment = new PolyLineSegment();
            for (int i = 1; i < top.Count; i++)
                segment.Points.Add(top[i].Value);
            for (int i = bottom.Count - 1; i >= 0; i--)
                segment.Points.Add(bottom[i]);
            var figure = new PathFigure() { StartPoint = top[0].Value, IsClosed = true };
            figure.Segments.Add(segment);
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// Chart.ColumnWidth, held finite: a single visible item makes the step infinite.
        /// </summary>
        private double ColumnWidth
        {
            get
            {
                double width = Chart.ColumnWidth;
                return width > 0 && !double.IsInfinity(width) ? width : 1;
            }
        }

        /// <summary>
        /// Rebuilds the shapes of the graph on every measure pass.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            ContentCanvas.Children.Clear();
            if (!double.IsNaN(Width) && !double.IsNaN(Height))
                Clip = new RectangleGeometry(new Rect(0, 0, Width, Height));

            if (IsReady)
            {
                switch (GraphType)
                {
                    case GraphType.Column:
                        DrawColumns();
                        break;
                    case GraphType.Candlestick:
                    case GraphType.Ohlc:
                        DrawCandles();
                        break;
                    default:
                        DrawLine();
                        break;
                }
                DrawMarker();
            }
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// A polyline through the points; on a stacked axis also the band between it and the
        /// graph below, filled half-transparent.
        /// </summary>
        private void DrawLine()
        {
            List<KeyValuePair<DateTime, Point>> points = GetLinePoints();
            if (points.Count == 0)
                return;

            if (Chart.IsGraphStacked(this))
            {
                PathGeometry previous = Chart.GetPreviousGraphFillVisual(this);
                Geometry area = previous != null
                    ? Geometry.Combine(CreateArea(points, Chart.GetGraphStartPoint(this).Y), previous, GeometryCombineMode.Exclude, null)
                    : CreateArea(points, points.Select(f => new Point(f.Value.X, Chart.GetPreviousGraphValueYCoordinate(this, f.Key))).ToList());
                Brush fill = CalculatedBrush.Clone();
                fill.Opacity = 0.5;
                ContentCanvas.Children.Add(new Path() { Data = area, Fill = fill });
            }

            var line = new Polyline()
            {
                Points = new PointCollection(points.Select(f => f.Value)),
                Stroke = CalculatedBrush,
                StrokeThickness = LineThickness,
                StrokeLineJoin = PenLineJoin.Round
            };
            if (DashArray != null)
                line.StrokeDashArray = DashArray.Clone();
            ContentCanvas.Children.Add(line);
        }

        /// <summary>
        /// A column per point, ColumnWidth wide and centred on it, from the top of the graph below
        /// on a stacked axis, else from the axis' zero line.
        /// </summary>
        private void DrawColumns()
        {
            var columns = new GeometryGroup();
            double halfWidth = ColumnWidth / 2;
            bool stacked = Chart.IsGraphStacked(this);
            double baseline = Chart.GetGraphStartPoint(this).Y;
            foreach (KeyValuePair<DateTime, Point> point in GetLinePoints())
            {
                double bottom = stacked ? Chart.GetPreviousGraphValueYCoordinate(this, point.Key) : baseline;
                if (!double.IsNaN(bottom))
                    columns.Children.Add(new RectangleGeometry(new Rect(new Point(point.Value.X - halfWidth, bottom), new Point(point.Value.X + halfWidth, point.Value.Y))));
            }
            ContentCanvas.Children.Add(new Path() { Data = columns, Fill = CalculatedBrush });
        }

        /// <summary>
        /// Candlestick: a body from Open to Close, filled when the price fell and hollow when it
        /// rose, and a wick from Low to High outside the body. Ohlc: a Low–High line with the Open
        /// tick to the left and the Close tick to the right.
        /// </summary>
        private void DrawCandles()
        {
            var filled = new GeometryGroup();
            var stroked = new GeometryGroup();
            double halfWidth = ColumnWidth / 2;
            foreach (AggregateDataItem item in GetVisibleItems(Chart.StartDate, Chart.EndDate))
            {
                Point open = GetPoint(item, DataItemField.Open);
                Point high = GetPoint(item, DataItemField.High);
                Point low = GetPoint(item, DataItemField.Low);
                Point close = GetPoint(item, DataItemField.Close);
                if (!IsValid(open) || !IsValid(high) || !IsValid(low) || !IsValid(close))
                    continue;

                double x = open.X;
                if (GraphType == GraphType.Ohlc)
                {
                    stroked.Children.Add(new LineGeometry(high, low));
                    stroked.Children.Add(new LineGeometry(new Point(x - halfWidth, open.Y), open));
                    stroked.Children.Add(new LineGeometry(close, new Point(x + halfWidth, close.Y)));
                }
                else
                {
                    // Y grows downwards: the body's top is the smaller Y, and a close below the
                    // open (a fall) has the larger one.
                    double top = Math.Min(open.Y, close.Y);
                    double bottom = Math.Max(open.Y, close.Y);
                    stroked.Children.Add(new LineGeometry(high, new Point(x, top)));
                    stroked.Children.Add(new LineGeometry(new Point(x, bottom), low));
                    var body = new RectangleGeometry(new Rect(new Point(x - halfWidth, top), new Point(x + halfWidth, bottom)));
                    if (close.Y > open.Y)
                        filled.Children.Add(body);
                    else
                        stroked.Children.Add(body);
                }
            }
            ContentCanvas.Children.Add(new Path() { Data = filled, Fill = CalculatedBrush, Stroke = CalculatedBrush, StrokeThickness = LineThickness });
            ContentCanvas.Children.Add(new Path() { Data = stroked, Stroke = CalculatedBrush, StrokeThickness = LineThickness });
        }

        /// <summary>
        /// A small dot at the graph's point on CurrentDateTime.
        /// </summary>
        private void DrawMarker()
        {
            if (!CurrentDateTime.HasValue)
                return;
            DateTime date = CurrentDateTime.Value;
            Point point = Chart.GetValueCoordinates(this, date, AdjustValue(GetValueAtDate(date)));
            if (IsValid(point))
            {
                var marker = new Ellipse() { Width = MarkerSize, Height = MarkerSize, Fill = CalculatedBrush, Stroke = Brushes.White, StrokeThickness = 1 };
                marker.SetValue(Canvas.LeftProperty, point.X - MarkerSize / 2);
                marker.SetValue(Canvas.TopProperty, point.Y - MarkerSize / 2);
                ContentCanvas.Children.Add(marker);
            }
        }

        #region Dependency Property Definitions
        public static readonly DependencyProperty GraphTypeProperty = DependencyProperty.Register("GraphType", typeof(GraphType), typeof(Graph), new PropertyMetadata(GraphType.Line, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty DataFieldProperty = DependencyProperty.Register("DataField", typeof(DataItemField), typeof(Graph), new PropertyMetadata(DataItemField.Value, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ComparisonDataFieldProperty = DependencyProperty.Register("ComparisonDataField", typeof(DataItemField?), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty PeriodValueProperty = DependencyProperty.Register("PeriodValue", typeof(PeriodValue), typeof(Graph), new PropertyMetadata(PeriodValue.Last, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValueAxisProperty = DependencyProperty.Register("ValueAxis", typeof(GraphValueAxis), typeof(Graph), new PropertyMetadata(GraphValueAxis.Left, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(Graph), new PropertyMetadata(1.0, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty DashArrayProperty = DependencyProperty.Register("DashArray", typeof(DoubleCollection), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendValueLabelTextProperty = DependencyProperty.Register("LegendValueLabelText", typeof(string), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendOpenLabelTextProperty = DependencyProperty.Register("LegendOpenLabelText", typeof(string), typeof(Graph), new PropertyMetadata("Open:", ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendHighLabelTextProperty = DependencyProperty.Register("LegendHighLabelText", typeof(string), typeof(Graph), new PropertyMetadata("High:", ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendLowLabelTextProperty = DependencyProperty.Register("LegendLowLabelText", typeof(string), typeof(Graph), new PropertyMetadata("Low:", ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendCloseLabelTextProperty = DependencyProperty.Register("LegendCloseLabelText", typeof(string), typeof(Graph), new PropertyMetadata("Close:", ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendValueFormatStringProperty = DependencyProperty.Register("LegendValueFormatString", typeof(string), typeof(Graph), new PropertyMetadata("0.##", ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendItemTypeProperty = DependencyProperty.Register("LegendItemType", typeof(LegendItemType), typeof(Graph), new PropertyMetadata(LegendItemType.Value, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty LegendPeriodItemTypeProperty = DependencyProperty.Register("LegendPeriodItemType", typeof(LegendItemType), typeof(Graph), new PropertyMetadata(LegendItemType.Value, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ShowDataSetEventsProperty = DependencyProperty.Register("ShowDataSetEvents", typeof(bool), typeof(Graph), new PropertyMetadata(true, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Null means the cursor is off the plot.
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register("CurrentDateTime", typeof(DateTime?), typeof(Graph), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        #endregion
    }
}
