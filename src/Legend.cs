using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// Shows an entry per visible graph of its chart: a swatch of the graph's brush, its title and
    /// its figures, either at the date under the cursor or over the visible period.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsPanel", Type = typeof(Panel))]
    public class Legend : Control
    {
        public static readonly DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register("CurrentDateTime", typeof(DateTime?), typeof(Legend), new PropertyMetadata(null, CurrentDateTimeProperty_Changed));

        private Chart _chart;
        private Panel _itemsPanel;

        public Legend()
        {
            DefaultStyleKey = typeof(Legend);
        }

        /// <summary>
        /// The chart whose graphs are listed; a change of its Graphs rebuilds the entries, so the
        /// comparison graphs appear and go with their data sets.
        /// </summary>
        public Chart Chart
        {
            get { return _chart; }
            internal set
            {
                if (_chart != null)
                    _chart.Graphs.CollectionChanged -= Graphs_CollectionChanged;
                _chart = value;
                if (_chart != null)
                    _chart.Graphs.CollectionChanged += Graphs_CollectionChanged;
                UpdateStateIndicators();
            }
        }

        /// <summary>
        /// The date under the chart's cursor; null shows the figures of the visible period.
        /// </summary>
        public DateTime? CurrentDateTime
        {
            get { return (DateTime?)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        private static void CurrentDateTimeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Legend)d).UpdateStateIndicators();
        }

        private void Graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateStateIndicators();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _itemsPanel = (Panel)TreeHelper.TemplateFindName("PART_ItemsPanel", this);
            UpdateStateIndicators();
        }

        /// <summary>
        /// Rebuilds the entries with their figures; the chart calls it when its dates change.
        /// </summary>
        public void UpdateStateIndicators()
        {
            if (_itemsPanel == null)
                return;

            _itemsPanel.Children.Clear();
            if (Chart == null)
                return;

            foreach (var graph in Chart.Graphs)
            {
                if (graph.Visibility != Visibility.Visible)
                    continue;

                StackPanel entry = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 12, 0) };
                entry.Children.Add(new Rectangle() { Width = 10, Height = 10, Fill = graph.CalculatedBrush, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
                entry.Children.Add(new TextBlock() { Text = graph.IsCompareGraph && graph.DataSet != null ? graph.DataSet.Title : graph.Title, Margin = new Thickness(0, 0, 6, 0) });
                entry.Children.Add(new TextBlock() { Text = string.Join("  ", GetFigures(graph)) });
                _itemsPanel.Children.Add(entry);
            }
        }

        /// <summary>
        /// The graph's figures, each after its label text: at CurrentDateTime by LegendItemType,
        /// otherwise over the visible period by LegendPeriodItemType. None without data.
        /// </summary>
        private List<string> GetFigures(Graph graph)
        {
            var figures = new List<string>();
            AggregateDataSet data;
            if (Chart.StockChart == null || !Chart.DatesAreSet || graph.DataSet == null || !graph.DataSet.AggregateData.TryGetValue(Chart.GroupingInterval, out data))
                return figures;

            // The period starts at the bucket that holds StartDate, the first item the date axis
            // shows.
            DateTime start = Chart.StartDate.GetGroupingDateTime(Chart.GroupingInterval);
            DateTime end = Chart.EndDate;
            LegendItemType type = graph.LegendPeriodItemType;
            AggregateDataItem item;
            if (CurrentDateTime.HasValue)
            {
                int index;
                if (!data.DateIndices.TryGetValue(CurrentDateTime.Value, out index))
                    return figures;
                item = data.Items[index];
                end = CurrentDateTime.Value;
                type = graph.LegendItemType;
            }
            else
            {
                item = data.GetAggregateDataForPeriod(start, end);
            }

            switch (type)
            {
                case LegendItemType.Value:
                    if (item != null)
                        AddFigure(figures, graph, graph.LegendValueLabelText, item.GetValue(graph.DataField, graph.PeriodValue), false);
                    break;
                case LegendItemType.OpenHighLowClose:
                    if (item != null)
                    {
                        AddFigure(figures, graph, graph.LegendOpenLabelText, item.Open, false);
                        AddFigure(figures, graph, graph.LegendHighLabelText, item.High, false);
                        AddFigure(figures, graph, graph.LegendLowLabelText, item.Low, false);
                        AddFigure(figures, graph, graph.LegendCloseLabelText, item.Close, false);
                    }
                    break;
                case LegendItemType.Change:
                    AddFigure(figures, graph, graph.LegendValueLabelText, data.GetPeriodValueChange(graph.DataField, graph.PeriodValue, start, end), false);
                    break;
                case LegendItemType.PercentChange:
                    AddFigure(figures, graph, graph.LegendValueLabelText, data.GetPeriodPercentChange(graph.DataField, graph.PeriodValue, start, end), true);
                    break;
            }
            return figures;
        }

        /// <summary>
        /// Adds "label value" in the graph's format, with "%" for a percent; a NaN value adds
        /// nothing.
        /// </summary>
        private static void AddFigure(List<string> figures, Graph graph, string label, double value, bool isPercent)
        {
            if (double.IsNaN(value))
                return;
            string text = value.ToString(graph.LegendValueFormatString) + (isPercent ? "%" : "");
            figures.Add(string.IsNullOrEmpty(label) ? text : label + " " + text);
        }
    }
}
