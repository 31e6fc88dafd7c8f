/*
 * Lets the user set the visible date range of its parent StockChart, either by clicking
 * preset-period buttons or by typing start and end dates into two text boxes. Preset buttons live
 * in an observable collection whose change handler hooks each button's Click to preset_Click and
 * mirrors the collection into the template's panel; a click runs Zoom, which rewrites the chart's
 * StartDate or EndDate, then raises PresetPeriodChangeCompleted. The text boxes are two-way bound
 * to the chart's dates through a converter whose parameter is the calculated format string, taken
 * from DateFormatString if set or else derived from the chart's data precision. Bindings are
 * rebuilt when the chart is assigned, when the template is applied and when the calculated format
 * changes, and box widths are recomputed on the last two, because each needs both the chart and
 * the template parts.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Control for selecting the displayed period
    /// </summary>
    [TemplatePart(Name = "PART_DateSizerInput", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_PresetPeriodPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_StartDateInput", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_EndDateInput", Type = typeof(TextBox))]
    [System.Windows.Markup.ContentProperty("PresetPeriods")]
    public class PeriodSelector : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodSelector"/> class.
        /// </summary>
        public PeriodSelector()
        {
            // Makes the theme style keyed to PeriodSelector apply, which is what supplies the
            // template containing the PART_ elements looked up in OnApplyTemplate.
            this.DefaultStyleKey = typeof(PeriodSelector);
            // Subscribing here means buttons given in XAML (PresetPeriods is the content property)
            // get their Click hooked before any template exists; they are placed into the panel
            // later, when OnApplyTemplate adds the whole collection.
            _presetPeriods.CollectionChanged += new NotifyCollectionChangedEventHandler(_presetPeriods_CollectionChanged);
        }


        void _presetPeriods_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are detached before new ones are attached, so a Replace action unhooks the
            // outgoing button and hooks the incoming one. Every item must be a PresetPeriodButton
            // or the cast in the loop throws. A Reset (Clear) carries no old items, so the buttons
            // still in the panel are the ones detached.
            if (e.Action == NotifyCollectionChangedAction.Reset && _presetPeriodPanel != null)
            {
                // Copied to a list first, so the panel's Children can be changed while the buttons
                // are walked; only PresetPeriodButton children are taken, so any other element the
                // template puts in the panel stays.
                var removed = _presetPeriodPanel.Children.OfType<PresetPeriodButton>().ToList();
                foreach (PresetPeriodButton presetButton in removed)
                {
                    presetButton.Click -= new RoutedEventHandler(preset_Click);
                }
                RemovePresetPeriodsFromPanel(removed);
            }
            if (e.OldItems != null)
            {
                foreach (PresetPeriodButton presetButton in e.OldItems)
                {
                    presetButton.Click -= new RoutedEventHandler(preset_Click);
                }
                // Buttons not found in the panel are skipped, and before the template is applied
                // the panel is null and only the Click handlers are removed.
                RemovePresetPeriodsFromPanel(e.OldItems);
            }
            if (e.NewItems != null)
            {
                foreach (PresetPeriodButton presetButton in e.NewItems)
                {
                    presetButton.Click += new RoutedEventHandler(preset_Click);
                }
                // Before OnApplyTemplate the panel is null, so new buttons are only hooked here
                // and are added to the panel once the template is applied.
                AddPresetPeriodsToPanel(e.NewItems);
            }
        }



        /// <summary>
        /// Handles the <see cref="PresetPeriodChangeCompleted"/> event
        /// </summary>
        public event EventHandler<DateChangeCompletedEventArgs> PresetPeriodChangeCompleted;

        /// <summary>
        /// Raises the <see cref="PresetPeriodChangeCompleted"/> event
        /// </summary>
        /// <param name="sender">The object initiating the event</param>
        /// <param name="e">Event parameter</param>
        protected virtual void OnPresetPeriodChangeCompleted(object sender, DateChangeCompletedEventArgs e)
        {
            // With no subscribers nothing is raised; the sender passed on is whatever the caller
            // gives, which from preset_Click is the clicked button rather than this selector.
            if (PresetPeriodChangeCompleted != null)
            {
                PresetPeriodChangeCompleted(sender, e);
            }
        }

        private void preset_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons in PresetPeriods are subscribed to this handler, so sender is always a
            // PresetPeriodButton.
            PresetPeriodButton pb = (PresetPeriodButton)sender;
            // Zoom may leave the dates unchanged (no chart, or dates at DateTime.MinValue or
            // MaxValue), yet the event below still fires whenever a chart exists.
            Zoom(pb.Interval, pb.Quantity);
            if (StockChart != null)
            {
                // The dates are read after Zoom, so the event reports the resulting range rather
                // than the previous one.
                this.OnPresetPeriodChangeCompleted(sender, new DateChangeCompletedEventArgs(StockChart.StartDate, StockChart.EndDate));
            }
        }


        /// <summary>
        /// Assigned through the internal setter of StockChart, which also wires the precision
        /// binding and the text-box bindings.
        /// </summary>
        private StockChart _stockChart;

        /// <summary>
        /// Gets the parent StockChart
        /// </summary>
        public StockChart StockChart
        {
            get { return _stockChart; }
            internal set
            {
                _stockChart = value;
                // Binds DataPrecision to the chart's MainDataSet.DataPrecision, so a precision
                // change there runs DataPrecisionProperty_Changed and recomputes the date format.
                Binding b = new Binding();
                b.Source = _stockChart;
                b.Path = new PropertyPath("MainDataSet.DataPrecision");
                this.SetBinding(PeriodSelector.DataPrecisionProperty, b);

                // The text boxes must be rebound because their binding source is the chart; if the
                // template is not applied yet the boxes are null, nothing happens here, and
                // OnApplyTemplate binds them later.
                SetTextBoxBindings();
            }
        }


        /// <summary>
        /// Identifies the <see cref="CalculatedDateFormatString"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CalculatedDateFormatStringProperty = DependencyProperty.Register(
            "CalculatedDateFormatString",
            typeof(string),
            typeof(PeriodSelector),
            new PropertyMetadata("G", new PropertyChangedCallback(CalculatedDateFormatStringProperty_Changed)));

        /// <summary>
        /// Gets the DateTime format string (based on chart data and <see cref="DateFormatStringProperty"/>)
        /// </summary>
        public string CalculatedDateFormatString
        {
            // There is no public setter; the value is written only by
            // SetCalculatedDateFormatString and DateFormatStringProperty_Changed, and starts as
            // "G" (general date, long time).
            get { return (string)this.GetValue(CalculatedDateFormatStringProperty); }
        }

        private static void CalculatedDateFormatStringProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Widths depend on the length of the formatted text, and the bindings must be rebuilt
            // because the format is captured as ConverterParameter when a binding is created, so
            // existing bindings keep the old one.
            PeriodSelector periodSelector = (PeriodSelector)d;
            periodSelector.SetTextBoxSizes();
            periodSelector.SetTextBoxBindings();
            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual(d, e);
        }

        /// <summary>
        /// Identifies the <see cref="DateFormatString"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DateFormatStringProperty = DependencyProperty.Register(
            "DateFormatString",
            typeof(string),
            typeof(PeriodSelector),
            new PropertyMetadata(null, new PropertyChangedCallback(DateFormatStringProperty_Changed)));

        /// <summary>
        /// Gets/sets the DateTime format string to use when displaying the dates.
        /// If not set the value will be automatically calculated.
        /// </summary>
        public string DateFormatString
        {
            get { return (string)this.GetValue(DateFormatStringProperty); }
            set { this.SetValue(DateFormatStringProperty, value); }
        }

        private static void DateFormatStringProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A non-null value is copied straight into CalculatedDateFormatString; setting it back
            // to null leaves the last calculated format until DataPrecision changes or
            // SetTextBoxSizes recomputes it, and an empty string is copied here but treated as
            // unset by SetCalculatedDateFormatString on the next recompute.
            if (e.NewValue != null)
            {
                ((PeriodSelector)d).SetValue(PeriodSelector.CalculatedDateFormatStringProperty, e.NewValue);
            }
            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual(d, e);
        }


        /// <summary>
        /// Identifies the <see cref="DataPrecisionProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DataPrecisionProperty = DependencyProperty.Register(
            "DataPrecision",
            typeof(DataGroupingInterval),
            typeof(PeriodSelector),
            new PropertyMetadata(DataGroupingInterval.Raw, new PropertyChangedCallback(DataPrecisionProperty_Changed)));

        /// <summary>
        /// Gets the resolution of the date-column.
        /// (This is a read-only property, and simply reflects the value of the parent StockChart's corresponding value, it's included here as a convenient property to bind to.)
        /// </summary>
        public DataGroupingInterval DataPrecision
        {
            get { return (DataGroupingInterval)this.GetValue(DataPrecisionProperty); }
            // Normally driven by the one-way binding set in the StockChart setter; calling this
            // setter puts a local value in place of that binding.
            set { this.SetValue(DataPrecisionProperty, value); }
        }

        /// <summary>
        /// Event handler for when the value of <see cref="DataPrecisionProperty"/> changes
        /// </summary>
        private static void DataPrecisionProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PeriodSelector periodSelector = (PeriodSelector)d;
            // A precision change can switch between date and time patterns, so the calculated
            // format is refreshed, which in turn rebuilds sizes and bindings through its own
            // change callback.
            periodSelector.SetCalculatedDateFormatString();
        }

        private void SetCalculatedDateFormatString()
        {
            // An explicit non-empty DateFormatString always wins; otherwise the format is chosen
            // from the current precision.
            if (!string.IsNullOrEmpty(DateFormatString))
                this.SetValue(PeriodSelector.CalculatedDateFormatStringProperty, DateFormatString);
            else
                this.SetValue(PeriodSelector.CalculatedDateFormatStringProperty, GetPresetDateFormatString(DataPrecision));
        }

        private string GetPresetDateFormatString(DataGroupingInterval precision)
        {
            // Without a chart or data set there is no data span to inspect, so the general "G"
            // pattern is used.
            if(_stockChart == null || _stockChart.MainDataSet == null)
                return "G";

            switch (precision)
            {
                // The day-or-more test uses the span of the Raw aggregate for every precision
                // here, not the aggregate of the current precision.
                case DataGroupingInterval.Raw:
                case DataGroupingInterval.HundredMilliseconds:
                case DataGroupingInterval.Second:
                case DataGroupingInterval.FiveSeconds:
                case DataGroupingInterval.FifteenSeconds:
                    // Sub-minute precision: data spanning a day or more needs the date too, so
                    // "G"; e.g. raw data from 09:00 to 17:30 on one day spans about 0.35 days and
                    // gets "T", time with seconds only.
                    if ((StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].EndDate - StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].StartDate).TotalDays >= 1)
                        return "G";
                    return "T"; // long-time-pattern
                // Minute to six-hour precision drops seconds: "g" (short date and short time) for
                // a span of a day or more, else "t"; e.g. six-hour data over a week gives "g".
                case DataGroupingInterval.Minute:
                case DataGroupingInterval.FiveMinutes:
                case DataGroupingInterval.FifteenMinutes:
                case DataGroupingInterval.Hour:
                case DataGroupingInterval.SixHours:
                    if ((StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].EndDate - StockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].StartDate).TotalDays >= 1)
                        return "g";
                    return "t"; // short-time-pattern
                case DataGroupingInterval.Day:
                case DataGroupingInterval.Week:
                case DataGroupingInterval.Month:
                case DataGroupingInterval.Quarter:
                case DataGroupingInterval.Year:
                // Day and coarser precisions, and any value not listed, show the short date "d"
                // with no time part.
                default:
                    return "d";
            }
        }

        #region TextBoxes

        /// <summary>
        /// _dateSizerInput is never bound; it only holds a formatted sample date so its measured
        /// width can size the two date boxes.
        /// </summary>
        private TextBox _dateSizerInput;
        private TextBox _startDateInput;
        private TextBox _endDateInput;

        /// <summary>
        /// Overloads the <see cref="Control.OnApplyTemplate"/> method to find the template parts and attach handlers for the <see cref="System.Windows.UIElement.LostFocus"/> events of the date inputs
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Each template part is optional: a missing part leaves its field null and the null
            // checks below skip it, while a part of the wrong type makes the cast throw.
            base.OnApplyTemplate();

            _dateSizerInput = (TextBox)TreeHelper.TemplateFindName("PART_DateSizerInput", this);

            _startDateInput = (TextBox)TreeHelper.TemplateFindName("PART_StartDateInput", this);
            if (_startDateInput != null)
            {
                _startDateInput.LostFocus += new RoutedEventHandler(_startDateInput_LostFocus);        
            }

            _endDateInput = (TextBox)TreeHelper.TemplateFindName("PART_EndDateInput", this);
            if (_endDateInput != null)
            {
                _endDateInput.LostFocus += new RoutedEventHandler(_endDateInput_LostFocus);
            }

            // Sizing runs first because it recomputes CalculatedDateFormatString, so the bindings
            // built next carry the current format.
            SetTextBoxSizes();
            SetTextBoxBindings();


            // The panel is found only now, so buttons added to PresetPeriods before the template
            // was applied are put into it here; the Contains check in AddPresetPeriodsToPanel
            // keeps any button from being added twice.
            _presetPeriodPanel = (Panel)TreeHelper.TemplateFindName("PART_PresetPeriodPanel", this);
            AddPresetPeriodsToPanel(PresetPeriods);
        }

        void _startDateInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that does not parse as a date in the current culture is discarded by pulling
            // the chart's StartDate back into the box; parseable text is left for the two-way
            // binding to write to the chart.
            if (!DateTime.TryParse(_startDateInput.Text, out _)) // CurrentCulture
            {
                _startDateInput.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        void _endDateInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same as the start box: unparseable text is replaced with the chart's current
            // EndDate.
            if (!DateTime.TryParse(_endDateInput.Text, out _)) // CurrentCulture
            {
                _endDateInput.GetBindingExpression(TextBox.TextProperty).UpdateTarget(); 
            }
        }

        private void SetTextBoxSizes()
        {
            // Does nothing until the template supplies the sizer box, and assumes the start and
            // end boxes exist whenever the sizer does.
            if (_dateSizerInput != null)
            {
                // Makes sure the sample below is formatted with the current format even when this
                // runs from OnApplyTemplate before any precision change.
                SetCalculatedDateFormatString();

                _dateSizerInput.Measure(new Size(0, double.PositiveInfinity));
                // Day 30, month 12 and times like 22:22:22.999 give two-digit fields and a wide
                // fraction, so the sample is as long as a date in this format usually gets under
                // the current culture.
                _dateSizerInput.Text = new DateTime(2008, 12, 30, 22, 22, 22, 999).ToString(CalculatedDateFormatString); // culture
                // Measured again with unbounded space after the text is set, so DesiredSize is the
                // natural width of the sample text.
                _dateSizerInput.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Adds a 10% margin: a sample measuring 120 wide gives both boxes a width of 132.
                _startDateInput.Width = _dateSizerInput.DesiredSize.Width * 1.1;
                _endDateInput.Width = _startDateInput.Width;
            }
        }

        private void SetTextBoxBindings()
        {
            if (this.StockChart != null)
            {
                if (_startDateInput != null)
                {
                    // The old binding is cleared before the new one is set, so only one binding,
                    // carrying the latest ConverterParameter, stays on the box.
                    BindingOperations.ClearBinding(_startDateInput, TextBox.TextProperty);
                    Binding b = new Binding();
                    b.Source = this.StockChart;
                    b.Path = new PropertyPath("StartDate");
                    // TwoWay lets typed text be converted back and written to the chart's
                    // StartDate, while chart changes update the text.
                    b.Mode = BindingMode.TwoWay;
                    b.Converter = new DateTimeToFormattedStringValueConverter();
                    b.ConverterParameter = CalculatedDateFormatString;
                    _startDateInput.SetBinding(TextBox.TextProperty, b);
                }
                if (_endDateInput != null)
                {
                    BindingOperations.ClearBinding(_endDateInput, TextBox.TextProperty);
                    Binding b = new Binding();
                    b.Source = this.StockChart;
                    b.Path = new PropertyPath("EndDate");
                    b.Mode = BindingMode.TwoWay;
                    b.Converter = new DateTimeToFormattedStringValueConverter();
                    // Same converter and format as the start box, so both boxes always show dates
                    // in one format.
                    b.ConverterParameter = CalculatedDateFormatString;
                    _endDateInput.SetBinding(TextBox.TextProperty, b);
                }
            }
        }

        #endregion

        #region PresetPeriodPanel

        /// <summary>
        /// Null until OnApplyTemplate finds PART_PresetPeriodPanel; the add and remove helpers do
        /// nothing while it is null.
        /// </summary>
        private Panel _presetPeriodPanel;

        /// <summary>
        /// The collection instance is never replaced (the property has only a getter), so the
        /// CollectionChanged handler attached in the constructor covers every button ever added.
        /// </summary>
        private ObservableCollection<PresetPeriodButton> _presetPeriods = new ObservableCollection<PresetPeriodButton>();
        /// <summary>
        /// Gets the collection of preset-period-buttons
        /// </summary>
        public ObservableCollection<PresetPeriodButton> PresetPeriods
        {
            get { return _presetPeriods; }
        }

        private void RemovePresetPeriodsFromPanel(System.Collections.IList presets)
        {
            if (_presetPeriodPanel != null)
            {
                foreach (PresetPeriodButton preset in presets)
                {
                    // Removing a button that is not in the panel is skipped, so detaching the same
                    // button twice does no harm.
                    if (_presetPeriodPanel.Children.Contains(preset))
                        _presetPeriodPanel.Children.Remove(preset);
                }
            }
        }
        private void AddPresetPeriodsToPanel(System.Collections.IList presets)
        {
            if (_presetPeriodPanel != null)
            {
                foreach (PresetPeriodButton preset in presets)
                {
                    // Guards against adding a button twice, which can happen when OnApplyTemplate
                    // re-adds the collection to a panel that already holds some of its buttons.
                    if (!_presetPeriodPanel.Children.Contains(preset))
                        _presetPeriodPanel.Children.Add(preset);
                }
            }
        }
        #endregion

        #region Zooming

        /// <summary>
        /// Identifies the <see cref="ZoomToEnd"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ZoomToEndProperty =
            DependencyProperty.Register("ZoomToEnd", typeof(bool), typeof(PeriodSelector),
            new PropertyMetadata(true, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        /// <summary>
        /// Gets/sets whether the valid period will start at the end of the full data-set
        /// </summary>
        public bool ZoomToEnd
        {
            // True keeps EndDate and moves StartDate back by the preset length; false keeps
            // StartDate and moves EndDate forward.
            get { return (bool)this.GetValue(ZoomToEndProperty); }
            set { this.SetValue(ZoomToEndProperty, value); }
        }

        /// <summary>
        /// The quantity picks the mode: NaN means the whole raw data range, 0 means from the start
        /// of the current interval up to EndDate, and any other value is a count of intervals
        /// applied from one end.
        /// </summary>
        private void Zoom(DataGroupingInterval interval, double quantity)
        {
            // Nothing happens without a chart or while either date sits at DateTime.MinValue or
            // MaxValue, so the Add calls below never start from those extremes.
            if (_stockChart != null && _stockChart.StartDate > DateTime.MinValue && _stockChart.EndDate < DateTime.MaxValue)
            {
                if (double.IsNaN(quantity)) // max zoom preset
                {
                    // This is the only mode here that sets both dates, and both assignments happen
                    // between raising and lowering IsDateChangeInProgress.
                    _stockChart.IsDateChangeInProgress = true;
                    _stockChart.StartDate = _stockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].StartDate;
                    _stockChart.EndDate = _stockChart.MainDataSet.AggregateData[DataGroupingInterval.Raw].EndDate;
                    _stockChart.IsDateChangeInProgress = false;
                }
                else if (quantity == 0) // interval to date presets (i.e. MonthToDate, because quantity = 0)
                {
                    // EndDate is kept and StartDate becomes the value GetGroupingDateTime returns
                    // for EndDate and the interval; ZoomToEnd is ignored in this mode.
                    _stockChart.StartDate = DateTimeExtensions.GetGroupingDateTime(_stockChart.EndDate, interval);
                }
                // add/subtract presets
                else
                {
                    // Year, Quarter and Month truncate the quantity to an int (1.5 years becomes 1
                    // year), while the other intervals keep fractions; a negative quantity
                    // reverses the direction, and intervals not listed leave the dates unchanged.
                    switch (interval)
                    {
                        case DataGroupingInterval.Year:
                            // With ZoomToEnd and quantity 2, an EndDate of 31 March gives a
                            // StartDate of 31 March two years earlier.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddYears(-(int)quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddYears((int)quantity); }
                            break;
                        case DataGroupingInterval.Quarter:
                            // A quarter is counted as three months: quantity 2 moves the date by 6
                            // months.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMonths(-(int)quantity * 3); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMonths((int)quantity * 3); }
                            break;
                        case DataGroupingInterval.Month:
                            // AddMonths clamps to the last valid day: an EndDate of 31 March with
                            // quantity 1 gives a StartDate at the end of February.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMonths(-(int)quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMonths((int)quantity); }
                            break;
                        case DataGroupingInterval.Week:
                            // Weeks become days and keep fractions: quantity 1.5 moves the date by
                            // 10.5 days.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddDays(-quantity * 7); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddDays(quantity * 7); }
                            break;
                        case DataGroupingInterval.Day:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddDays(-quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddDays(quantity); }
                            break;
                        case DataGroupingInterval.SixHours:
                            // Quantity 4 of six-hour intervals moves the date by 24 hours.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddHours(-quantity * 6); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddHours(quantity * 6); }
                            break;
                        case DataGroupingInterval.Hour:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddHours(-quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddHours(quantity); }
                            break;
                        case DataGroupingInterval.FifteenMinutes:
                            // Quantity 2 of fifteen-minute intervals moves the date by 30 minutes.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMinutes(-quantity * 15); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMinutes(quantity * 15); }
                            break;
                        case DataGroupingInterval.FiveMinutes:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMinutes(-quantity * 5); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMinutes(quantity * 5); }
                            break;
                        case DataGroupingInterval.Minute:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMinutes(-quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMinutes(quantity); }
                            break;
                        case DataGroupingInterval.FifteenSeconds:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddSeconds(-quantity * 15); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddSeconds(quantity * 15); }
                            break;
                        case DataGroupingInterval.FiveSeconds:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddSeconds(-quantity * 5); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddSeconds(quantity * 5); }
                            break;
                        case DataGroupingInterval.Second:
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddSeconds(-quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddSeconds(quantity); }
                            break;
                        case DataGroupingInterval.HundredMilliseconds:
                            // Quantity 5 of hundred-millisecond intervals moves the date by half a
                            // second.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMilliseconds(-quantity * 100); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMilliseconds(quantity * 100); }
                            break;
                        case DataGroupingInterval.Raw:
                            // Raw precision counts the quantity directly in milliseconds.
                            if (ZoomToEnd) { _stockChart.StartDate = _stockChart.EndDate.AddMilliseconds(-quantity); }
                            else { _stockChart.EndDate = _stockChart.StartDate.AddMilliseconds(quantity); }
                            break;
                    }
                }
            }
        }

        #endregion


        #region Custom

        /// <summary>
        /// Identifies the <see cref="IsCustomPeriodEnabled"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsCustomPeriodEnabledProperty = DependencyProperty.Register(
            "IsCustomPeriodEnabled",
            typeof(bool),
            typeof(PeriodSelector),
            new PropertyMetadata(true, new PropertyChangedCallback(IsCustomPeriodEnabledProperty_Changed)));

        /// <summary>
        /// Gets/sets whether or not to allow the user to edit the dates manually
        /// </summary>
        public bool IsCustomPeriodEnabled
        {
            get { return (bool)this.GetValue(IsCustomPeriodEnabledProperty); }
            set { this.SetValue(IsCustomPeriodEnabledProperty, value); }
        }

        private static void IsCustomPeriodEnabledProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PeriodSelector ps = (PeriodSelector)d;
            // True shows the custom period editor and false collapses it so it takes no layout
            // space; CustomPeriodVisibility can still be set on its own afterwards.
            ps.CustomPeriodVisibility = (bool)e.NewValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Identifies the <see cref="CustomPeriodVisibility"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CustomPeriodVisibilityProperty =
            DependencyProperty.Register("CustomPeriodVisibility", typeof(Visibility), typeof(PeriodSelector),
            new PropertyMetadata(Visibility.Visible, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets/sets the visibility of the custom period editing panel
        /// </summary>
        public Visibility CustomPeriodVisibility
        {
            get { return (Visibility)this.GetValue(CustomPeriodVisibilityProperty); }
            set { this.SetValue(CustomPeriodVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="CustomPeriodLabelText"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CustomPeriodLabelTextProperty =
            DependencyProperty.Register("CustomPeriodLabelText", typeof(string), typeof(PeriodSelector),
            new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        /// <summary>
        /// Gets/sets the label text that is displayed before the custom period fields
        /// </summary>
        public string CustomPeriodLabelText
        {
            get { return (string)this.GetValue(CustomPeriodLabelTextProperty); }
            set { this.SetValue(CustomPeriodLabelTextProperty, value); }
        }

        #endregion

        #region Preset

        /// <summary>
        /// Identifies the <see cref="PresetPeriodLabelText"/> dependency property
        /// </summary>
        public static readonly DependencyProperty PresetPeriodLabelTextProperty =
            DependencyProperty.Register("PresetPeriodLabelText", typeof(string), typeof(PeriodSelector),
            new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        /// <summary>
        /// Gets/sets the label text that is displayed before the preset period buttons
        /// </summary>
        public string PresetPeriodLabelText
        {
            get { return (string)this.GetValue(PresetPeriodLabelTextProperty); }
            set { this.SetValue(PresetPeriodLabelTextProperty, value); }
        }


        #endregion
    }
}
