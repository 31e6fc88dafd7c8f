using System.Windows;
using System.Windows.Controls;
using AlvaTro.Windows.Stock.Data;
using System.ComponentModel;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Button control used to zoom the chart to predefined period of time
    /// </summary>
    public class PresetPeriodButton : Button
    {
        /// <summary>
        /// Identifies the <see cref="Interval"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(DataGroupingInterval), typeof(PresetPeriodButton), new PropertyMetadata(DataGroupingInterval.Year));
        /// <summary>
        /// Gets/sets the time increment to zoom in the chart
        /// </summary>
        [Category("Zoom")]
        public DataGroupingInterval Interval
        {
            get { return (DataGroupingInterval)this.GetValue(IntervalProperty); }
            set { this.SetValue(IntervalProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Quantity"/> dependency property
        /// </summary>
        public static readonly DependencyProperty QuantityProperty =
            DependencyProperty.Register("Quantity", typeof(double), typeof(PresetPeriodButton), new PropertyMetadata(0.0));
        /// <summary>
        /// Gets/sets the number of time increments to zoom the chart by
        /// </summary>
        [Category("Zoom")]
        public double Quantity
        {
            get { return (double)this.GetValue(QuantityProperty); }
            set { this.SetValue(QuantityProperty, value); }
        }
    }
}
