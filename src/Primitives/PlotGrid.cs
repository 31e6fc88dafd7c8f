/*
 * Holds the look shared by the grids behind the graphs: line brush, thickness, dash pattern and a
 * brush for alternate bands. Each is a dependency property registered with the same change
 * callback. The class overrides no layout and adds no children, so these values take effect only
 * where a derived panel reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Base of the grids drawn behind the graphs: the look of their lines and of every other band.
    /// </summary>
    public class PlotGrid : Panel
    {
        /// <summary>
        /// The default light grey brush is one instance held by the metadata and shared by every
        /// grid that leaves Stroke unset.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(PlotGrid), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 224, 224, 224)), ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// The literal 1.0 keeps the default of type double, as the registration requires; an int
        /// literal would make it throw.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(PlotGrid), new PropertyMetadata(1.0, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// A null default means the metadata shares no DoubleCollection between grids; each grid
        /// that wants dashes assigns its own collection.
        /// </summary>
        public static readonly DependencyProperty DashArrayProperty = DependencyProperty.Register("DashArray", typeof(DoubleCollection), typeof(PlotGrid), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty AlternateBackgroundProperty = DependencyProperty.Register("AlternateBackground", typeof(Brush), typeof(PlotGrid), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public DoubleCollection DashArray
        {
            get { return (DoubleCollection)GetValue(DashArrayProperty); }
            set { SetValue(DashArrayProperty, value); }
        }

        /// <summary>
        /// Fills every other band between grid lines; null leaves them all transparent.
        /// </summary>
        public Brush AlternateBackground
        {
            get { return (Brush)GetValue(AlternateBackgroundProperty); }
            set { SetValue(AlternateBackgroundProperty, value); }
        }
    }
}
