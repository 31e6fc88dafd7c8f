using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Vertical axis of the graphs on one side of the chart: its range covers their in-view values
    /// as plotted (recalculated and stacked), widened to round steps, and it draws a tick and a
    /// label at every grid value.
    /// </summary>
    public class ValueAxis : Axis
    {
        public static readonly DependencyProperty AxisTypeProperty = DependencyProperty.Register("AxisType", typeof(ValueAxisType), typeof(ValueAxis), new PropertyMetadata(ValueAxisType.Linear, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Decimals of the labels: those of the grid step.
        /// </summary>
        private int _decimals;

        public ValueAxis()
        {
            Graphs = new List<Graph>();
            CalculatedMaximum = 1;
            GridValues = new List<double>();
        }

        public ValueAxisType AxisType
        {
            get { return (ValueAxisType)GetValue(AxisTypeProperty); }
            set { SetValue(AxisTypeProperty, value); }
        }

        /// <summary>
        /// The graphs of the axis, in the chart's order, which is also their stacking order.
        /// </summary>
        public List<Graph> Graphs { get; set; }

        public double CalculatedMinimum { get; private set; }

        /// <summary>
        /// Starts at 1 so that the range is never empty.
        /// </summary>
        public double CalculatedMaximum { get; private set; }

        /// <summary>
        /// The values of the grid lines and labels, from CalculatedMinimum to CalculatedMaximum.
        /// </summary>
        internal List<double> GridValues { get; private set; }

        /// <summary>
        /// Sets the range to the in-view values of the visible graphs as plotted (High and Low for
        /// candlesticks and OHLC bars), widened to a step of 1, 2 or 5 × 10^n that gives about
        /// countHint steps, and fills GridValues. Without values the range is 0 to 1, and a single
        /// value is widened by a tenth of itself.
        /// </summary>
        public void SetMinMax(DateTime startDate, DateTime endDate, int countHint)
        {
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            foreach (Graph graph in Graphs.Where(f => f.Visibility == Visibility.Visible))
            {
                DataItemField[] fields = graph.GraphType == GraphType.Candlestick || graph.GraphType == GraphType.Ohlc ? new[] { DataItemField.High, DataItemField.Low } : new[] { graph.DataField };
                foreach (AggregateDataItem item in graph.GetVisibleItems(startDate, endDate))
                {
                    foreach (DataItemField field in fields)
                    {
                        double value = GetPlottedValue(graph, item.Date, graph.AdjustValue(item.GetValue(field, graph.PeriodValue)));
                        if (!double.IsNaN(value) && !double.IsInfinity(value))
                        {
                            min = Math.Min(min, value);
                            max = Math.Max(max, value);
                        }
                    }
                }
            }

            if (min > max)
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                double margin = min == 0 ? 1 : Math.Abs(min) / 10;
                min -= margin;
                max += margin;
            }

            double roughStep = (max - min) / Math.Max(1, countHint);
            double exponent = Math.Floor(Math.Log10(roughStep));
            double fraction = roughStep / Math.Pow(10, exponent);
            double factor = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10;
            if (factor == 10)
            {
                factor = 1;
                exponent++;
            }
            double step = factor * Math.Pow(10, exponent);
            _decimals = (int)Math.Max(0, -exponent);

            // Grid values are whole multiples of the step, so 0 stays exactly 0.
            long first = (long)Math.Floor(min / step);
            long last = (long)Math.Ceiling(max / step);
            CalculatedMinimum = first * step;
            CalculatedMaximum = last * step;
            GridValues.Clear();
            for (long i = first; i <= last; i++)
                GridValues.Add(i * step);
        }

        /// <summary>
        /// Length at CalculatedMinimum, 0 at CalculatedMaximum.
        /// </summary>
        public double GetCoordinateByValue(double value)
        {
            return Length - (value - CalculatedMinimum) / (CalculatedMaximum - CalculatedMinimum) * Length;
        }

        /// <summary>
        /// The coordinate of 0, held inside the range: where columns start and stacks rest.
        /// </summary>
        public double StartPointCoordinate
        {
            get { return GetCoordinateByValue(Math.Min(Math.Max(0, CalculatedMinimum), CalculatedMaximum)); }
        }

        /// <summary>
        /// On a stacked axis, the value plus the values at that date of the visible graphs before
        /// the graph on the axis (a missing value counts as 0); on a linear axis the value.
        /// </summary>
        public double AdjustValue(Graph graph, DateTime date, double value)
        {
            if (AxisType == ValueAxisType.Linear)
                return value;
            foreach (Graph below in Graphs.TakeWhile(f => f != graph))
                value += GetStackValue(below, date);
            return value;
        }

        /// <summary>
        /// The stacked value (AdjustValue) as a percent of the total of all visible graphs of the
        /// axis at that date; 0 when that total is 0.
        /// </summary>
        public double GetStacked100PercentValue(Graph graph, DateTime date, double value)
        {
            double stacked = AdjustValue(graph, date, value);
            if (double.IsNaN(stacked))
                return stacked;
            double total = Graphs.Sum(f => GetStackValue(f, date));
            return total == 0 ? 0 : stacked / total * 100;
        }

        /// <summary>
        /// The graph's share of a stack at the date: its recalculated value, 0 when it is hidden
        /// or has none.
        /// </summary>
        private static double GetStackValue(Graph graph, DateTime date)
        {
            if (graph.Visibility != Visibility.Visible)
                return 0;
            double value = graph.AdjustValue(graph.GetValueAtDate(date));
            return double.IsNaN(value) ? 0 : value;
        }

        /// <summary>
        /// The value as the axis plots it: stacked on a Stacked axis, as a stack percent on a
        /// Stacked100Percent axis.
        /// </summary>
        private double GetPlottedValue(Graph graph, DateTime date, double value)
        {
            switch (AxisType)
            {
                case ValueAxisType.Stacked:
                    return AdjustValue(graph, date, value);
                case ValueAxisType.Stacked100Percent:
                    return GetStacked100PercentValue(graph, date, value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// A tick at every grid value and its label beside it: outside the plot (left of a left
        /// axis, right of a right one) or, with ValuesInside, inside it.
        /// </summary>
        protected override void DrawTicks()
        {
            base.DrawTicks();

            // -1 draws towards the left of the axis line, 1 towards the right.
            int direction = (Location == AxisLocation.Left) == ValuesInside ? 1 : -1;
            for (int i = 0; i < GridValues.Count; i++)
            {
                double y = GetCoordinateByValue(GridValues[i]);
                ContentCanvas.Children.Add(new Line() { Stroke = Stroke, StrokeThickness = 0.5, Y1 = y, X2 = direction * TickLength, Y2 = y });

                if (!ValuesEnabled || (i == 0 && SkipFirstValue) || (i == GridValues.Count - 1 && SkipLastValue))
                    continue;

                TextBlock label = new TextBlock() { Text = GridValues[i].ToString("N" + _decimals) };
                label.Padding = new Thickness(!double.IsNaN(ValuesFontSize) ? ValuesFontSize / 10.0 : Chart != null && !double.IsNaN(Chart.FontSize) ? Chart.FontSize / 10.0 : 1.0);
                if (ValuesForeground != null) label.Foreground = ValuesForeground;
                if (ValuesBackground != null) label.Background = ValuesBackground;
                if (!double.IsNaN(ValuesFontSize)) label.FontSize = ValuesFontSize;
                // Measured once on the canvas, so that it has the chart's inherited font.
                ContentCanvas.Children.Add(label);
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size size = TextBlockHelper.GetDesiredSize(label);
                label.SetValue(Canvas.LeftProperty, direction < 0 ? -TickLength - size.Width : TickLength);
                label.SetValue(Canvas.TopProperty, y - size.Height / 2);
            }
        }
    }
}
