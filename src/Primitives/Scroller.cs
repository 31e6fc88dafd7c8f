using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Shows the main data set's whole range in a small chart, with a thumb over the period that
    /// the StockChart shows; dragging the thumb or its ends changes that period.
    /// </summary>
    [TemplatePart(Name = "PART_ChartHost", Type = typeof(Border))]
    [TemplatePart(Name = "PART_ThumbCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public class Scroller : Control
    {
        private Graph _graph;
        private Thumb _thumb;

        public Scroller()
        {
            DefaultStyleKey = typeof(Scroller);
        }

        /// <summary>
        /// The owning StockChart; it is set before the template is applied.
        /// </summary>
        public StockChart StockChart { get; internal set; }

        /// <summary>
        /// The chart of the whole range, built when the template is applied.
        /// </summary>
        public Chart Chart { get; internal set; }

        /// <summary>
        /// The chart is built and hosted before the thumb's dates are bound, because the thumb
        /// arranges them against the chart's dates. Its plot fills the host, so the thumb canvas
        /// over it shares the date axis' coordinates.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _graph = new Graph() { GraphType = GraphType.Line, ShowDataSetEvents = false };
            Chart = new Chart()
            {
                StockChart = StockChart,
                _showUnregisteredLabel = true,
                IsDataGroupingEnabled = false,
                PlotAreaMargin = new Thickness(0),
                Legend = new Legend() { IsEnabled = false }
            };
            Chart.Graphs.Add(_graph);
            ((Border)TreeHelper.TemplateFindName("PART_ChartHost", this)).Child = Chart;

            Canvas thumbCanvas = (Canvas)TreeHelper.TemplateFindName("PART_ThumbCanvas", this);
            thumbCanvas.SizeChanged += new SizeChangedEventHandler(thumbCanvas_SizeChanged);

            _thumb = (Thumb)TreeHelper.TemplateFindName("PART_Thumb", this);
            _thumb.Scroller = this;
            _thumb.SetBinding(Thumb.SelectedStartDateProperty, new Binding("StartDate") { Source = StockChart, Mode = BindingMode.TwoWay });
            _thumb.SetBinding(Thumb.SelectedEndDateProperty, new Binding("EndDate") { Source = StockChart, Mode = BindingMode.TwoWay });

            SetRange();
        }

        private void thumbCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _thumb.Height = e.NewSize.Height;
            _thumb.ArrangeDates();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _thumb.ThumbsVisibility = Visibility.Visible;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _thumb.ThumbsVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True once the chart has a date axis and the range of some data.
        /// </summary>
        private bool HasRange
        {
            get { return Chart != null && Chart.DateTimeAxis != null && Chart.DatesAreSet; }
        }

        /// <summary>
        /// The date at a coordinate of the thumb canvas; DateTime.MinValue while there is no range.
        /// </summary>
        public DateTime GetValueByCoordinate(double coordinate)
        {
            return HasRange ? Chart.DateTimeAxis.GetValueByCoordinate(coordinate) : DateTime.MinValue;
        }

        /// <summary>
        /// The coordinate of a date on the thumb canvas, taken from the nearest data date; NaN
        /// while there is no range.
        /// </summary>
        public double GetCoordinateByValue(DateTime value)
        {
            return HasRange ? Chart.DateTimeAxis.GetCoordinateByValue(value, false) : double.NaN;
        }

        public void StartDragging()
        {
            StockChart.IsDraggingInProgress = true;
        }

        public void EndDragging()
        {
            StockChart.IsDraggingInProgress = false;
        }

        /// <summary>
        /// Shows the main data set's whole raw range (the dates stay unset without data) with the
        /// field of the first chart's first graph, and moves the thumb onto it.
        /// </summary>
        internal void SetRange()
        {
            if (Chart == null)
                return;

            DataSet dataSet = StockChart.MainDataSet;
            Chart.SetValue(Chart.MainDataSetProperty, dataSet);
            if (dataSet != null && dataSet.AggregateData[DataGroupingInterval.Raw].Items.Count > 0)
            {
                AggregateDataSet raw = dataSet.AggregateData[DataGroupingInterval.Raw];
                Chart.StartDate = raw.StartDate;
                Chart.EndDate = raw.EndDate;
            }
            else
            {
                Chart.ClearValue(Chart.StartDateProperty);
                Chart.ClearValue(Chart.EndDateProperty);
            }

            _graph.DataField = StockChart.Charts.Count > 0 && StockChart.Charts[0].Graphs.Count > 0 ? StockChart.Charts[0].Graphs[0].DataField : DataItemField.Value;
            Chart.Refresh();
            _thumb.ArrangeDates();
        }
    }
}
