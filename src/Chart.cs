/*
 * Hosts one pane of a stock chart as a WPF control. It builds a canvas from its template and
 * stacks onto it a plot area, value and date grids, left and right value axes, a date axis, graphs
 * and event bullets, and it puts a legend into the main panel. Setup runs in OnApplyTemplate and
 * again in MeasureOverride for as long as _chartSetupInvalid is set, which lasts until a canvas
 * exists and both dates have left their defaults. After that, each measure pass resizes every part
 * to PlotAreaInnerSize, recomputes the value-axis ranges for the StartDate–EndDate window and
 * places the event bullets again. Dragging on the canvas slides both dates by the same span,
 * clamped to the main data set's raw range, and hovering sets CurrentDateTime, which graphs and
 * the legend receive through bindings. The owning StockChart must be assigned before the mouse,
 * wheel and grouping members are used, because they dereference it without a check.
 */
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Primitives;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using AlvaTro.Windows.Stock.Util;
using System.Windows.Media;
using System.Windows.Markup;
using System.Linq;
using System.Windows.Documents;
using System.Security;
using System.Diagnostics;

namespace AlvaTro.Windows.Stock
{
    [TemplatePart(Name = "PART_ChartCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_MainPanel", Type = typeof(Panel))]
    [ContentProperty("Graphs")]
    public class Chart : Control
    {
        #region Non-dependency properties

        /// <summary>
        /// Back-reference to the owning chart, settable only inside the assembly. GroupingInterval,
        /// MainGraphs, the mouse handlers, OnMouseWheel and ProcessComparisonGraphs all read it
        /// without a null check.
        /// </summary>
        public StockChart StockChart { get; internal set; }

        /// <summary>
        /// Template part found by SetCanvas. It stays null until the template is applied, so the
        /// members that touch it either check for null or run only after setup.
        /// </summary>
        private Canvas _chartCanvas;
        private Panel _mainPanel;
        /// <summary>
        /// Pointer X, plus the 18-pixel shift, at mouse-down or at the last drag step that changed
        /// the dates. The next drag offset is measured from it.
        /// </summary>
        private double _prevPosition;
        /// <summary>
        /// Recreated by each SetUpPlotArea call. AdjustParts dereferences it, so AdjustParts runs
        /// only after SetupChart has succeeded, which MeasureOverride's flag check ensures.
        /// </summary>
        private PlotArea _plotArea;

        /// <summary>
        /// When true, SetCanvas adds the link label and SetupChart adds it again after clearing the
        /// canvas, since the clear also removes it.
        /// </summary>
        internal bool _showUnregisteredLabel = false;

        public Chart()
        {
            // Makes the control pick up its default style and template keyed by this type.
            DefaultStyleKey = typeof(Chart);
            // Both collection handlers are attached here, before any template exists, so items
            // declared in XAML are processed as they arrive. Graphs added this early are bound now
            // and put on the canvas later by SetUpPlotArea.
            _graphs.CollectionChanged += new NotifyCollectionChangedEventHandler(_graphs_CollectionChanged);
            _eventBullets.CollectionChanged += new NotifyCollectionChangedEventHandler(_eventBullets_CollectionChanged);
        }

        /// <summary>
        /// Adds a text label holding one hyperlink to the top-left corner of the canvas. It returns
        /// without effect when no canvas exists yet. The z-index of 32766 keeps the label above the
        /// axes at 25000, the bullets at 1100 and the graphs.
        /// </summary>
        private void AddUnregisterredLabel()
        {
            if (ChartCanvas == null)
            {
                return;
            }
            
            TextBlock label = new TextBlock();
            Hyperlink link = new Hyperlink(new Run("chart by chartvendor.example"));
            link.NavigateUri = new Uri("http://wpf.chartvendor.example/?lbs");
            
            link.TargetName = "_blank";
            label.Inlines.Add(link);
            link.FontFamily = SystemFonts.MessageFontFamily;
            link.FontSize = 11;
            link.Foreground = Brushes.Black;
            link.TextDecorations = null;
            // The brush is cloned because the shared Brushes.White instance is frozen, and setting
            // Opacity on it would throw.
            label.Background = Brushes.White.Clone();
            label.Background.Opacity = 0.3;
            label.Padding = new Thickness(3);
            label.Margin = new Thickness(2);
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.VerticalAlignment = VerticalAlignment.Top;
            

            // Demands the full-trust permission set. If the demand throws SecurityException, the
            // click handler is not attached; the link is still shown, and its hover underline
            // still works through the handlers added below.
            try
            {
                new NamedPermissionSet("FullTrust").Demand();
                link.Click += new RoutedEventHandler(link_Click);
            }
            catch (SecurityException)
            {
                //no permission to link page
            }
            link.MouseEnter += new System.Windows.Input.MouseEventHandler(link_MouseEnter);
            link.MouseLeave += new System.Windows.Input.MouseEventHandler(link_MouseLeave);
            Panel.SetZIndex(label, 32766);

            label.SetValue(Grid.ColumnProperty, 0);
            label.SetValue(Grid.RowProperty, 0);
            label.SetValue(Grid.ColumnSpanProperty, 3);
            label.SetValue(Grid.RowSpanProperty, 3);
            ChartCanvas.Children.Add(label);
        }

        /// <summary>
        /// Repeats the full-trust demand and then opens the link's absolute URI through the shell,
        /// so the system's default handler for that scheme receives it. A failed demand is
        /// swallowed and nothing opens.
        /// </summary>
        void link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new NamedPermissionSet("FullTrust").Demand();
                Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (SecurityException)
            {
                //no permission to link page
            }
        }

        /// <summary>
        /// Hover feedback: leaving removes the underline and entering adds it, starting from the
        /// none set at creation.
        /// </summary>
        void link_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Hyperlink).TextDecorations = null;
        }

        void link_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Hyperlink).TextDecorations = System.Windows.TextDecorations.Underline;
        }

        #region Graphs
        /// <summary>
        /// Backing list for Graphs. Every add, remove, replace or clear goes through
        /// _graphs_CollectionChanged, which keeps bindings and canvas children in step with the
        /// list.
        /// </summary>
        private ObservableCollection<Graph> _graphs = new ObservableCollection<Graph>();

        /// <summary>
        /// Data
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public ObservableCollection<Graph> Graphs //for xaml usage
        {
            get
            {
                return _graphs;
            }
        }

        /// <summary>
        /// A Reset, as raised by Clear, carries no item lists, so every Graph child is taken off
        /// the canvas instead. A Replace carries both lists, so the new items are wired up before
        /// the old ones are unwired.
        /// </summary>
        void _graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveAllGraphs();
            }
            else
            {
                if (e.NewItems != null)
                {
                    foreach (var o in e.NewItems)
                    {
                        var graph = (Graph)o;
                        // Each added graph gets the chart back-reference and a binding of its
                        // CurrentDateTime to this chart's CurrentDateTime, so the hover position
                        // reaches every graph.
                        graph.Chart = this;
                        Binding cursorBinding = new Binding();
                        cursorBinding.Source = this;
                        cursorBinding.Path = new System.Windows.PropertyPath(CurrentDateTimeProperty);
                        graph.SetBinding(Graph.CurrentDateTimeProperty, cursorBinding);
                        // Has no effect on the canvas before the template is applied;
                        // SetUpPlotArea adds the graph later.
                        AddGraphToCanvas(graph);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (var o in e.OldItems)
                    {
                        var graph = (Graph)o;
                        // Clears every binding on the graph, not only the hover binding set when
                        // it was added.
                        BindingOperations.ClearAllBindings(graph);

                        RemoveGraphFromCanvas(graph);

                    }
                }
            }
        }

        #endregion
        #endregion


        #region Grid

        /// <summary>
        /// Data
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public GridLength GridHeight
        {
            get { return (GridLength)GetValue(GridHeightProperty); }
            set { SetValue(GridHeightProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public Thickness PlotAreaMargin
        {
            get { return (Thickness)GetValue(PlotAreaMarginProperty); }
            set { SetValue(PlotAreaMarginProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public Size PlotAreaInnerSize
        {
            get
            {
                // The canvas's parent must be a Border, or the cast throws, and the template must
                // already be applied, or ChartCanvas is null. The border thickness on each side is
                // taken off the Border's actual size: a 400×300 border with thickness 1 on every
                // side gives 398×298.
                Border parent = (Border)ChartCanvas.Parent;
                if (parent.ActualWidth > 0 && parent.ActualHeight > 0)
                {
                    return new Size(parent.ActualWidth - parent.BorderThickness.Left - parent.BorderThickness.Right, parent.ActualHeight - parent.BorderThickness.Top - parent.BorderThickness.Bottom);
                }
                else
                {
                    // Before the first layout the actual size is zero, so a 100×100 fallback is
                    // returned. Parts sized during that phase are resized on a later measure pass.
                    return new Size(100, 100);
                }
            }

        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public Brush PlotAreaBackground
        {
            get { return (Brush)GetValue(PlotAreaBackgroundProperty); }
            set { SetValue(PlotAreaBackgroundProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public Brush PlotAreaBorderBrush
        {
            get { return (Brush)GetValue(PlotAreaBorderBrushProperty); }
            set { SetValue(PlotAreaBorderBrushProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public double PlotAreaBorderThickness
        {
            get { return (double)GetValue(PlotAreaBorderThicknessProperty); }
            set { SetValue(PlotAreaBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public DateTimeAxis DateTimeAxis
        {
            get
            {
                return (DateTimeAxis)GetValue(DateTimeAxisProperty);
            }
            set
            {
                SetValue(DateTimeAxisProperty, value);
            }
        }
        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public ValueAxis LeftValueAxis
        {
            get
            {
                return (ValueAxis)GetValue(LeftValueAxisProperty);

            }
            set
            {
                SetValue(LeftValueAxisProperty, value);
            }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public ValueGrid LeftValueAxisGrid
        {
            get
            {
                return (ValueGrid)GetValue(LeftValueAxisGridProperty);

            }
            set
            {
                SetValue(LeftValueAxisGridProperty, value);
            }
        }
        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public ValueAxis RightValueAxis
        {
            get
            {
                return (ValueAxis)GetValue(RightValueAxisProperty);

            }
            set
            {
                SetValue(RightValueAxisProperty, value);
            }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public ValueGrid RightValueAxisGrid
        {
            get
            {
                return (ValueGrid)GetValue(RightValueAxisGridProperty);

            }
            set
            {
                SetValue(RightValueAxisGridProperty, value);
            }
        }

        /// <summary>
        /// Grid
        /// </summary>
        [System.ComponentModel.Category("Grid")]
        public DateTimeAxisGrid DateTimeAxisGrid
        {
            get
            {
                return (DateTimeAxisGrid)GetValue(DateTimeAxisGridProperty);

            }
            set
            {
                SetValue(DateTimeAxisGridProperty, value);
            }
        }
        #endregion

        #region MainDataSet and Graphs

        /// <summary>
        /// Read-only wrapper; the value can only arrive through the dependency property, for
        /// example from a binding.
        /// </summary>
        public DataSet MainDataSet
        {
            get { return (DataSet)GetValue(MainDataSetProperty); }
        }

        /// <summary>
        /// The chart is set up again on its next measure, which clears the canvas of the old data
        /// set's event bullets and adds the new one's.
        /// </summary>
        private static void MainDataSetProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Chart)d)._chartSetupInvalid = true;
            // Requests measure and arrange, so MeasureOverride sees the flag set above and runs
            // SetupParts again.
            ElementInvalidator.Invalidate(d as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange);
        }

        /// <summary>
        /// Returns a snapshot list, not a live query, so ProcessComparisonGraphs can remove these
        /// graphs from Graphs while it iterates over the result.
        /// </summary>
        public List<Graph> CompareGraphs
        {
            get
            {
                return Graphs.Where(f => f.IsCompareGraph).ToList();
            }
        }

        /// <summary>
        /// Main graphs are those that are not comparison graphs and whose DataSet is the very
        /// instance held as the owning chart's MainDataSet. The result is a snapshot, so comparison
        /// graphs added while iterating over it are not visited.
        /// </summary>
        public List<Graph> MainGraphs
        {
            get
            {
                return Graphs.Where(f => !f.IsCompareGraph && f.DataSet == StockChart.MainDataSet).ToList();
            }
        }

        #endregion

        #region Arrangement and Measurement

        public Canvas ChartCanvas
        {
            get { return _chartCanvas; }
        }

        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        /// <summary>
        /// The order matters: SetCanvas fills _mainPanel and _chartCanvas, AddLegend needs the
        /// panel, and SetupParts needs the canvas.
        /// </summary>
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();
            SetCanvas();
            AddLegend();
            SetupParts();
        }

        /// <summary>
        /// Looks up both named template parts. The casts throw if the parts are missing or have
        /// other types. Mouse handlers go on the canvas, and a size handler goes on the canvas's
        /// Border parent, so resizing the plot frame triggers a new measure.
        /// </summary>
        private void SetCanvas()
        {
            _mainPanel = (Panel)AlvaTro.Windows.Stock.Util.TreeHelper.TemplateFindName("PART_MainPanel", this);
            _chartCanvas = (Canvas)Util.TreeHelper.TemplateFindName("PART_ChartCanvas", this);
            _chartCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(_chartCanvas_MouseDown);
            _chartCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(_chartCanvas_MouseUp);
            _chartCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(_chartCanvas_MouseMove);
            _chartCanvas.MouseLeave += new System.Windows.Input.MouseEventHandler(_chartCanvas_MouseLeave);

            ((Border)_chartCanvas.Parent).SizeChanged += new SizeChangedEventHandler(Chart_SizeChanged);

            if (_showUnregisteredLabel)
                AddUnregisterredLabel();
        }

        /// <summary>
        /// Invalidates measure so MeasureOverride resizes every part to the new PlotAreaInnerSize.
        /// </summary>
        void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        /// <summary>
        /// Picks a scroll cursor by comparing the visible window with the data range at the current
        /// grouping: ScrollWE when data lies beyond both ends, ScrollE when data lies only before
        /// StartDate, ScrollW when data lies only after EndDate, and Arrow otherwise. It does
        /// nothing until the owning chart and its main data set exist.
        /// </summary>
        private void SetMouseCursor(Point position)
        {
            if (StockChart != null && StockChart.MainDataSet != null)
            {
                AggregateDataSet zoomedData = StockChart.MainDataSet.AggregateData[GroupingInterval];

                if (zoomedData.StartDate < StartDate && zoomedData.EndDate > EndDate)
                    _chartCanvas.Cursor = Cursors.ScrollWE;
                else if (zoomedData.StartDate < StartDate)
                    _chartCanvas.Cursor = Cursors.ScrollE;
                else if (zoomedData.EndDate > EndDate)
                    _chartCanvas.Cursor = Cursors.ScrollW;
                else
                    _chartCanvas.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// True only when CaptureMouse succeeded at mouse-down. MouseMove uses it to choose
        /// dragging over hovering, so a failed capture leaves the chart in hover mode.
        /// </summary>
        private bool _chartCanvasIsMouseCaptured = false;

        /// <summary>
        /// Starts a drag: it records the shifted pointer X, sets the scroll cursor, captures the
        /// mouse so that moves outside the canvas still arrive, and flags the owning chart as
        /// dragging.
        /// </summary>
        private void _chartCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _prevPosition = e.GetPosition(ChartCanvas).X + 18;
            SetMouseCursor(e.GetPosition(ChartCanvas));
            _chartCanvasIsMouseCaptured = _chartCanvas.CaptureMouse();
            StockChart.IsDraggingInProgress = true;
        }

        private void _chartCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag by releasing capture, clearing the capture flag so MouseMove goes back
            // to hover mode, restoring the arrow cursor and clearing the dragging flag.
            _chartCanvas.ReleaseMouseCapture();
            _chartCanvasIsMouseCaptured = false;
            _chartCanvas.Cursor = Cursors.Arrow;
            StockChart.IsDraggingInProgress = false;
        }
        private void _chartCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Both the hover lookup and the drag reference use this 18-pixel shift; _prevPosition,
            // stored at mouse-down and after each applied step, holds the shifted value too.
            double pos = e.GetPosition(ChartCanvas).X + 18;

            if (_chartCanvasIsMouseCaptured)
            {
                // The date axis turns the pixel offset since the last applied step into the
                // candidate start date. Moving the pointer right makes the offset negative.
                DateTime newStart = DateTimeAxis.GetValueByCoordinate(_prevPosition - pos); //+ otherwise path jumps

                // When the offset does not yet reach a different date, _prevPosition is left
                // unchanged, so small movements add up until one changes StartDate.
                if (newStart != this.StartDate)
                {
                    TimeSpan timeInterval = EndDate - StartDate; //prevents any time "leaks"
                    DateTime newEnd = newStart.Add(timeInterval);
                    // The flag stays set only while the two date assignments below run. Each
                    // assignment separately fires its date-changed callback, which invalidates the
                    // chart and updates the legend.
                    this.StockChart.IsDateChangeInProgress = true;

                    // Clamping uses the raw-data range, not the grouped range that SetMouseCursor
                    // checks, and the kept span slides the window without zooming it. Example: a
                    // 10-day view whose candidate start is Jan 3 while raw data starts Jan 5
                    // becomes Jan 5 to Jan 15.
                    if (newStart < StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].StartDate)
                    {
                        this.StartDate = StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].StartDate;
                        this.EndDate = StartDate.Add(timeInterval);
                    }
                    else if (newEnd > StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].EndDate)
                    {
                        this.EndDate = StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].EndDate;
                        this.StartDate = EndDate.Subtract(timeInterval);
                    }
                    else
                    {
                        this.StartDate = newStart;
                        this.EndDate = newEnd;
                    }
                    this.StockChart.IsDateChangeInProgress = false;
                    _prevPosition = pos;
                }
                // During a drag the hover date is cleared, so the bound graphs and legend receive
                // null. The cursor is also recomputed, since the window may now have reached one
                // end of the data.
                CurrentDateTime = null;
                SetMouseCursor(e.GetPosition(ChartCanvas));
            }
            else
            {
                // Hover mode: the shifted X is mapped to a date snapped to the grouping, which
                // then reaches the graphs and the legend through their bindings.
                CurrentDateTime = DateTimeAxis.GetGroupedValueByCoordinate(pos);
            }
        }

        private void _chartCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the canvas clears the hover date for every bound graph and the legend.
            CurrentDateTime = null;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Wheel handling is passed entirely to the owning chart, which must be set by then.
            StockChart.MouseWheelOperations(e);
        }

        /// <summary>
        /// The dates are set only when both have left their registered defaults. With StartDate
        /// assigned but EndDate still at DateTime.MaxValue, this is false, and SetupChart leaves
        /// the canvas empty.
        /// </summary>
        public bool DatesAreSet
        {
            get
            {
                return StartDate > DateTime.MinValue && EndDate < DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Setup is retried on each measure until it succeeds. Once it has, any pending comparison
        /// rebuild runs first so that AdjustParts sizes the new graphs, and Refresh then
        /// invalidates every part. While setup still fails, only the base measure runs.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (_chartSetupInvalid)
            {
                //data is loaded through binding
                SetupParts();
            }

            if (!_chartSetupInvalid)
            {
                if(_comparisonGraphsInvalid)
                    ProcessComparisonGraphs();
                
                AdjustParts();
                Refresh();
            }
            return base.MeasureOverride(constraint);

        }

        /// <summary>
        /// Counts nested ArrangeOverride calls. RecalculateValueAxes skips invalidating axis and
        /// grid measures while it is non-zero, and a counter, not a flag, keeps the value right if
        /// arranging nests.
        /// </summary>
        internal int _isArranging = 0;

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _isArranging++;
            var result = base.ArrangeOverride(arrangeBounds);
            _isArranging--;
            return result;


        }

        /// <summary>
        /// Starts true. Only SetupChart clears it, after a successful build. A MainDataSet change
        /// or ProcessComparisonGraphs sets it again, so the next measure rebuilds the canvas.
        /// </summary>
        private bool _chartSetupInvalid = true;
        /// <summary>
        /// Starts true. It is cleared inside ProcessComparisonGraphs only when that method removes
        /// or creates a comparison graph, so until then MeasureOverride calls it on every measure.
        /// InvalidateComparisonGraphs sets it again.
        /// </summary>
        private bool _comparisonGraphsInvalid = true;

        /// <summary>
        /// Axes come first because SetGrid links each grid to the axis instances that SetAxes
        /// ensures exist. SetupChart then places all of them on the canvas.
        /// </summary>
        private void SetupParts()
        {
            SetAxes();
            SetGrid();
            SetupChart();
        }

        /// <summary>
        /// Does nothing without a canvas or both dates set. Otherwise it clears every canvas child,
        /// including graphs, bullets and the label, and rebuilds them, so parts added in between
        /// are not kept.
        /// </summary>
        private void SetupChart()
        {
            if (ChartCanvas != null && DatesAreSet)
            {
                _chartSetupInvalid = false;
                ChartCanvas.Children.Clear();
                
                if (_showUnregisteredLabel)
                    AddUnregisterredLabel();

                SetUpPlotArea();
            }
        }

        private void SetUpPlotArea()
        {
            // A fresh plot area is made on each build, and the previous one leaves with the
            // cleared children. The brush and thickness copied here are copied again by
            // AdjustParts on every measure.
            _plotArea = new PlotArea();
            _plotArea.Chart = this;

            _plotArea.Background = PlotAreaBackground;
            _plotArea.Stroke = PlotAreaBorderBrush;
            _plotArea.StrokeThickness = PlotAreaBorderThickness;

            _plotArea.SetValue(Canvas.TopProperty, 0.0);
            _plotArea.SetValue(Canvas.LeftProperty, 0.0);


            // Z-order on the canvas from back to front: plot area at Int32.MinValue, grids just
            // above it, band bullets at zero or below, graphs at 1000 minus their index, other
            // bullets at 1100, axes at 25000, link label at 32766.
            _plotArea.SetValue(Panel.ZIndexProperty, Int32.MinValue);

            ChartCanvas.Children.Add(_plotArea);

            if (LeftValueAxisGrid != null)
            {
                LeftValueAxisGrid.SetValue(Canvas.LeftProperty, 0.0);
                LeftValueAxisGrid.SetValue(Canvas.TopProperty, 0.0);
                LeftValueAxisGrid.SetValue(Panel.ZIndexProperty, -2147483558);
                // Each grid covers the full inner plot area. If layout has not happened yet,
                // PlotAreaInnerSize gives 100×100 and AdjustParts corrects the size later.
                LeftValueAxisGrid.Width = this.PlotAreaInnerSize.Width;
                LeftValueAxisGrid.Height = this.PlotAreaInnerSize.Height;
                ChartCanvas.Children.Add(LeftValueAxisGrid);
            }
            if (RightValueAxisGrid != null)
            {
                RightValueAxisGrid.SetValue(Canvas.LeftProperty, 0.0);
                RightValueAxisGrid.SetValue(Canvas.TopProperty, 0.0);
                RightValueAxisGrid.SetValue(Panel.ZIndexProperty, -2147483558);
                RightValueAxisGrid.Width = this.PlotAreaInnerSize.Width;
                RightValueAxisGrid.Height = this.PlotAreaInnerSize.Height;
                ChartCanvas.Children.Add(RightValueAxisGrid);
            }

            if (DateTimeAxisGrid != null)
            {
                DateTimeAxisGrid.SetValue(Canvas.LeftProperty, 0.0);
                DateTimeAxisGrid.SetValue(Canvas.TopProperty, 0.0);
                DateTimeAxisGrid.SetValue(Panel.ZIndexProperty, -2147483558);
                DateTimeAxisGrid.Width = this.PlotAreaInnerSize.Width;
                DateTimeAxisGrid.Height = this.PlotAreaInnerSize.Height;
                ChartCanvas.Children.Add(DateTimeAxisGrid);
            }

            // The left axis is placed at the canvas origin; only its z-index keeps it above the
            // grids and graphs that share that corner.
            if (LeftValueAxis != null)
            {
                LeftValueAxis.SetValue(Canvas.LeftProperty, 0.0);
                LeftValueAxis.SetValue(Canvas.TopProperty, 0.0);


                LeftValueAxis.SetValue(Panel.ZIndexProperty, 25000);
                ChartCanvas.Children.Add(LeftValueAxis);
            }
            if (RightValueAxis != null)
            {
                // The right axis starts at the right edge of the plot area, and the date axis
                // below starts at its bottom edge, so both are laid out outside the plot
                // rectangle.
                RightValueAxis.SetValue(Canvas.LeftProperty, this.PlotAreaInnerSize.Width);
                RightValueAxis.SetValue(Canvas.TopProperty, 0.0);


                RightValueAxis.SetValue(Panel.ZIndexProperty, 25000);
                ChartCanvas.Children.Add(RightValueAxis);
            }

            if (DateTimeAxis != null)
            {
                DateTimeAxis.SetValue(Canvas.LeftProperty, 0.0);
                DateTimeAxis.SetValue(Canvas.TopProperty, this.PlotAreaInnerSize.Height);

                DateTimeAxis.SetValue(Panel.ZIndexProperty, 25000);
                ChartCanvas.Children.Add(DateTimeAxis);
            }

            // The first graph gets z-index 1000, the second 999, and so on, so earlier graphs in
            // the list draw on top of later ones.
            for (int q = 0; q < Graphs.Count; q++)
            {

                Graphs[q].SetValue(Panel.ZIndexProperty, 1000 - q);
                AddGraphToCanvas(Graphs[q]);
            }
        }

        /// <summary>
        /// Skipped when there is no canvas or the graph is already on it. A graph whose IsEnabled
        /// is false is never put on the canvas. Its event bullets are added only when
        /// ShowDataSetEvents is set.
        /// </summary>
        private void AddGraphToCanvas(Graph graph)
        {
            if (ChartCanvas != null && !ChartCanvas.Children.Contains(graph))
            {
                graph.SetValue(Canvas.LeftProperty, 0.0);
                graph.SetValue(Canvas.TopProperty, 0.0);
                

                if (graph.IsEnabled)
                {
                    ChartCanvas.Children.Add(graph);

                    if (graph.ShowDataSetEvents)
                    {
                        AddGraphEventBullets(graph);
                    }
                }
            }
            // Runs even when the graph was not added, including before the template exists.
            graph.InvalidateVisual();
        }

        /// <summary>
        /// Clearing the local value removes the hover binding added in _graphs_CollectionChanged.
        /// The graph's bullets stay until RemoveEventsFromCanvas finds that their graph is no
        /// longer on the canvas.
        /// </summary>
        private void RemoveGraphFromCanvas(Graph graph)
        {
            if (ChartCanvas != null && ChartCanvas.Children.Contains(graph))
            {
                graph.ClearValue(Graph.CurrentDateTimeProperty);
                ChartCanvas.Children.Remove(graph);
            }
        }

        private void RemoveAllGraphs()
        {
            if (ChartCanvas != null)
            {
                // Walks backwards so that RemoveAt does not shift the indices still to be visited.
                for (int i = ChartCanvas.Children.Count - 1; i >= 0; i--)
                {
                    if (ChartCanvas.Children[i] is Graph)
                    {
                        (ChartCanvas.Children[i] as Graph).ClearValue(Graph.CurrentDateTimeProperty);
                        ChartCanvas.Children.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Places one batch of bullets, which callers pass in date order. Each date is snapped to
        /// the grouping interval, the Y value is found as described below, and the bullet is added,
        /// moved or removed depending on whether it is in view. Consecutive point bullets on the
        /// same grouped date stack upward, and the previous date and bullet advance for every
        /// bullet in the list.
        /// </summary>
        private void AddEventBulletsToCanvas(List<EventBullet> bullets)
        {

            DateTime prevDate = DateTime.MinValue;
            double stackedVerticalPos = 0;
            EventBullet prevBullet = null;


            foreach (EventBullet bullet in bullets)
            {
                var evt = bullet.DataItem;
                // An event with no date is treated as if it fell on StartDate for value lookup and
                // stacking, and its X is forced to 0 further down.
                var date = evt.Date.HasValue ? evt.Date.Value.GetGroupingDateTime(this.GroupingInterval) : StartDate.GetGroupingDateTime(this.GroupingInterval);
                DateTime? toDate = null;
                double value = double.NaN;
                double toValue = double.NaN;
                if (evt.ToDate.HasValue) toDate = evt.ToDate.Value.GetGroupingDateTime(this.GroupingInterval);

                // The value source depends on the mode: percent values when RecalculateValues is
                // on, absolute values otherwise. If the chosen value is NaN, the value of the
                // bullet's graph at that date is used instead, recalculated as the graph plots it.
                // With none of these available, the value stays NaN.
                if (RecalculateValues && !double.IsNaN(evt.PercentValue))
                {
                    value = evt.PercentValue;
                    if (!double.IsNaN(evt.ToPercentValue))
                        toValue = evt.ToPercentValue;
                }
                else if (!RecalculateValues && !double.IsNaN(evt.Value))
                {
                    value = evt.Value;
                    if (!double.IsNaN(evt.ToValue))
                        toValue = evt.ToValue;
                }
                else if (bullet.Graph != null) //the graph is extended so set the bullet accordingly
                {
                    value = bullet.Graph.AdjustValue(bullet.Graph.GetValueAtDate(date));
                }

                // On-axis bullets continue even with a NaN value, because their Y is replaced by
                // the plot bottom. Other bullets with no value are taken off the canvas.
                if (!double.IsNaN(value) || bullet.CalculatedOnAxis)
                {
                    // Bullets with no graph are measured against the chart's first graph. With no
                    // graphs at all, a bullet is neither placed nor removed.
                    var graph = bullet.Graph != null ? bullet.Graph : Graphs.Count > 0 ? Graphs[0] : null;
                    if (graph != null)
                    {
                        Point pos = GetValueCoordinates(graph, date, value);

                        double axisMin = 0;
                        double axisMax = 0;
                        // The axis range is read from the side the graph uses and is passed to
                        // IsInView below.
                        if (graph.ValueAxis == GraphValueAxis.Left)
                        {
                            axisMin = LeftValueAxis.CalculatedMinimum;
                            axisMax = LeftValueAxis.CalculatedMaximum;
                        }
                        else
                        {
                            axisMin = RightValueAxis.CalculatedMinimum;
                            axisMax = RightValueAxis.CalculatedMaximum;
                        }

                        // The end point starts equal to the start point. toDate and toValue
                        // override its X and Y, and toPos.X comes straight from the date axis
                        // without the 20-pixel shift that GetValueCoordinates applies to pos.X.
                        Point toPos = new Point(pos.X, pos.Y);
                        if (toDate.HasValue) toPos.X = DateTimeAxis.GetCoordinateByValue(toDate.Value);
                        if (!double.IsNaN(toValue))
                        {
                            if (graph.ValueAxis == GraphValueAxis.Left)
                            {
                                toPos.Y = LeftValueAxis.GetCoordinateByValue(toValue);
                            }
                            else
                            {
                                toPos.Y = RightValueAxis.GetCoordinateByValue(toValue);
                            }
                        }


                        if (bullet.CalculatedOnAxis)
                            pos.Y = this.PlotAreaInnerSize.Height;

                        if (!evt.Date.HasValue)
                            pos.X = 0;

                        if (!double.IsNaN(pos.X) && !double.IsNaN(pos.Y))
                        {
                            // Line, band and highlight bullets never stack. For point bullets, a
                            // second one on the same grouped date moves up by the previous
                            // bullet's size: with the first at Y 200 and size 15, the second goes
                            // to Y 185, and both are marked Stacked.
                            if (prevDate == date &&
                                bullet.CalculatedBulletType != EventBulletType.HorizontalLine &&
                                bullet.CalculatedBulletType != EventBulletType.HorizontalBand &&
                                bullet.CalculatedBulletType != EventBulletType.VerticalLine &&
                                bullet.CalculatedBulletType != EventBulletType.VerticalBand &&
                                bullet.CalculatedBulletType != EventBulletType.GraphHighlight)
                            {
                                stackedVerticalPos -= prevBullet.CalculatedSize;
                                bullet.Stacked = true; prevBullet.Stacked = true;
                            }
                            else
                            {
                                stackedVerticalPos = pos.Y;
                                bullet.Stacked = false;
                            }

                            // Bullets outside the visible dates or the axis range are taken off
                            // the canvas instead of being positioned.
                            if (bullet.IsInView(StartDate, EndDate, axisMin, axisMax))
                            {
                                bullet.SetValue(Canvas.LeftProperty, pos.X);
                                bullet.SetValue(Canvas.TopProperty, stackedVerticalPos);

                                // Band bullets get the negative of their enum value as z-index,
                                // which puts them below the graphs when that value is
                                // non-negative. Other bullets sit at 1100, above the graphs and
                                // below the axes.
                                if (bullet.CalculatedBulletType == EventBulletType.HorizontalBand || bullet.CalculatedBulletType == EventBulletType.VerticalBand)
                                    bullet.SetValue(Panel.ZIndexProperty, -(int)bullet.CalculatedBulletType);
                                else
                                    bullet.SetValue(Panel.ZIndexProperty, 1100);
                                // A horizontal band spans from its stacked Y to the Y of toValue,
                                // and a vertical band or highlight spans from X to the X of
                                // toDate. The width may be negative when the end lies above or to
                                // the left of the start.
                                if (bullet.CalculatedBulletType == EventBulletType.HorizontalBand && !double.IsNaN(toPos.Y))
                                    bullet.BandWidth = toPos.Y - stackedVerticalPos;

                                if ((bullet.CalculatedBulletType == EventBulletType.VerticalBand || bullet.CalculatedBulletType == EventBulletType.GraphHighlight) && !double.IsNaN(toPos.X))
                                    bullet.BandWidth = toPos.X - pos.X;

                                bullet.InvalidateMeasure();

                                // The same bullet instances survive across measure passes, so they
                                // are added only once and simply moved after that.
                                if (!ChartCanvas.Children.Contains(bullet))
                                    ChartCanvas.Children.Add(bullet);
                            }
                            else
                            {
                                if (ChartCanvas.Children.Contains(bullet))
                                    ChartCanvas.Children.Remove(bullet);
                            }
                        }
                    }
                }
                else
                {
                    if (ChartCanvas.Children.Contains(bullet))
                        ChartCanvas.Children.Remove(bullet);
                }
                prevDate = date;
                prevBullet = bullet;
            }
        }

        /// <summary>
        /// Chart-level bullets are skipped entirely when EventBulletThresholdPeriod compares less
        /// than the current grouping, and RemoveEventsFromCanvas then removes those already shown.
        /// The axis range comes from the first graph's side, or is unbounded when there are no
        /// graphs.
        /// </summary>
        private void AddChartEventBullets()
        {
            if (!(EventBulletThresholdPeriod < GroupingInterval))
            {
                var toBeAdded = new List<EventBullet>();
                double axisMin = double.NegativeInfinity;
                double axisMax = double.PositiveInfinity;
                if (Graphs.Count > 0)
                {
                    axisMin = Graphs[0].ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMinimum : RightValueAxis.CalculatedMinimum;
                    axisMax = Graphs[0].ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMaximum : RightValueAxis.CalculatedMaximum;
                }

                foreach (var bullet in EventBullets)
                {
                    if (bullet.DataItem != null && bullet.IsInView(StartDate, EndDate,axisMin, axisMax))
                    {
                        bullet.Chart = this;
                        // Clearing Graph marks these as chart-level bullets. The Reset branch of
                        // _eventBullets_CollectionChanged selects them by that null.
                        bullet.Graph = null;
                        bullet.Cursor = Cursors.Arrow;
                        toBeAdded.Add(bullet);
                    }
                }

                


                // Sorting a nullable date puts undated events first. On-axis bullets and the rest
                // are placed in two separate calls, so stacking starts afresh in each group.
                toBeAdded = toBeAdded.OrderBy(f => f.DataItem.Date).ToList();

                AddEventBulletsToCanvas(toBeAdded.Where(f => f.CalculatedOnAxis).ToList());
                AddEventBulletsToCanvas(toBeAdded.Where(f => !f.CalculatedOnAxis).ToList());
            }

        }

        /// <summary>
        /// Merges the graph's data-set bullets with its own bullets and sorts them by date, so both
        /// kinds stack against each other. AdjustParts calls this for every graph, whatever its
        /// ShowDataSetEvents or IsEnabled value, and both value axes must exist because the range
        /// is read from one of them.
        /// </summary>
        private void AddGraphEventBullets(Graph graph)
        {

            if (!(EventBulletThresholdPeriod < GroupingInterval))
            {
                var toBeAdded = new List<EventBullet>();
                double axisMin = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMinimum : RightValueAxis.CalculatedMinimum;
                double axisMax = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMaximum : RightValueAxis.CalculatedMaximum;

                foreach (var bullet in graph.DataSetEventBullets)
                {
                    if (bullet.DataItem != null && bullet.IsInView(StartDate, EndDate, axisMin, axisMax))
                    {
                        bullet.Chart = this;
                        bullet.Graph = graph;
                        bullet.Cursor = Cursors.Arrow;
                        toBeAdded.Add(bullet);
                    }
                }

                foreach (var bullet in graph.EventBullets)
                {
                    if (bullet.DataItem != null && bullet.IsInView(StartDate, EndDate, axisMin, axisMax))
                    {
                        bullet.Chart = this;
                        bullet.Graph = graph;
                        bullet.Cursor = Cursors.Arrow;
                       toBeAdded.Add(bullet);
                    }
                }

                toBeAdded = toBeAdded.OrderBy(f => f.DataItem.Date).ToList();

                AddEventBulletsToCanvas(toBeAdded.Where(f => f.CalculatedOnAxis).ToList());
                AddEventBulletsToCanvas(toBeAdded.Where(f => !f.CalculatedOnAxis).ToList());

            }


        }

        /// <summary>
        /// Works on a snapshot so it can remove items while iterating. A bullet is removed when it
        /// is out of view, when its graph is collapsed or no longer on the canvas, or whenever the
        /// threshold period compares less than the grouping. AdjustParts runs this before adding
        /// bullets again.
        /// </summary>
        private void RemoveEventsFromCanvas()
        {
            var bullets = ChartCanvas.Children.OfType<EventBullet>().ToList();

            foreach (var bullet in bullets)
            {
                var graph = bullet.Graph != null ? bullet.Graph : Graphs.Count > 0 ? Graphs[0] : null;
                double axisMin = double.NegativeInfinity;
                double axisMax = double.PositiveInfinity;
                if (graph != null)
                {
                    axisMin = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMinimum : RightValueAxis.CalculatedMinimum;
                    axisMax = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis.CalculatedMaximum : RightValueAxis.CalculatedMaximum;
                }
                if (!bullet.IsInView(StartDate, EndDate, axisMin, axisMax) || (bullet.Graph != null && (bullet.Graph.Visibility == Visibility.Collapsed || !ChartCanvas.Children.Contains(bullet.Graph))) || EventBulletThresholdPeriod < GroupingInterval)
                {
                    ChartCanvas.Children.Remove(bullet);
                }
            }
        }

        #endregion

        #region Visible periods
        /// <summary>
        /// Both ends of the window count as visible.
        /// </summary>
        public bool IsDateVisible(DateTime date)
        {
            return (date >= StartDate && date <= EndDate);
        }
        #endregion

        #region SetAxes

        /// <summary>
        /// Gives each value axis the graphs on its side and recomputes its range for the visible
        /// dates. The range uses the grid's CountHint, or a fresh ValueGrid's default CountHint
        /// when that side has no grid. Both axes are sized to the inner plot height, and the right
        /// axis is moved back to the plot's right edge.
        /// </summary>
        internal void RecalculateValueAxes()
        {
            if (LeftValueAxis != null)
            {
                var graphsToBeShown = Graphs.Where(g => g.ValueAxis == GraphValueAxis.Left);
                LeftValueAxis.Graphs = graphsToBeShown.ToList();
                LeftValueAxis.SetMinMax(StartDate, EndDate, LeftValueAxisGrid == null ? new ValueGrid().CountHint : LeftValueAxisGrid.CountHint);
                if (_isArranging == 0) //Else wont render at first
                {
                    LeftValueAxis.InvalidateMeasure();
                    if (LeftValueAxisGrid != null) LeftValueAxisGrid.InvalidateMeasure();
                }
                LeftValueAxis.Height = this.PlotAreaInnerSize.Height;
                LeftValueAxis.Length = this.PlotAreaInnerSize.Height;
            }

            if (RightValueAxis != null)
            {
                var graphsToBeShown = Graphs.Where(g => g.ValueAxis == GraphValueAxis.Right);
                RightValueAxis.Graphs = graphsToBeShown.ToList();
                RightValueAxis.SetMinMax(StartDate, EndDate, RightValueAxisGrid == null ? new ValueGrid().CountHint : RightValueAxisGrid.CountHint);
                if (_isArranging == 0) //else wont render at first
                {
                    RightValueAxis.InvalidateMeasure();
                    if (RightValueAxisGrid != null) RightValueAxisGrid.InvalidateMeasure();
                }

                RightValueAxis.Height = this.PlotAreaInnerSize.Height;
                RightValueAxis.Length = this.PlotAreaInnerSize.Height;
                RightValueAxis.SetValue(Canvas.LeftProperty, this.PlotAreaInnerSize.Width);
            }


        }

        /// <summary>
        /// Called from MeasureOverride after setup has succeeded. Graphs and grids are sized first,
        /// then the value axes are recalculated, and bullets come last because their placement uses
        /// the axes' calculated range and coordinate mapping.
        /// </summary>
        private void AdjustParts()
        {
            _plotArea.Background = PlotAreaBackground;
            _plotArea.Stroke = PlotAreaBorderBrush;
            _plotArea.StrokeThickness = PlotAreaBorderThickness;
            _plotArea.Width = this.PlotAreaInnerSize.Width;
            _plotArea.Height = this.PlotAreaInnerSize.Height;

            for (int i = Graphs.Count - 1; i >= 0; i--)
            {
                Graphs[i].Width = this.PlotAreaInnerSize.Width;
                Graphs[i].Height = this.PlotAreaInnerSize.Height;
                Graphs[i].InvalidateEverything();
            }


            if (DateTimeAxisGrid != null)
            {
                DateTimeAxisGrid.Width = this.PlotAreaInnerSize.Width;
                DateTimeAxisGrid.Height = this.PlotAreaInnerSize.Height;
            }

            if (LeftValueAxisGrid != null)
            {
                LeftValueAxisGrid.Width = this.PlotAreaInnerSize.Width;
                LeftValueAxisGrid.Height = this.PlotAreaInnerSize.Height;
            }

            if (RightValueAxisGrid != null)
            {
                RightValueAxisGrid.Width = this.PlotAreaInnerSize.Width;
                RightValueAxisGrid.Height = this.PlotAreaInnerSize.Height;
            }
            RecalculateValueAxes();


            if (DateTimeAxis != null)
            {
                DateTimeAxis.Width = this.PlotAreaInnerSize.Width;
                DateTimeAxis.Length = this.PlotAreaInnerSize.Width;
                DateTimeAxis.SetValue(Canvas.TopProperty, this.PlotAreaInnerSize.Height);
            }

            RemoveEventsFromCanvas();
            AddChartEventBullets();
            for (int i = Graphs.Count - 1; i >= 0; i--)
            {
                AddGraphEventBullets(Graphs[i]);
            }
        }
        /// <summary>
        /// Creates default axes when none are assigned. It sets orientation, location and Chart on
        /// every axis, including user-supplied ones, and collapses a value axis that has no graphs
        /// on its side. The date axis gets new bindings to this chart's StartDate and EndDate on
        /// each call.
        /// </summary>
        protected void SetAxes()
        {
            //set left and right value axis
            var leftGraphsToBeShown = Graphs.Where(g => g.ValueAxis == GraphValueAxis.Left);
            if (LeftValueAxis == null)
            {
                LeftValueAxis = new ValueAxis();
            }
            LeftValueAxis.Orientation = System.Windows.Controls.Orientation.Vertical;
            LeftValueAxis.Location = AxisLocation.Left;
            LeftValueAxis.Chart = this;

            if (leftGraphsToBeShown != null && leftGraphsToBeShown.Count() > 0)
            {
                LeftValueAxis.Graphs = leftGraphsToBeShown.ToList();
                // The initial range uses the same CountHint rule as RecalculateValueAxes.
                LeftValueAxis.SetMinMax(StartDate, EndDate, LeftValueAxisGrid == null ? new ValueGrid().CountHint : LeftValueAxisGrid.CountHint);
                LeftValueAxis.Visibility = Visibility.Visible;
                LeftValueAxis.InvalidateMeasure();
            }
            else
            {
                if (LeftValueAxis != null)
                {
                    LeftValueAxis.Visibility = Visibility.Collapsed;
                }

            }


            var rightGraphsToBeShown = Graphs.Where(g => g.ValueAxis == GraphValueAxis.Right);
            if (RightValueAxis == null)
            {
                RightValueAxis = new ValueAxis();
            }
            RightValueAxis.Orientation = System.Windows.Controls.Orientation.Vertical;
            RightValueAxis.Location = AxisLocation.Right;
            RightValueAxis.Chart = this;

            if (rightGraphsToBeShown != null && rightGraphsToBeShown.Count() > 0)
            {
                RightValueAxis.Graphs = rightGraphsToBeShown.ToList();
                RightValueAxis.SetMinMax(StartDate, EndDate, RightValueAxisGrid == null ? new ValueGrid().CountHint : RightValueAxisGrid.CountHint);
                RightValueAxis.Visibility = Visibility.Visible;
                RightValueAxis.InvalidateMeasure();
            }
            else
            {
                if (RightValueAxis != null)
                {
                    RightValueAxis.Visibility = Visibility.Collapsed;
                }

            }


            //set up date time axis
            if (DateTimeAxis == null)
            {
                DateTimeAxis = new DateTimeAxis();
            }
            DateTimeAxis.Orientation = System.Windows.Controls.Orientation.Horizontal;
            DateTimeAxis.Location = AxisLocation.Bottom;
            DateTimeAxis.Chart = this;

            Binding startDate = new Binding();
            startDate.Source = this;
            startDate.Path = new System.Windows.PropertyPath("StartDate");
            DateTimeAxis.SetBinding(DateTimeAxis.StartDateProperty, startDate);

            Binding endDate = new Binding();
            endDate.Source = this;
            endDate.Path = new System.Windows.PropertyPath("EndDate");
            DateTimeAxis.SetBinding(DateTimeAxis.EndDateProperty, endDate);
            DateTimeAxis.InvalidateMeasure();

            // Lengths are set only once a canvas exists, because PlotAreaInnerSize reads the
            // canvas's parent.
            if (ChartCanvas != null)
            {
                if (LeftValueAxis != null)
                {
                    LeftValueAxis.Length = this.PlotAreaInnerSize.Height;
                }
                if (RightValueAxis != null)
                {
                    RightValueAxis.Length = this.PlotAreaInnerSize.Height;
                }
                if (DateTimeAxis != null)
                {
                    DateTimeAxis.Length = this.PlotAreaInnerSize.Width;
                }
            }


        }

        /// <summary>
        /// Any change to either date invalidates the chart and every part and refreshes the
        /// legend's indicators. This runs even before the chart is loaded, unlike Refresh.
        /// </summary>
        private static void StartDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart c = (Chart)d;
            c.InvalidateEverything();
            c.UpdateLegend();
        }

        private static void EndDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart c = (Chart)d;
            c.InvalidateEverything();
            c.UpdateLegend();
        }

        private void InvalidateGraphs()
        {
            foreach (var graph in Graphs)
                graph.InvalidateEverything();
        }

        #endregion

        #region SetGrid

        /// <summary>
        /// Always makes sure a date grid exists and points it at the current date axis. Value grids
        /// are created and linked only for value axes that exist, which after SetAxes is both
        /// sides.
        /// </summary>
        protected virtual void SetGrid()
        {
            if (DateTimeAxisGrid == null)
            {
                DateTimeAxisGrid = new DateTimeAxisGrid();
            }
            DateTimeAxisGrid.Axis = DateTimeAxis;

            if (LeftValueAxis != null)
            {
                if (LeftValueAxisGrid == null)
                {
                    LeftValueAxisGrid = new ValueGrid();
                }
                LeftValueAxisGrid.Axis = LeftValueAxis;
            }
            if (RightValueAxis != null)
            {
                if (RightValueAxisGrid == null)
                {
                    RightValueAxisGrid = new ValueGrid();
                }
                RightValueAxisGrid.Axis = RightValueAxis;
            }


        }

        #endregion

        #region SetGraphs

        /// <summary>
        /// X is 0 and Y is the start-point coordinate of the graph's value axis. The end point
        /// below reuses that Y with X at the date axis length.
        /// </summary>
        public Point GetGraphStartPoint(Graph graph)
        {
            Point point = new Point(0, 0);

            if (graph.ValueAxis == GraphValueAxis.Left) point.Y = LeftValueAxis.StartPointCoordinate;
            else point.Y = RightValueAxis.StartPointCoordinate;

            return point;
        }
        public Point GetGraphEndPoint(Graph graph)
        {
            Point point = GetGraphStartPoint(graph);
            point.X = DateTimeAxis.Length;
            return point;
        }

        public Point GetValueCoordinates(Graph graph, DateTime date, double value)
        {
            return GetValueCoordinates(graph, date, null, value);
        }

        /// <summary>
        /// Returns (0,0) until a date axis and at least one value axis exist. A stacked axis
        /// adjusts the value for the stack, a 100 percent stacked axis converts it, and any other
        /// axis type uses it unchanged before the axis maps it to Y.
        /// </summary>
        public Point GetValueCoordinates(Graph graph, DateTime date, int? index, double value)
        {
            Point point = new Point();
            if (DateTimeAxis != null && (LeftValueAxis != null || RightValueAxis != null))
            {


                point.X = DateTimeAxis.GetCoordinateByValue(date, index) - (20); //constant, half increment.

                ValueAxis axis = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis : RightValueAxis;

                double yValue = value;
                if (axis.AxisType == ValueAxisType.Stacked)
                {
                    yValue = axis.AdjustValue(graph, date, value);
                }
                else if (axis.AxisType == ValueAxisType.Stacked100Percent)
                {
                    yValue = axis.GetStacked100PercentValue(graph, date, value);
                }

                point.Y = GetValueYCoordinate(graph, yValue);
            }
            return point;
        }

        /// <summary>
        /// Applies the same stacking transform to a value of 0 at the given date and maps the
        /// result to Y. On a linear axis this is simply the Y of zero.
        /// </summary>
        internal double GetPreviousGraphValueYCoordinate(Graph graph, DateTime date)
        {
            ValueAxis axis = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis : RightValueAxis;

            double value = 0;
            if (axis.AxisType == ValueAxisType.Stacked)
            {
                value = axis.AdjustValue(graph, date, 0);
            }
            else if (axis.AxisType == ValueAxisType.Stacked100Percent)
            {
                value = axis.GetStacked100PercentValue(graph, date, 0);
            }

            return GetValueYCoordinate(graph, value);
        }

        /// <summary>
        /// The axis is chosen by the graph's side, so that side's axis must exist.
        /// </summary>
        public double GetValueYCoordinate(Graph graph, double value)
        {
            ValueAxis axis = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis : RightValueAxis;
            return axis.GetCoordinateByValue(value);
                                                                                                                                       
        }

        #endregion

        #region DataGrouping



        /// <summary>
        /// Data
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public bool IsDataGroupingEnabled
        {
            get { return (bool)GetValue(IsDataGroupingEnabledProperty); }
            set { SetValue(IsDataGroupingEnabledProperty, value); }
        }

        /// <summary>
        /// Data
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        /// <summary>
        /// Data
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }



        /// <summary>
        /// With grouping enabled, the owning chart's current interval is used. Otherwise the main
        /// data set's precision is used, or Raw when there is no main data set. The owning chart
        /// must be set in every case.
        /// </summary>
        public DataGroupingInterval GroupingInterval
        {
            get
            {
                return IsDataGroupingEnabled ? StockChart.CurrentGroupingInterval : StockChart.MainDataSet != null ? StockChart.MainDataSet.DataPrecision : DataGroupingInterval.Raw;
            }
        }


        /// <summary>
        /// Columns
        /// </summary>
        [System.ComponentModel.Category("Columns")]
        public double ColumnWidthAllocation
        {
            get { return (double)GetValue(ColumnWidthAllocationProperty); }
            set { SetValue(ColumnWidthAllocationProperty, value); }
        }

        /// <summary>
        /// NaN until SetAxes has created the date axis.
        /// </summary>
        public double StepWidth
        {
            get
            {
                if (DateTimeAxis != null) //at first...
                    return DateTimeAxis.StepWidth;
                else
                    return double.NaN;
            }
        }

        /// <summary>
        /// The allocation is a fraction of one step: a 40-pixel step with the default 0.8 gives 32
        /// pixels. Zero, a negative value or NaN falls back to a width of 1.
        /// </summary>
        public double ColumnWidth
        {
            get
            {
                if (ColumnWidthAllocation > 0)
                    return StepWidth * ColumnWidthAllocation;
                else
                    return 1;
            }
        }
        #endregion

        #region Comparison

        /// <summary>
        /// Behavior
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public bool IsInComparisonMode
        {
            get { return (bool)GetValue(IsInComparisonModeProperty); }
            set { SetValue(IsInComparisonModeProperty, value); }
        }

        /// <summary>
        /// The graphs are rebuilt immediately rather than on the next measure, and layout is then
        /// requested.
        /// </summary>
        private static void IsInComparisonModeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             ((Chart)d).ProcessComparisonGraphs();

            ElementInvalidator.Invalidate(d as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange);
        }


        /// <summary>
        /// Behavior
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public bool RecalculateValues
        {
            get { return (bool)GetValue(RecalculateValuesProperty); }
            set { SetValue(RecalculateValuesProperty, value); }
        }

        /// <summary>
        /// Behavior
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public bool RecalculateFromStart
        {
            get { return (bool)GetValue(RecalculateFromStartProperty); }
            set { SetValue(RecalculateFromStartProperty, value); }
        }

        /// <summary>
        /// Behavior
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public DateTime? RecalculateFromDateTime
        {
            get { return (DateTime?)GetValue(RecalculateFromDateTimeProperty); }
            set { SetValue(RecalculateFromDateTimeProperty, value); }
        }

        /// <summary>
        /// Appearance
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public double ComparisonGraphLineThickness
        {
            get { return (double)GetValue(ComparisonGraphLineThicknessProperty); }
            set { SetValue(ComparisonGraphLineThicknessProperty, value); }
        }

        /// <summary>
        /// Appearance
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public DoubleCollection ComparisonGraphDashArray
        {
            get { return (DoubleCollection)GetValue(ComparisonGraphDashArrayProperty); }
            set { SetValue(ComparisonGraphDashArrayProperty, value); }
        }

        /// <summary>
        /// Appearance
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public bool ComparisonGraphUsesMainBrush
        {
            get { return (bool)GetValue(ComparisonGraphUsesMainBrushProperty); }
            set { SetValue(ComparisonGraphUsesMainBrushProperty, value); }
        }

        /// <summary>
        /// Only marks the flag; the rebuild happens on the next measure pass.
        /// </summary>
        public void InvalidateComparisonGraphs()
        {
            _comparisonGraphsInvalid = true;
        }

        /// <summary>
        /// Removing a graph from Graphs fires the collection handler, which clears its bindings and
        /// takes it off the canvas. In comparison mode, one line graph is made for each main graph
        /// and each comparison data set: 2 main graphs and 3 sets give 6.
        /// </summary>
        public void ProcessComparisonGraphs()
        {
            foreach (var graph in CompareGraphs)
            {
                Graphs.Remove(graph);
                _chartSetupInvalid = true;
                _comparisonGraphsInvalid = false;
            }

            Graph newGraph;
            if (IsInComparisonMode)
            {
                //main chart
                foreach (var gr in MainGraphs)
                {
                    foreach (var ds in StockChart.ComparisonDataSets)
                    {
                        // NaN thickness and a null dash array mean the main graph's values are
                        // copied. The main graph's brush is copied only when
                        // ComparisonGraphUsesMainBrush is set, and otherwise left null for the
                        // graph to resolve.
                        newGraph = new Graph()
                        {
                            IsCompareGraph = true,
                            DataSet = ds,
                            GraphType = AlvaTro.Windows.Stock.GraphType.Line,
                            DataField = gr.ComparisonDataField.HasValue ? gr.ComparisonDataField.Value : gr.DataField,
                            PeriodValue = gr.PeriodValue,
                            ValueAxis = gr.ValueAxis,
                            LineThickness = double.IsNaN(ComparisonGraphLineThickness) ? gr.LineThickness : ComparisonGraphLineThickness,
                            DashArray = ComparisonGraphDashArray == null ? gr.DashArray : ComparisonGraphDashArray,
                            Brush = ComparisonGraphUsesMainBrush ? gr.CalculatedBrush : null,
                            LegendCloseLabelText = gr.LegendCloseLabelText,
                            LegendHighLabelText = gr.LegendHighLabelText,
                            LegendLowLabelText = gr.LegendLowLabelText,
                            LegendItemType = gr.LegendItemType,
                            LegendOpenLabelText = gr.LegendOpenLabelText,
                            LegendPeriodItemType = gr.LegendPeriodItemType,
                            LegendValueFormatString = gr.LegendValueFormatString,
                            LegendValueLabelText = gr.LegendValueLabelText
                        };

                        _chartSetupInvalid = true;
                        _comparisonGraphsInvalid = false;
                        // Adding fires the collection handler, which binds the graph and puts it
                        // on the canvas, so the explicit call below finds it already there and
                        // only invalidates it. Because setup is marked invalid, the next measure
                        // rebuilds the canvas with fresh z-indexes.
                        Graphs.Add(newGraph);
                        AddGraphToCanvas(newGraph);
                    }
                }
            }

            // Has an effect only once the chart is loaded.
            Refresh();
        }
        #endregion

        #region Event bullets

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public bool ShowEventBalloons
        {
            get { return (bool)GetValue(ShowEventBalloonsProperty); }
            set { SetValue(ShowEventBalloonsProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public DataGroupingInterval EventBulletThresholdPeriod
        {
            get { return (DataGroupingInterval)GetValue(EventBulletThresholdPeriodProperty); }
            set { SetValue(EventBulletThresholdPeriodProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public EventBulletType EventBulletType
        {
            get { return (EventBulletType)GetValue(EventBulletTypeProperty); }
            set { SetValue(EventBulletTypeProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public Brush EventBulletFill
        {
            get { return (Brush)GetValue(EventBulletFillProperty); }
            set { SetValue(EventBulletFillProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public Brush EventBulletHoverFill
        {
            get { return (Brush)GetValue(EventBulletHoverFillProperty); }
            set { SetValue(EventBulletHoverFillProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public Brush EventBulletStroke
        {
            get { return (Brush)GetValue(EventBulletStrokeProperty); }
            set { SetValue(EventBulletStrokeProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public double EventBulletStrokeThickness
        {
            get { return (double)GetValue(EventBulletStrokeThicknessProperty); }
            set { SetValue(EventBulletStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public DoubleCollection EventBulletStrokeDashArray
        {
            get { return (DoubleCollection)GetValue(EventBulletStrokeDashArrayProperty); }
            set { SetValue(EventBulletStrokeDashArrayProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public Brush EventBulletTextBrush
        {
            get { return (Brush)GetValue(EventBulletTextBrushProperty); }
            set { SetValue(EventBulletTextBrushProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Event bullets")]
        public double EventBulletSize
        {
            get { return (double)GetValue(EventBulletSizeProperty); }
            set { SetValue(EventBulletSizeProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        public bool EventBulletOnAxis
        {
            get { return (bool)GetValue(EventBulletOnAxisProperty); }
            set { SetValue(EventBulletOnAxisProperty, value); }
        }

        /// <summary>
        /// Event bullets
        /// </summary>
        public string EventBulletDateFormatString
        {
            get { return (string)GetValue(EventBulletDateFormatStringProperty); }
            set { SetValue(EventBulletDateFormatStringProperty, value); }
        }
        #endregion

        #region Values

        /// <summary>
        /// Null means no hover. The mouse handlers write it, and every graph and the legend follow
        /// it through one-way bindings.
        /// </summary>
        public DateTime? CurrentDateTime
        {
            get { return (DateTime?)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }
        #endregion

        public Legend Legend
        {
            get { return (Legend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }

        /// <summary>
        /// The old legend is taken out of the legend canvas before AddLegend installs the new one.
        /// A null new value leaves no legend.
        /// </summary>
        private static void LegendProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            if (e.OldValue != null)
                chart.RemoveLegend((Legend)e.OldValue);
            if(e.NewValue != null)
                chart.AddLegend();
            ElementInvalidator.Invalidate(d as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange);
        }

        /// <summary>
        /// One canvas per chart holds the legend. It is added to the main panel once and sized by
        /// the two size handlers below.
        /// </summary>
        private Canvas _legendCanvas = new Canvas();
        /// <summary>
        /// When no legend exists, assigning one here fires LegendProperty_Changed, which calls this
        /// method again before the outer call continues. The Contains checks keep the two calls
        /// from adding the legend or the canvas twice.
        /// </summary>
        private void AddLegend()
        {

            if (Legend == null)
                Legend = new Legend();
            Legend.Chart = this;
            Legend.SetValue(Grid.RowProperty, 0);

            Binding cursorBinding = new Binding();
            cursorBinding.Source = this;
            cursorBinding.Path = new System.Windows.PropertyPath(CurrentDateTimeProperty);
            Legend.SetBinding(Legend.CurrentDateTimeProperty, cursorBinding);

            // The legend canvas and the panel's size handler are attached only once, however many
            // times AddLegend runs; a legend assigned later is put into the canvas on its own.
            if (_mainPanel != null && !_legendCanvas.Children.Contains(Legend))
            {
                _legendCanvas.Children.Add(Legend);
                // The canvas width is NaN until the main panel's size handler first runs, so the
                // legend starts with that width too.
                Legend.Width = _legendCanvas.Width;
                Legend.SizeChanged += new SizeChangedEventHandler(Legend_SizeChanged);
            }
            if (_mainPanel != null && !_mainPanel.Children.Contains(_legendCanvas))
            {
                _mainPanel.SizeChanged += new SizeChangedEventHandler(_mainPanel_SizeChanged);

                _mainPanel.Children.Add(_legendCanvas);
                
            }

            // Visibility follows IsEnabled each time this runs.
            if (Legend.IsEnabled)
                Legend.Visibility = Visibility.Visible;
            else
                Legend.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// A Canvas does not size itself to its children, so its height is set to the legend's
        /// height plus its vertical margins: a 40-pixel legend with 5-pixel top and bottom margins
        /// gives 50.
        /// </summary>
        void Legend_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _legendCanvas.Height = e.NewSize.Height + (sender as Legend).Margin.Top + (sender as Legend).Margin.Bottom ;
            
        }

        /// <summary>
        /// Both the canvas and the current legend take the full panel width.
        /// </summary>
        void _mainPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _legendCanvas.Width = e.NewSize.Width;
            Legend.Width = e.NewSize.Width;
        }

        /// <summary>
        /// Does nothing without a legend.
        /// </summary>
        public void UpdateLegend()
        {
            if (Legend != null)
            {
                Legend.UpdateStateIndicators();
            }
        }

        private void RemoveLegend(Legend legend)
        {
            if(_legendCanvas.Children.Contains(legend))
            {
                _legendCanvas.Children.Remove(legend);
                // Removing with a new delegate instance works because delegates compare equal by
                // target and method.
                legend.SizeChanged -= new SizeChangedEventHandler(Legend_SizeChanged);
            }
        }

        #region Event bullets

        /// <summary>
        /// Backing list for chart-level bullets. AddChartEventBullets reads it on every AdjustParts
        /// pass.
        /// </summary>
        private ObservableCollection<EventBullet> _eventBullets = new ObservableCollection<EventBullet>();

        /// <summary>
        /// Event bullets
        /// </summary>
        [System.ComponentModel.Category("Data")]
        public ObservableCollection<EventBullet> EventBullets //for xaml usage
        {
            get
            {
                return _eventBullets;
            }
        }

        /// <summary>
        /// Only removals are handled here. Added bullets appear on the next AdjustParts pass. A
        /// Reset (Clear) carries no old items, so the chart's own bullets on the canvas, those
        /// with no graph, are the ones removed.
        /// </summary>
        private void _eventBullets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The Reset branch needs a canvas. For Remove and Replace, the old items go through
            // the call below, which ignores the null OldItems of Add and Reset.
            if (e.Action == NotifyCollectionChangedAction.Reset && ChartCanvas != null)
                RemoveEventBulletsFromCanvas(ChartCanvas.Children.OfType<EventBullet>().Where(b => b.Graph == null).ToList());
            RemoveEventBulletsFromCanvas(e.OldItems);
        }

        #endregion

        /// <summary>
        /// Invalidates the chart and every part that exists. The date axis and the graphs are
        /// invalidated through their own InvalidateEverything rather than a measure invalidation.
        /// </summary>
        private void InvalidateEverything()
        {
            InvalidateMeasure();
            InvalidateVisual();


            if (_plotArea != null)
                _plotArea.InvalidateMeasure();

            if (LeftValueAxis != null)
                LeftValueAxis.InvalidateMeasure();

            if (RightValueAxis != null)
                RightValueAxis.InvalidateMeasure();

            if (DateTimeAxis != null)
                DateTimeAxis.InvalidateEverything();

            if (LeftValueAxisGrid != null)
                LeftValueAxisGrid.InvalidateMeasure();

            if (RightValueAxisGrid != null)
                RightValueAxisGrid.InvalidateMeasure();

            if (DateTimeAxisGrid != null)
                DateTimeAxisGrid.InvalidateMeasure();

            foreach (var graph in Graphs)
                graph.InvalidateEverything();
        }

        public void Refresh()
        {
            if (this.IsLoaded)
            {
                InvalidateEverything();
            }
        }

        /// <summary>
        /// On any non-linear axis, returns the fill geometry of the nearest earlier graph in that
        /// axis's list that is visible. With graphs A, B, C where B is collapsed, C gets A's fill.
        /// Linear axes, the first graph, or no visible earlier graph give null.
        /// </summary>
        internal PathGeometry GetPreviousGraphFillVisual(Graph graph)
        {
            //get previous in list if its a stacked graph
            PathGeometry previousFillPath = null;
            ValueAxis axis = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis : RightValueAxis;
            if (axis.AxisType != ValueAxisType.Linear)
            {
                int index = axis.Graphs.IndexOf(graph);
                int i = index - 1;
                while (i > -1 && axis.Graphs[i].Visibility != Visibility.Visible) i--;
                if (i > -1)
                {
                    previousFillPath = axis.Graphs[i].GetGraphFillVisual();
                }
            }
            return previousFillPath;
        }

        /// <summary>
        /// Every axis type other than Linear counts as stacked.
        /// </summary>
        internal bool IsGraphStacked(Graph graph)
        {
            ValueAxis axis = graph.ValueAxis == GraphValueAxis.Left ? LeftValueAxis : RightValueAxis;
            if (axis.AxisType != ValueAxisType.Linear)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both Collapse and Show change visibility only when the owning chart is set, and they ask
        /// it to rebuild its grid layout so the remaining panes take up the space.
        /// </summary>
        public void Collapse()
        {
            if (StockChart != null)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                StockChart.SetupChartGrid();
            }
        }

        public void Show()
        {
            if (StockChart != null)
            {
                this.Visibility = System.Windows.Visibility.Visible;
                StockChart.SetupChartGrid();
            }
        }

        /// <summary>
        /// A null list is ignored. Every item must be an EventBullet, or the foreach cast throws,
        /// and the canvas must exist.
        /// </summary>
        internal void RemoveEventBulletsFromCanvas(System.Collections.IList bullets)
        {
            if (bullets != null)
            {
                foreach (EventBullet bullet in bullets)
                {
                    ChartCanvas.Children.Remove(bullet);
                }
            }
        }

        #region Dependency Property Definitions
        /// <summary>
        /// Most appearance and behaviour properties use the invalidate-measure-arrange callback, so
        /// a change leads to a measure pass in which AdjustParts copies the new brushes and sizes.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Chart), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty GridHeightProperty = DependencyProperty.Register("GridHeight", typeof(GridLength), typeof(Chart), new PropertyMetadata(new GridLength(1, GridUnitType.Star), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty PlotAreaMarginProperty = DependencyProperty.Register("PlotAreaMargin", typeof(Thickness), typeof(Chart), new PropertyMetadata(new Thickness(0), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty PlotAreaBackgroundProperty = DependencyProperty.Register("PlotAreaBackground", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty PlotAreaBorderBrushProperty = DependencyProperty.Register("PlotAreaBorderBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty PlotAreaBorderThicknessProperty = DependencyProperty.Register("PlotAreaBorderThickness", typeof(double), typeof(Chart), new PropertyMetadata(1d, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        /// <summary>
        /// The axis and grid properties have no change callback. Assigning a new axis or grid does
        /// not rebuild the canvas until setup runs again.
        /// </summary>
        public static readonly DependencyProperty DateTimeAxisProperty = DependencyProperty.Register("DateTimeAxis", typeof(DateTimeAxis), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftValueAxisProperty = DependencyProperty.Register("LeftValueAxis", typeof(ValueAxis), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftValueAxisGridProperty = DependencyProperty.Register("LeftValueAxisGrid", typeof(ValueGrid), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty RightValueAxisProperty = DependencyProperty.Register("RightValueAxis", typeof(ValueAxis), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty RightValueAxisGridProperty = DependencyProperty.Register("RightValueAxisGrid", typeof(ValueGrid), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty DateTimeAxisGridProperty = DependencyProperty.Register("DateTimeAxisGrid", typeof(DateTimeAxisGrid), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty MainDataSetProperty = DependencyProperty.Register("MainDataSet", typeof(DataSet), typeof(Chart), new PropertyMetadata(null, new PropertyChangedCallback(MainDataSetProperty_Changed)));

        public static readonly DependencyProperty IsDataGroupingEnabledProperty = DependencyProperty.Register("IsDataGroupingEnabled", typeof(bool), typeof(Chart), new PropertyMetadata(true, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        /// <summary>
        /// The MinValue and MaxValue defaults are exactly what DatesAreSet checks for, so the chart
        /// stays unbuilt until both dates are assigned.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(Chart), new PropertyMetadata(DateTime.MinValue, StartDateProperty_Changed));

        public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register("EndDate", typeof(DateTime), typeof(Chart), new PropertyMetadata(DateTime.MaxValue, EndDateProperty_Changed));

        public static readonly DependencyProperty ColumnWidthAllocationProperty = DependencyProperty.Register("ColumnWidthAllocation", typeof(double), typeof(Chart), new PropertyMetadata(0.8, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty IsInComparisonModeProperty = DependencyProperty.Register("IsInComparisonMode", typeof(bool), typeof(Chart), new PropertyMetadata(false, IsInComparisonModeProperty_Changed));

        public static readonly DependencyProperty RecalculateValuesProperty = DependencyProperty.Register("RecalculateValues", typeof(bool), typeof(Chart), new PropertyMetadata(false, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty RecalculateFromStartProperty = DependencyProperty.Register("RecalculateFromStart", typeof(bool), typeof(Chart), new PropertyMetadata(false, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty RecalculateFromDateTimeProperty = DependencyProperty.Register("RecalculateFromDateTime", typeof(DateTime?), typeof(Chart), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        /// <summary>
        /// NaN here means comparison graphs copy the line thickness of their main graph.
        /// </summary>
        public static readonly DependencyProperty ComparisonGraphLineThicknessProperty = DependencyProperty.Register("ComparisonGraphLineThickness", typeof(double), typeof(Chart), new PropertyMetadata(double.NaN, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty ComparisonGraphDashArrayProperty = DependencyProperty.Register("ComparisonGraphDashArray", typeof(DoubleCollection), typeof(Chart), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty ComparisonGraphUsesMainBrushProperty = DependencyProperty.Register("ComparisonGraphUsesMainBrush", typeof(bool), typeof(Chart), new PropertyMetadata(false, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty ShowEventBalloonsProperty = DependencyProperty.Register("ShowEventBalloons", typeof(bool), typeof(Chart), new PropertyMetadata(true, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        /// <summary>
        /// Compared against GroupingInterval to decide whether bullets are shown at all.
        /// </summary>
        public static readonly DependencyProperty EventBulletThresholdPeriodProperty = DependencyProperty.Register("EventBulletThresholdPeriod", typeof(DataGroupingInterval), typeof(Chart), new PropertyMetadata(DataGroupingInterval.Year, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletTypeProperty = DependencyProperty.Register("EventBulletType", typeof(EventBulletType), typeof(Chart), new PropertyMetadata(EventBulletType.Sign, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletFillProperty = DependencyProperty.Register("EventBulletFill", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));
        public static readonly DependencyProperty EventBulletHoverFillProperty = DependencyProperty.Register("EventBulletHoverFill", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 204, 0, 0)), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletStrokeProperty = DependencyProperty.Register("EventBulletStroke", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 171, 171, 171)), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletStrokeThicknessProperty = DependencyProperty.Register("EventBulletStrokeThickness", typeof(double), typeof(Chart), new PropertyMetadata(double.NaN, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletStrokeDashArrayProperty = DependencyProperty.Register("EventBulletStrokeDashArray", typeof(DoubleCollection), typeof(Chart), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletTextBrushProperty = DependencyProperty.Register("EventBulletTextBrush", typeof(Brush), typeof(Chart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletSizeProperty = DependencyProperty.Register("EventBulletSize", typeof(double), typeof(Chart), new PropertyMetadata(15.0, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        public static readonly DependencyProperty EventBulletOnAxisProperty = DependencyProperty.Register("EventBulletOnAxis", typeof(bool), typeof(Chart), new PropertyMetadata(false, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrange));

        /// <summary>
        /// "d" is the standard short date format string.
        /// </summary>
        public static readonly DependencyProperty EventBulletDateFormatStringProperty = DependencyProperty.Register("EventBulletDateFormatString", typeof(string), typeof(Chart), new PropertyMetadata("d"));

        /// <summary>
        /// No change callback: graphs and the legend react through the bindings that point at this
        /// property.
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register("CurrentDateTime", typeof(DateTime?), typeof(Chart), new PropertyMetadata(null));

        public static readonly DependencyProperty LegendProperty = DependencyProperty.Register("Legend", typeof(Legend), typeof(Chart), new PropertyMetadata(null, LegendProperty_Changed));
        #endregion
    }
}
