/*
 * Lets the user pick a stock chart's main data set in a combo box and shows its comparison data
 * sets in a list box, both fed from collections the chart holds. StockChart has to be assigned
 * before the template is applied: OnApplyTemplate finds the two template parts, binds their items
 * to the chart's collections, hooks collection-change handlers and two-way binds MainDataSet to
 * the chart's MainDataSet. A combo box selection writes the chosen wrapper's DataSet into
 * MainDataSet, and a value arriving from the chart is mapped back to the matching wrapper. Each
 * selector's visibility follows its item count and is recomputed whenever a collection changes.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using AlvaTro.Windows.Stock.Data;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    public class DataSetSelector : Control
    {
        /// <summary>
        /// Template parts found by name in OnApplyTemplate; both stay null until a template is
        /// applied.
        /// </summary>
        private ComboBox _mainDataSetSelector;
        private ListBox _comparisonDataSetSelector;

        /// <summary>
        /// Source of the selector collections and of the MainDataSet binding; it is only read into
        /// bindings when the template is applied, so assigning it later binds nothing until the
        /// template is applied again.
        /// </summary>
        private StockChart _stockChart;

        #region Dependency properties registration

        /// <summary>
        /// Two-way bound to the chart's MainDataSet in BindDataSets; its callback keeps the combo
        /// box selection in step with values set from outside.
        /// </summary>
        public static readonly DependencyProperty MainDataSetProperty = DependencyProperty.Register("MainDataSet"
                                                                                                        , typeof(DataSet)
                                                                                                        , typeof(DataSetSelector)
                                                                                                        , new PropertyMetadata(null
                                                                                                        , new PropertyChangedCallback(MainDataSetProperty_Changed)));

        /// <summary>
        /// Both title properties hand their changes to ElementInvalidator's shared callback instead
        /// of handling them here.
        /// </summary>
        public static readonly DependencyProperty MainDataSetSelectorTitleProperty = DependencyProperty.Register("MainDataSetSelectorTitle"
                                                                                                                        , typeof(string)
                                                                                                                        , typeof(DataSetSelector)
                                                                                                                        , new PropertyMetadata(null
                                                                                                                        , new PropertyChangedCallback(ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual)));

        public static readonly DependencyProperty ComparisonDataSetSelectorTitleProperty = DependencyProperty.Register("ComparisonDataSetSelectorTitle"
                                                                                                                        , typeof(string)
                                                                                                                        , typeof(DataSetSelector)
                                                                                                                        , new PropertyMetadata(null
                                                                                                                        , new PropertyChangedCallback(ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual)));

        #endregion

        #region Static constructor

        static DataSetSelector()
        {
            // Overrides the Width default for this type only, so a selector with no Width set gets
            // 180 while other controls keep their own default.
            FrameworkPropertyMetadata widthPropertyMetadata = new FrameworkPropertyMetadata();
            widthPropertyMetadata.DefaultValue = 180.0;

            WidthProperty.OverrideMetadata(typeof(DataSetSelector), widthPropertyMetadata);
        }

        #endregion

        #region Constructors

        public DataSetSelector()
        {
            this.DefaultStyleKey = typeof(DataSetSelector);
        }

        #endregion

        #region Override methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The casts require the template to supply a ComboBox and a ListBox under exactly
            // these part names.
            _mainDataSetSelector = (ComboBox)TreeHelper.TemplateFindName("PART_MainDataSetSelector", this);
            _comparisonDataSetSelector = (ListBox)TreeHelper.TemplateFindName("PART_ComparisonDataSetSelector", this);

            _mainDataSetSelector.SelectionChanged += new SelectionChangedEventHandler(_mainDataSetSelector_SelectionChanged);

            // Binding runs before SetVisibilities, which reads both parts and the chart's
            // collections, so the parts must already be found.
            BindDataSets();

            SetVisibilities();
        }

        void _mainDataSetSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection brings no added items; MainDataSet then keeps its last value
            // instead of becoming null.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Items are DataSetWrapper objects, so the wrapper's DataSet is taken; through the
                // two-way binding this value reaches the chart, and the change callback then finds
                // the item that is already selected.
                MainDataSet = ((DataSetWrapper)e.AddedItems[0]).DataSet;
            }
        }

        #endregion

        #region Properties

        internal StockChart StockChart
        {
            get { return _stockChart; }
            set { _stockChart = value; }
        }

        public DataSet MainDataSet
        {
            get { return (DataSet)GetValue(MainDataSetProperty); }
            set { SetValue(MainDataSetProperty, value); }
        }

        /// <summary>
        /// Pushes MainDataSet changes back into the combo box by finding the wrapper whose DataSet
        /// matches; a null value, no match or no combo box yet leaves the current selection alone.
        /// Once the template is applied, the binding to the chart selects the matching item.
        /// </summary>
        private static void MainDataSetProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSetSelector dataSetSelector = (DataSetSelector)d;

            var newDataSet = e.NewValue as DataSet;

            if (newDataSet != null && dataSetSelector._mainDataSetSelector != null)
            {
                foreach (DataSetWrapper item in dataSetSelector._mainDataSetSelector.Items)
                {
                    if (item.DataSet == newDataSet)
                    {
                        dataSetSelector._mainDataSetSelector.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        public string MainDataSetSelectorTitle
        {
            get { return (string)GetValue(MainDataSetSelectorTitleProperty); }
            set { SetValue(MainDataSetSelectorTitleProperty, value); }
        }

        public string ComparisonDataSetSelectorTitle
        {
            get { return (string)GetValue(ComparisonDataSetSelectorTitleProperty); }
            set { SetValue(ComparisonDataSetSelectorTitleProperty, value); }
        }

        #endregion

        #region Helper methods

        private void BindDataSets()
        {
            // With no chart assigned, nothing is bound and the selectors keep whatever the
            // template gives them.
            if (this.StockChart != null)
            {
                if (_mainDataSetSelector != null)
                {
                    _mainDataSetSelector.DataContext = this;

                    // this binding is for the list of main data sets
                    Binding mainDataSetSelectorBinding = new Binding();

                    // The collection itself is the source with no path, so ItemsSource is that
                    // collection and additions or removals show through its own change
                    // notifications.
                    mainDataSetSelectorBinding.Source = _stockChart._mainSelectorDataSets;

                    _mainDataSetSelector.SetBinding(ItemsControl.ItemsSourceProperty, mainDataSetSelectorBinding);

                    // Visibility depends on the item count, so it is recomputed whenever the
                    // collection changes, not only when the template is applied. The handler is
                    // removed first, so a template applied again does not add it twice.
                    _stockChart._mainSelectorDataSets.CollectionChanged -= new NotifyCollectionChangedEventHandler(_mainSelectorDataSets_CollectionChanged);
                    _stockChart._mainSelectorDataSets.CollectionChanged += new NotifyCollectionChangedEventHandler(_mainSelectorDataSets_CollectionChanged);

                    Binding mainDataSetBinding = new Binding();
                    // The chart is the binding source: its MainDataSet flows into this control,
                    // and the user's choice flows back out.
                    mainDataSetBinding.Source = _stockChart;
                    mainDataSetBinding.Mode = BindingMode.TwoWay;
                    mainDataSetBinding.Path = new PropertyPath("MainDataSet");

                    // Setting this binding replaces any value assigned to MainDataSet earlier, so
                    // the chart's value wins once the template is applied.
                    this.SetBinding(MainDataSetProperty, mainDataSetBinding);
                }

                if (_comparisonDataSetSelector != null)
                {
                    _comparisonDataSetSelector.DataContext = this;

                    // this binding is for the list of comparison datasets
                    Binding comparisonDataSetSelectorBinding = new Binding();

                    comparisonDataSetSelectorBinding.Source = _stockChart._comparisonSelectorDataSets;

                    _comparisonDataSetSelector.SetBinding(ItemsControl.ItemsSourceProperty, comparisonDataSetSelectorBinding);

                    // Same remove-then-add pattern as for the main collection, so a repeated
                    // template application leaves one handler attached.
                    _stockChart._comparisonSelectorDataSets.CollectionChanged -= new NotifyCollectionChangedEventHandler(_comparisonSelectorDataSets_CollectionChanged);
                    _stockChart._comparisonSelectorDataSets.CollectionChanged += new NotifyCollectionChangedEventHandler(_comparisonSelectorDataSets_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// Both handlers only recompute visibility; the items themselves follow through the
        /// ItemsSource bindings.
        /// </summary>
        void _comparisonSelectorDataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetVisibilities();
        }

        void _mainSelectorDataSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetVisibilities();
        }

        /// <summary>
        /// Reads _stockChart and both template parts directly, so it relies on StockChart being set
        /// and the parts being found.
        /// </summary>
        private void SetVisibilities()
        {
            // The combo box needs at least two entries to offer a choice: with one main data set
            // it is collapsed, with two it is shown.
            if (_stockChart._mainSelectorDataSets.Count > 1)
            {
                _mainDataSetSelector.Visibility = Visibility.Visible;
            }
            else
            {
                _mainDataSetSelector.Visibility = Visibility.Collapsed;
            }

            // The comparison list shows as soon as it has one entry: zero collapses it, one makes
            // it visible.
            if (_stockChart._comparisonSelectorDataSets.Count > 0)
            {
                _comparisonDataSetSelector.Visibility = Visibility.Visible;
            }
            else
            {
                _comparisonDataSetSelector.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
