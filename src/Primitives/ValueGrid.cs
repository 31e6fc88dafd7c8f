using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Horizontal grid lines across the plot at the grid values of a value axis, every other band
    /// between them filled with AlternateBackground. It draws nothing while its axis is hidden.
    /// </summary>
    public class ValueGrid : PlotGrid
    {
        public static readonly DependencyProperty CountHintProperty = DependencyProperty.Register("CountHint", typeof(int), typeof(ValueGrid), new PropertyMetadata(5, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public ValueAxis Axis { get; internal set; }

        /// <summary>
        /// About how many steps the axis divides its range into.
        /// </summary>
        public int CountHint
        {
            get { return (int)GetValue(CountHintProperty); }
            set { SetValue(CountHintProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            DrawLines(availableSize.Width);
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The paths use the axis' coordinates, so each covers the whole grid from the origin.
            foreach (UIElement child in Children)
                child.Arrange(new Rect(new Point(0, 0), finalSize));
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// A path per grid value across the given width (Width when set, else the container's):
        /// its line, and for even indexes (0, 2...) the band up to the next grid value, filled but
        /// not stroked.
        /// </summary>
        private void DrawLines(double width)
        {
            Children.Clear();
            if (Axis == null || Axis.Visibility != Visibility.Visible)
                return;

            for (int i = 0; i < Axis.GridValues.Count; i++)
            {
                double y = Axis.GetCoordinateByValue(Axis.GridValues[i]);
                var figure = new PathFigure() { StartPoint = new Point(0, y) };
                figure.Segments.Add(new LineSegment(new Point(width, y), true));
                if (i % 2 == 0 && i < Axis.GridValues.Count - 1)
                {
                    double nextY = Axis.GetCoordinateByValue(Axis.GridValues[i + 1]);
                    figure.Segments.Add(new LineSegment(new Point(width, nextY), false));
                    figure.Segments.Add(new LineSegment(new Point(0, nextY), false));
                }
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);

                var path = new Path() { Data = geometry, Stroke = Stroke, StrokeThickness = StrokeThickness, Fill = AlternateBackground };
                if (DashArray != null)
                    path.StrokeDashArray = DashArray.Clone();
                Children.Add(path);
            }
        }
    }
}
