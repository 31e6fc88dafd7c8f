using System;
using System.Windows;

namespace AlvaTro.Windows.Stock.Util
{
    /// <summary>
    /// The layout passes that a property change invalidates.
    /// </summary>
    [Flags]
    public enum InvalidationType
    {
        Measure = 1,
        Arrange = 2,
        Visual = 4
    }

    /// <summary>
    /// Invalidates elements; its PropertyChanged_* methods are used as dependency property change
    /// callbacks, and a sender that is not a FrameworkElement is left alone.
    /// </summary>
    public static class ElementInvalidator
    {
        public static void Invalidate(FrameworkElement element, InvalidationType type)
        {
            if (element == null)
                return;
            if ((type & InvalidationType.Measure) != 0)
                element.InvalidateMeasure();
            if ((type & InvalidationType.Arrange) != 0)
                element.InvalidateArrange();
            if ((type & InvalidationType.Visual) != 0)
                element.InvalidateVisual();
        }

        public static void PropertyChanged_InvalidateMeasureArrange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Invalidate(d as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange);
        }

        public static void PropertyChanged_InvalidateMeasureArrangeVisual(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Invalidate(d as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange | InvalidationType.Visual);
        }

        /// <summary>
        /// Also invalidates the measure and arrange of the element's parent, for elements whose
        /// size changes the layout around them.
        /// </summary>
        public static void PropertyChanged_InvalidateMeasureArrangeVisualParentMeasureArrange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            Invalidate(element, InvalidationType.Measure | InvalidationType.Arrange | InvalidationType.Visual);
            if (element != null)
                Invalidate(element.Parent as FrameworkElement, InvalidationType.Measure | InvalidationType.Arrange);
        }
    }
}
