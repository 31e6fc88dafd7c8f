/*
 * Draws the chart's plot-area background as a Rectangle sized to the owning Chart's
 * PlotAreaInnerSize, filled with Background and outlined with Stroke when one is set.
 */
namespace AlvaTro.Windows.Stock.Primitives
{
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Media;

    public class PlotArea : ContentControl
    {
        private Chart _chart;
        public Chart Chart { get { return _chart; } internal set { _chart = value; } }

        private Brush _stroke;
        /// <summary>
        /// InvalidateMeasure leads to MeasureOverride, which rebuilds the rectangle with the new
        /// stroke.
        /// </summary>
        public Brush Stroke { get { return _stroke; } set { _stroke = value; InvalidateMeasure(); } }

        private double _strokeThickness;
        public double StrokeThickness { get { return _strokeThickness; } set { _strokeThickness = value; InvalidateMeasure(); } }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // A new rectangle replaces Content on each measure pass, so size and brush changes
            // take effect; Chart must be set before the first measure.
            Rectangle r = new Rectangle();
            r.Width = Chart.PlotAreaInnerSize.Width;
            r.Height = Chart.PlotAreaInnerSize.Height;
            if (this.Stroke != null)
            {
                r.Stroke = this.Stroke;
                r.StrokeThickness = this.StrokeThickness;
                r.StrokeLineJoin = PenLineJoin.Round;
            }
            r.Fill = this.Background;
            Content = r;
            return base.MeasureOverride(availableSize);
        }
    }
}
