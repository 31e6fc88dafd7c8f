/*
 * Draws the vertical grid of a date-time axis as Path children, rebuilt on each measure pass. Each
 * grid line place from the axis becomes one path: a vertical line at its coordinate and, except
 * for the last place, an outline reaching to the next place, so alternate bands can be filled.
 * Axis must be set before the first measure.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlvaTro.Windows.Stock.Primitives
{
    public class DateTimeAxisGrid : PlotGrid
    {

        DateTimeAxis _axis;
        public DateTimeAxis Axis
        {
            get { return _axis; }
            internal set  { _axis = value; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Rebuilding here keeps the lines in step with the current height and axis places.
            DrawLines(availableSize.Height); 
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement item in this.Children)
            {
                // Each path is placed at the origin with the full size, so its geometry
                // coordinates are relative to the grid's top-left corner.
                item.Arrange(new Rect(new Point(0, 0), finalSize));
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// The lines span the given height: the measure's available height, which is Height when
        /// that is set and the container's height when the grid stretches.
        /// </summary>
        void DrawLines(double height)
        {
            // Clearing first stops shapes piling up across repeated measures.
            this.Children.Clear();

            for (int i = 0; i < this.Axis.GridLinePlaces.Count; i++)
            {
                var path = new PathGeometry();

                var figure = new PathFigure() { StartPoint = new Point(this.Axis.GetCoordinateByValue(this.Axis.GridLinePlaces[i]), 0) };
                // A NaN coordinate skips the place with no shape, yet its index still counts
                // toward the fill alternation.
                if (!double.IsNaN(figure.StartPoint.X))
                {
                    figure.Segments.Add(new LineSegment() { Point = new Point(figure.StartPoint.X, height) });

                    // The last place has no neighbour, so it gets only its vertical line.
                    if (i < this.Axis.GridLinePlaces.Count - 1)
                    {
                        figure.Segments.Add(new LineSegment() { Point = new Point(this.Axis.GetCoordinateByValue(this.Axis.GridLinePlaces[i + 1]), height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(this.Axis.GetCoordinateByValue(this.Axis.GridLinePlaces[i + 1]), 0) });
                    }
                    path.Figures.Add(figure);

                    var pathShape = new Path()
                    {
                        Data = path,
                        Stroke = this.Stroke,
                        StrokeThickness = this.StrokeThickness,
                    };
                    if (DashArray != null)
                    {
                        var collection = new DoubleCollection();
                        foreach (var item in DashArray)
                        {
                            collection.Add(item);
                        }
                        pathShape.StrokeDashArray = collection;
                    }

                    // Even indexes (0, 2, 4) take AlternateBackground, or transparent when it is
                    // null; odd ones stay transparent.
                    pathShape.Fill = i % 2 != 1 ? (this.AlternateBackground != null ? this.AlternateBackground : new SolidColorBrush(Colors.Transparent)) : new SolidColorBrush(Colors.Transparent);
                    this.Children.Add(pathShape);
                }

            }
        }

    }
}
