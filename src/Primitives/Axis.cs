/*
 * Provides the shared base of the chart's axes: the look of the axis line and its value labels,
 * plus the axis line drawn along Length. Every styling property is a dependency property
 * registered with the same change callback. Chart, Orientation, Location and Length are plain
 * properties that the owner sets. Each measure pass clears ContentCanvas, adds the line, then
 * calls DrawTicks so a derived axis can add its ticks and labels after the line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Base of the chart's axes: a line along Length, with ticks and value labels that the
    /// derived axes draw on ContentCanvas, rebuilt on every measure pass.
    /// </summary>
    public class Axis : ContentControl
    {
        /// <summary>
        /// The default is one grey brush held by the metadata and shared by every axis that leaves
        /// Stroke unset; MeasureOverride gives it to the axis line.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Axis), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 128, 128, 128)), ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// The default is written 5.0 rather than 5 because a dependency property's default must
        /// match its declared type double; an int literal would make the registration throw.
        /// </summary>
        public static readonly DependencyProperty TickLengthProperty = DependencyProperty.Register("TickLength", typeof(double), typeof(Axis), new PropertyMetadata(5.0, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValuesEnabledProperty = DependencyProperty.Register("ValuesEnabled", typeof(bool), typeof(Axis), new PropertyMetadata(true, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValuesInsideProperty = DependencyProperty.Register("ValuesInside", typeof(bool), typeof(Axis), new PropertyMetadata(false, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// NaN means the labels take the chart's font size.
        /// </summary>
        public static readonly DependencyProperty ValuesFontSizeProperty = DependencyProperty.Register("ValuesFontSize", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValuesForegroundProperty = DependencyProperty.Register("ValuesForeground", typeof(Brush), typeof(Axis), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValuesBackgroundProperty = DependencyProperty.Register("ValuesBackground", typeof(Brush), typeof(Axis), new PropertyMetadata(null, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty ValuesRotationAngleProperty = DependencyProperty.Register("ValuesRotationAngle", typeof(double), typeof(Axis), new PropertyMetadata(0.0, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty SkipFirstValueProperty = DependencyProperty.Register("SkipFirstValue", typeof(bool), typeof(Axis), new PropertyMetadata(false, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public static readonly DependencyProperty SkipLastValueProperty = DependencyProperty.Register("SkipLastValue", typeof(bool), typeof(Axis), new PropertyMetadata(false, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        public Axis()
        {
            // The canvas is created once and becomes the Content, so the base measure and arrange
            // reach it; later passes only clear its children.
            ContentCanvas = new Canvas();
            Content = ContentCanvas;
        }

        /// <summary>
        /// The canvas that holds the axis line, its ticks and its labels.
        /// </summary>
        protected Canvas ContentCanvas { get; private set; }

        /// <summary>
        /// Chart, Orientation, Location and Length have no change callback, so setting them redraws
        /// nothing until the next measure pass; Orientation starts as Horizontal, the enum's first
        /// value.
        /// </summary>
        public Chart Chart { get; internal set; }

        public Orientation Orientation { get; set; }

        public AxisLocation Location { get; set; }

        /// <summary>
        /// The length of the axis line in pixels: the plot's width or height.
        /// </summary>
        public double Length { get; set; }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double TickLength
        {
            get { return (double)GetValue(TickLengthProperty); }
            set { SetValue(TickLengthProperty, value); }
        }

        public bool ValuesEnabled
        {
            get { return (bool)GetValue(ValuesEnabledProperty); }
            set { SetValue(ValuesEnabledProperty, value); }
        }

        public bool ValuesInside
        {
            get { return (bool)GetValue(ValuesInsideProperty); }
            set { SetValue(ValuesInsideProperty, value); }
        }

        public double ValuesFontSize
        {
            get { return (double)GetValue(ValuesFontSizeProperty); }
            set { SetValue(ValuesFontSizeProperty, value); }
        }

        public Brush ValuesForeground
        {
            get { return (Brush)GetValue(ValuesForegroundProperty); }
            set { SetValue(ValuesForegroundProperty, value); }
        }

        public Brush ValuesBackground
        {
            get { return (Brush)GetValue(ValuesBackgroundProperty); }
            set { SetValue(ValuesBackgroundProperty, value); }
        }

        public double ValuesRotationAngle
        {
            get { return (double)GetValue(ValuesRotationAngleProperty); }
            set { SetValue(ValuesRotationAngleProperty, value); }
        }

        public bool SkipFirstValue
        {
            get { return (bool)GetValue(SkipFirstValueProperty); }
            set { SetValue(SkipFirstValueProperty, value); }
        }

        public bool SkipLastValue
        {
            get { return (bool)GetValue(SkipLastValueProperty); }
            set { SetValue(SkipLastValueProperty, value); }
        }

        /// <summary>
        /// Draws the ticks on ContentCanvas after the axis line; the derived axes draw their own.
        /// </summary>
        protected virtual void DrawTicks()
        {
        }

        /// <summary>
        /// Clears the canvas, draws the axis line along Length and then the ticks.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // Clearing first keeps a single line and a single set of ticks per pass; without it
            // every measure would stack duplicates on the canvas.
            ContentCanvas.Children.Clear();
            Line line = new Line() { Stroke = Stroke, StrokeThickness = 1 };
            // A horizontal axis runs from (0,0) to (Length,0) and a vertical one from (0,0) to
            // (0,Length); for example, Length 400 on a horizontal axis gives X2 = 400, while
            // Length 0 leaves a line with no extent.
            if (Orientation == Orientation.Horizontal)
                line.X2 = Length;
            else
                line.Y2 = Length;
            ContentCanvas.Children.Add(line);
            // Ticks come after the line in the canvas' children, so they are drawn above it.
            DrawTicks();
            // The result is the base measure of the content canvas; WPF's Canvas measures its
            // children but reports no desired size of its own unless it is given a Width or
            // Height.
            return base.MeasureOverride(constraint);
        }
    }
}
