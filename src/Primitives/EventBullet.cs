using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Represents a visual element for a data event.
    /// </summary>
    [ContentProperty("DataItem")]
    public class EventBullet : ContentControl
    {
        #region Readonly dependency properties

        /// <summary>
        /// Gets or sets the event data item shown.
        /// </summary>
        /// <value>The event data item.</value>
        public AlvaTro.Windows.Stock.Data.EventDataItem DataItem
        {
            get { return (AlvaTro.Windows.Stock.Data.EventDataItem)GetValue(DataItemProperty); }
            set { SetValue(DataItemProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="DataItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataItemProperty = DependencyProperty.Register("DataItem", typeof(AlvaTro.Windows.Stock.Data.EventDataItem), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets whether the bullet is highlighted.
        /// </summary>
        /// <value>True if the bullet is highlighted; otherwise false.</value>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsHighlighted"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(EventBullet), new PropertyMetadata(false, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        #endregion

        #region Bullet properties
        /// <summary>
        /// Gets or sets the event bullet type.
        /// </summary>
        /// <value>The event bullet type.</value>
        public EventBulletType BulletType
        {
            get { return (EventBulletType)GetValue(BulletTypeProperty); }
            set { SetValue(BulletTypeProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="BulletType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BulletTypeProperty = DependencyProperty.Register("BulletType", typeof(EventBulletType), typeof(EventBullet), new PropertyMetadata(EventBulletType.Inherit, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets the calculated event bullet type.
        /// </summary>
        /// <value>The calculated event bullet type.</value>
        public EventBulletType CalculatedBulletType
        {
            get
            {
                // Unlike the other Calculated getters, this one has no null check: with BulletType
                // Inherit, Chart must be set.
                return BulletType == EventBulletType.Inherit ? this.Chart.EventBulletType : BulletType;
            }
        }

        #region Visual Properties

        /// <summary>
        /// Gets or sets a brush that is used to fill the shape of the bullet.
        /// </summary>
        /// <value>The brush that is used to fill the shape of the bullet.</value>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets a brush that is used to fill the shape of the bullet.
        /// </summary>
        /// <value>The brush that is used to fill the shape of the bullet.</value>
        public Brush CalculatedFill
        {
            get
            {
                // A highlighted bullet prefers the hover fill over its own Fill. When no hover
                // fill resolves, the normal chain applies. The last fallback is opaque white.
                if (IsHighlighted && CalculatedHoverFill != null)
                    return CalculatedHoverFill;
                else if (Fill != null)
                    return Fill;
                else if (this.Chart != null && this.Chart.EventBulletFill != null)
                    return this.Chart.EventBulletFill;
                else
                    return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }

        /// <summary>
        /// Gets or sets a brush that is used to fill the shape of the bullet when the mouse is over the bullet.
        /// </summary>
        /// <value>The brush that is used to fill the shape of the bullet when the mouse is over the bullet.</value>
        public Brush HoverFill
        {
            get { return (Brush)GetValue(HoverFillProperty); }
            set { SetValue(HoverFillProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="HoverFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HoverFillProperty = DependencyProperty.Register("HoverFill", typeof(Brush), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets a brush that is used to fill the shape of the bullet when the mouse is over the bullet.
        /// </summary>
        /// <value>The brush that is used to fill the shape of the bullet when the mouse is over the bullet.</value>
        public Brush CalculatedHoverFill
        {
            get
            {
                // A null result means no hover colour, so CalculatedFill keeps the normal fill
                // while highlighted.
                if (HoverFill != null)
                    return HoverFill;
                else if (this.Chart != null && this.Chart.EventBulletHoverFill != null)
                    return this.Chart.EventBulletHoverFill;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets a brush that is used to stroke the outline of the bullet.
        /// </summary>
        /// <value>The brush that is used to stroke the outline of the bullet.</value>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets a brush that is used to stroke the outline of the bullet.
        /// </summary>
        /// <value>The brush that is used to stroke the outline of the bullet.</value>
        public Brush CalculatedStroke
        {
            get
            {
                if (Stroke != null)
                    return Stroke;
                else if (this.Chart != null && this.Chart.EventBulletStroke != null)
                    return this.Chart.EventBulletStroke;
                else
                    return new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
        }

        /// <summary>
        /// Gets or sets the width of the outline of a bullet.
        /// </summary>
        /// <value>The width of the outline of a bullet.</value>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(EventBullet), new PropertyMetadata(double.NaN, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets the width of the outline of a bullet.
        /// </summary>
        /// <value>The width of the outline of a bullet.</value>
        public double CalculatedStrokeThickness
        {
            get
            {
                if (!double.IsNaN(StrokeThickness))
                    return StrokeThickness;
                else if (this.Chart != null && !double.IsNaN(this.Chart.EventBulletStrokeThickness))
                    return this.Chart.EventBulletStrokeThickness;
                else
                {
                    // With neither the bullet nor the chart giving a thickness, it scales with the
                    // shape. At the default Size 15 it is 1.25 for round/square, 1.5 for
                    // triangles, 0.5 for arrows and 1.0 for the rest. Lines and bands keep a fixed
                    // 0.5 whatever their size.
                    switch (CalculatedBulletType)
                    {
                        case EventBulletType.HorizontalLine:
                        case EventBulletType.VerticalLine:
                        case EventBulletType.HorizontalBand:
                        case EventBulletType.VerticalBand:
                            return 0.5;
                        case EventBulletType.GraphHighlight:
                            return 5.0;
                        case EventBulletType.Round:
                        case EventBulletType.Square:
                            return CalculatedSize / 12;
                        case EventBulletType.TriangleLeft:
                        case EventBulletType.TriangleRight:
                            return CalculatedSize / 10;
                        case EventBulletType.ArrowUp:
                        case EventBulletType.ArrowDown:
                            return CalculatedSize / 30;
                        // Sign, Flag and Pin land here, as does any other value not listed above.
                        default: // EventBulletTypes.Sign, EventBulletTypes.Flag, EventBulletTypes.Pin
                            return CalculatedSize / 15;
                    }
                }
            }
        }

        /// <summary>
        /// Specifies the collection of double values that indicates the pattern of dashes and gaps
        /// that is used to outline shapes.
        /// </summary>
        /// <value>
        /// The collection of <see cref="T:System.Double"/> values that specify the pattern of dashes and gaps that is used to outline shapes. The default is null.
        /// </value>
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="StrokeDashArray"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        /// <summary>
        /// Specifies the collection of double values that indicates the pattern of dashes and gaps
        /// that is used to outline shapes.
        /// </summary>
        /// <value>
        /// The collection of <see cref="T:System.Double"/> values that specify the pattern of dashes and gaps that is used to outline shapes. The default is null.
        /// </value>
        public DoubleCollection CalculatedStrokeDashArray
        {
            get
            {
                if (StrokeDashArray != null)
                    return StrokeDashArray;
                else if (this.Chart != null && this.Chart.EventBulletStrokeDashArray != null)
                    return this.Chart.EventBulletStrokeDashArray;
                else
                    return null;
            }
        }


        /// <summary>
        /// Gets or sets the foreground color that is used to display the description of the event.
        /// </summary>
        /// <value>The foreground color that is used to display the description of the event.</value>
        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="TextBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register("TextBrush", typeof(Brush), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets the foreground color that is used to display the description of the event.
        /// </summary>
        /// <value>The foreground color that is used to display the description of the event.</value>
        public Brush CalculatedTextBrush
        {
            get
            {
                if (TextBrush != null)
                    return TextBrush;
                else if (this.Chart != null && this.Chart.EventBulletTextBrush != null)
                    return this.Chart.EventBulletTextBrush;
                else
                    return new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
        }

        /// <summary>
        /// Gets or sets the size of the arrow bullets.
        /// </summary>
        /// <value>The size of the arrow bullets.</value>
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(EventBullet), new PropertyMetadata(double.NaN, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets or sets the size of the arrow bullets.
        /// </summary>
        /// <value>The size of the arrow bullets.</value>
        public double CalculatedSize
        {
            get
            {
                if (!double.IsNaN(Size))
                    return Size;
                else if (this.Chart != null && !double.IsNaN(this.Chart.EventBulletSize))
                    return this.Chart.EventBulletSize;
                else
                    return 15;
            }
        }

        /// <summary>
        /// Gets or sets the width of the vertical or horizontal event band.
        /// </summary>
        /// <value>The width of the vertical or horizontal event band.</value>
        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set { SetValue(BandWidthProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="BandWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BandWidthProperty = DependencyProperty.Register("BandWidth", typeof(double), typeof(EventBullet), new PropertyMetadata(double.NaN, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// The balloon is non-null only between a show that passed its checks and the next hide.
        /// Each hover after a hide builds a new one.
        /// </summary>
        private Balloon _balloon;

        /// <summary>
        /// Called when the mouse hovers the event element.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            IsHighlighted = true;
            // The position is taken relative to ChartCanvas because the balloon is a child of that
            // canvas and is placed with Canvas.Left/Top there.
            ShowBalloon(e.GetPosition(this.Chart.ChartCanvas));
        }

        /// <summary>
        /// Called when the mouse move over the event element.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // This only moves a balloon that already exists.
            PositionBalloon(e.GetPosition(this.Chart.ChartCanvas));
        }

        /// <summary>
        /// Called when the mouse leaves the event element.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsHighlighted = false;
            HideBalloon();
        }

        private void ShowBalloon(Point position)
        {
            // Balloons need both the chart switch and this bullet's BalloonVisibility. DataItem
            // must be non-null here.
            if (this.Chart.ShowEventBalloons && BalloonVisibility == System.Windows.Visibility.Visible)
            {
                // Calculate wether the given dataitem shows a date, todate or description
                this.SetValue(BalloonDateVisibilityProperty, DataItem.Date.HasValue ? Visibility.Visible : Visibility.Collapsed);
                // ToDate alone is not enough to show a balloon. The check below needs Date or
                // Description.
                this.SetValue(BalloonToDateVisibilityProperty, DataItem.ToDate.HasValue ? Visibility.Visible : Visibility.Collapsed);
                // An empty description counts the same as a missing one.
                this.SetValue(BalloonDescriptionVisibilityProperty, !string.IsNullOrEmpty(DataItem.Description) ? Visibility.Visible : Visibility.Collapsed);

                // At least the date or description has to be shown in the balloon.
                if (BalloonDateVisibility == Visibility.Visible || BalloonDescriptionVisibility == Visibility.Visible)
                {
                    // Create balloon, if it isn't already
                    if (_balloon == null)
                    {
                        // One balloon is reused across repeated enters until HideBalloon drops it.
                        _balloon = new Balloon();
                    }

                    // Assign new values to the balloon, take over parent properties if not own, own properties take overall precedence
                    _balloon.DataContext = this; // To access the event dataitem with its data
                    // The look is re-read from Chart.StockChart on every show, so style changes
                    // there reach the next balloon shown. StockChart must be set.
                    _balloon.Background = this.Chart.StockChart.BalloonBackground;
                    _balloon.BorderBrush = this.Chart.StockChart.BalloonBorderBrush;
                    _balloon.BorderThickness = this.Chart.StockChart.BalloonBorderThickness;
                    _balloon.CornerRadius = this.Chart.StockChart.BalloonCornerRadius;
                    _balloon.Foreground = this.Chart.StockChart.BalloonForeground;
                    // A NaN font size on the chart leaves the balloon's own font size in place.
                    if(!double.IsNaN(this.Chart.StockChart.BalloonFontSize))
                        _balloon.FontSize = this.Chart.StockChart.BalloonFontSize;
                    // The balloon is placed before it is added to the canvas. PositionBalloon
                    // measures it first.
                    PositionBalloon(position);


                    // Set it on front
                    _balloon.SetValue(Panel.ZIndexProperty, 32766);

                    // Add balloon to canvas
                    if (!this.Chart.ChartCanvas.Children.Contains(_balloon))
                        this.Chart.ChartCanvas.Children.Add(_balloon);
                }
            }
        }

        private void PositionBalloon(Point position)
        {
            if (this.Chart.ShowEventBalloons && _balloon != null)
            {
                // DesiredSize must be valid before the placement maths below. It is measured
                // against the plot size, so the balloon never asks for more room than the plot,
                // and it is re-measured only when WPF has invalidated the old measure.
                if (!_balloon.IsMeasureValid)
                    _balloon.Measure(this.Chart.PlotAreaInnerSize); // Measure is needed, so we know its final size during rendering position calculation

                // On the left half the balloon starts 10 px right of the cursor. On the right half
                // its right edge touches the cursor. Example: plot width 600, balloon width 150: X
                // 100 gives left 110, and X 400 gives left 250.
                if (position.X < this.Chart.PlotAreaInnerSize.Width / 2)
                {
                    _balloon.SetValue(Canvas.LeftProperty, position.X + 10); // Mouse position on the left side of ChartCanvas, so we position it on the right static of the cursor
                }
                else
                {
                    _balloon.SetValue(Canvas.LeftProperty, position.X - _balloon.DesiredSize.Width); // Mouse position on the right side of ChartCanvas, so we position it on the left static of the cursor
                }

                // If the balloon fits below the cursor its top stays at the cursor. Otherwise its
                // bottom is pinned to the plot's bottom edge. Example: plot height 300, balloon
                // 80, Y 250 gives 330 > 300, so top = 220. A balloon taller than the plot gets a
                // negative top.
                if (position.Y + _balloon.DesiredSize.Height <= this.Chart.PlotAreaInnerSize.Height)
                {
                    _balloon.SetValue(Canvas.TopProperty, position.Y); // Y-Position is higher than the height of the ballon, so we could position it on the cursot-position. Verticaly speaking the balloon is on middle height of the plot area
                }
                else
                {
                    _balloon.SetValue(Canvas.TopProperty, this.Chart.PlotAreaInnerSize.Height - _balloon.DesiredSize.Height); // Y-Position is on the lower part of the plot area, so we have to position upwards, to avoid 'falling' of the balloon.
                }
            }
        }

        private void HideBalloon()
        {
            // Unlike the other balloon methods, this acts whatever ShowEventBalloons is, so a
            // balloon shown before the switch was turned off is still removed.
            if (_balloon != null)
            {
                this.Chart.ChartCanvas.Children.Remove(_balloon);
                _balloon = null;
            }
        }
        #endregion

        #region BalloonProperties
        /// <summary>
        /// Gets or sets whether the event bullet should be displayed at the axis or in the middle of the bullet.
        /// It always takes precedence of the parents property.
        /// Can be overriden by BulletTypes VerticalBand and VerticalLine (directions, that don't need to be fixed to an axis)
        /// Can be overriden by Custom Visual Bullets (either the are fixed to an axis or not).
        /// </summary>
        /// <value>The position of the bullet.</value>
        public bool? OnAxis
        {
            get { return (bool?)GetValue(OnAxisProperty); }
            set { SetValue(OnAxisProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="OnAxis"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty OnAxisProperty = DependencyProperty.Register("OnAxis", typeof(bool?), typeof(EventBullet), new PropertyMetadata(null, Util.ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        /// <summary>
        /// Gets the calculated value of the OnAxis property.
        /// it calls takes precedence of the chart.
        /// </summary>
        /// <value><c>true</c> if [calculated on axis]; otherwise, <c>false</c>.</value>
        public bool CalculatedOnAxis
        {
            get
            {
                // Vertical bands and lines are always treated as on the axis, whatever OnAxis
                // says. Otherwise the bullet's own value wins over the chart's.
                if (CalculatedBulletType == EventBulletType.VerticalBand || CalculatedBulletType == EventBulletType.VerticalLine)
                    return true;
                else if (OnAxis.HasValue)
                    return OnAxis.Value;
                else if (this.Chart != null)
                    return this.Chart.EventBulletOnAxis;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets the format string for the balloon date presentation.
        /// </summary>
        /// <value>The format string for the balloon date presentation.</value>
        public string DateFormatString
        {
            get { return (string)GetValue(DateFormatStringProperty); }
            set { SetValue(DateFormatStringProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DateFormatString"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DateFormatStringProperty = DependencyProperty.Register("DateFormatString", typeof(string), typeof(EventBullet), new PropertyMetadata(null));

        /// <summary>
        /// Gets the format string for the balloon date presentation.
        /// </summary>
        /// <value>The format string for the balloon date presentation.</value>
        public string CalculatedDateFormatString
        {
            get
            {
                // An empty format string counts as unset and falls back to the chart's.
                if (!string.IsNullOrEmpty(DateFormatString))
                    return DateFormatString;
                else if (this.Chart != null)
                    return this.Chart.EventBulletDateFormatString;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the formatted start date.
        /// </summary>
        /// <value>The formatted start date.</value>
        public string FormattedDate
        {
            get
            {
                // Returns an empty string when there is no date. DataItem must be non-null.
                if (DataItem.Date.HasValue)
                {
                    return DataItem.Date.Value.ToString(CalculatedDateFormatString);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the formatted end date.
        /// </summary>
        /// <value>The formatted end date.</value>
        public string FormattedToDate
        {
            get
            {
                if (DataItem.ToDate.HasValue)
                {
                    return DataItem.ToDate.Value.ToString(CalculatedDateFormatString);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the event balloon visibility.
        /// </summary>
        /// <value>The event balloon visibility.</value>
        public Visibility BalloonVisibility
        {
            get { return (Visibility)GetValue(BalloonVisibilityProperty); }
            set { SetValue(BalloonVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="BalloonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BalloonVisibilityProperty = DependencyProperty.Register("BalloonVisibility", typeof(Visibility), typeof(EventBullet), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets the event balloon date visibility.
        /// </summary>
        /// <value>The event balloon date presentation visibility.</value>
        public Visibility BalloonDateVisibility
        {
            // There is no CLR setter. ShowBalloon writes this and the two properties below on each
            // show.
            get { return (Visibility)GetValue(BalloonDateVisibilityProperty); }
        }

        /// <summary>
        /// Identifies the <see cref="BalloonDateVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BalloonDateVisibilityProperty = DependencyProperty.Register("BalloonDateVisibility", typeof(Visibility), typeof(EventBullet), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets the event balloon todate visibility.
        /// </summary>
        /// <value>The event balloon todate presentation visibility.</value>
        public Visibility BalloonToDateVisibility
        {
            get { return (Visibility)GetValue(BalloonToDateVisibilityProperty); }
        }

        /// <summary>
        /// Identifies the <see cref="BalloonToDateVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BalloonToDateVisibilityProperty = DependencyProperty.Register("BalloonToDateVisibility", typeof(Visibility), typeof(EventBullet), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Gets the event balloon description visibility.
        /// </summary>
        /// <value>The event balloon date description visibility.</value>
        public Visibility BalloonDescriptionVisibility
        {
            get { return (Visibility)GetValue(BalloonDescriptionVisibilityProperty); }
        }

        /// <summary>
        /// Identifies the <see cref="BalloonDescriptionVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BalloonDescriptionVisibilityProperty = DependencyProperty.Register("BalloonDescriptionVisibility", typeof(Visibility), typeof(EventBullet), new PropertyMetadata(Visibility.Visible));
        #endregion

        /// <summary>
        /// Chart is assigned from outside. The Calculated getters tolerate null, but rendering, the
        /// mouse handlers and the balloon code dereference it. Stacked shifts round, square,
        /// triangle and arrow bullets so they sit on the anchor instead of centring on it.
        /// </summary>
        internal Chart Chart { get; set; }
        internal Graph Graph { get; set; }
        internal bool Stacked { get; set; }
        private Canvas ContentCanvas { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBullet"/> class.
        /// </summary>
        public EventBullet()
        {
            // ContentCanvas is the only content, and each render clears and refills its children.
            ContentCanvas = new Canvas();
            Content = ContentCanvas;
        }

        /// <summary>
        /// Measures the child elements of a <see cref="T:System.Windows.Controls.ContentControl" /> in anticipation of arranging them during the <see cref="M:System.Windows.Controls.Control.ArrangeOverride(System.Windows.Size)" /> pass.
        /// </summary>
        /// <param name="availableSize">An upper limit <see cref="T:System.Windows.Size" /> that should not be exceeded.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Size" /> that represents the size that is required to arrange child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Shapes are rebuilt from scratch on every measure pass, and the bullet's properties
            // are registered with a callback that invalidates measure, so any change redraws. Most
            // renderers read DataItem.Symbol, so DataItem must be set before the first measure for
            // those types.
            RenderBullet();

            return base.MeasureOverride(availableSize);
        }

        private void RenderBullet()
        {
            // Clear the list of primitives, the arrow's lift and the band's clip, and add Content
            ContentCanvas.Children.Clear();
            ContentCanvas.RenderTransform = null;
            ContentCanvas.Clip = null;

            // This follows the same rule as CalculatedBulletType, so Chart must be set whenever
            // BulletType is Inherit.
            switch (BulletType == EventBulletType.Inherit ? this.Chart.EventBulletType : BulletType)
            {
                case EventBulletType.Pin:
                    RenderPin();
                    break;
                case EventBulletType.Flag:
                    RenderFlag();
                    break;
                case EventBulletType.HorizontalLine:
                    RenderHorizontalLine();
                    break;
                case EventBulletType.VerticalLine:
                    RenderVerticalLine();
                    break;
                case EventBulletType.Round:
                    RenderRoundBullet();
                    break;
                case EventBulletType.Square:
                    RenderSquareBullet();
                    break;
                case EventBulletType.TriangleLeft:
                    RenderTriangle(EventBulletType.TriangleLeft);
                    break;
                case EventBulletType.TriangleRight:
                    RenderTriangle(EventBulletType.TriangleRight);
                    break;
                case EventBulletType.ArrowUp:
                    RenderArrow(EventBulletType.ArrowUp);
                    break;
                case EventBulletType.ArrowDown:
                    RenderArrow(EventBulletType.ArrowDown);
                    break;
                case EventBulletType.HorizontalBand:
                    // The clip is set before the band is built, so band parts beyond the plot area
                    // are cut off.
                    SetBandClip();
                    RenderHorizontalBand();
                    break;
                case EventBulletType.VerticalBand:
                // GraphHighlight is drawn as a vertical band.
                case EventBulletType.GraphHighlight:
                    SetBandClip();
                    RenderVerticalBand();
                    break;
                // Any value not matched above draws a sign.
                default: //EventBulletType.Sign
                    RenderSign();
                    break;
            }
        }

        private void SetBandClip()
        {
            // The clip is in the bullet's own coordinates, so it starts at minus its
            // Canvas.Left/Top to line up with the plot origin. Example: Left 120, Top 40, plot
            // 600×300 gives a clip of (-120, -40, 600, 300), which is exactly the plot area in
            // chart coordinates.
            ContentCanvas.Clip = new RectangleGeometry()
            {
                Rect = new Rect(-(double)GetValue(Canvas.LeftProperty), // Start with end of negative left-position.
                                -(double)GetValue(Canvas.TopProperty), // Start with end of negative top-position.
                                this.Chart.PlotAreaInnerSize.Width, // Width:  Width of PlotArea
                                this.Chart.PlotAreaInnerSize.Height) // Height: Height of PlotArea
            };
        }

        private void RenderSign()
        {
            // The sign is a stem of signSize with a circle of radius 2 × signSize above it, its
            // bottom touching the stem. With Size 15, signSize is 3: the stem runs 0..-3 and the
            // circle -3..-15, so the sign is exactly CalculatedSize tall.
            double signSize = CalculatedSize / 5;
            GeometryGroup signGeometry = new GeometryGroup();
            signGeometry.Children.Add(new LineGeometry() { StartPoint = new Point(0, 0), EndPoint = new Point(0, -signSize) });
            signGeometry.Children.Add(new EllipseGeometry() { Center = new Point(0, -signSize * 3), RadiusX = signSize * 2, RadiusY = signSize * 2 });
            Path signPath = new Path();
            signPath.Data = signGeometry;
            signPath.Fill = CalculatedFill;
            signPath.Stroke = CalculatedStroke;
            signPath.StrokeThickness = CalculatedStrokeThickness;
            ContentCanvas.Children.Add(signPath);
            if (!string.IsNullOrEmpty(DataItem.Symbol))
            {
                TextBlock symbol = new TextBlock();
                symbol.Text = DataItem.Symbol;
                symbol.FontFamily = new FontFamily("Sans-serif");
                symbol.FontSize = signSize * 2.5;
                symbol.Foreground = CalculatedTextBrush;
                symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                symbol.SetValue(Canvas.LeftProperty, -Util.TextBlockHelper.GetDesiredSize(symbol).Width / 2);
                // The symbol is centred on the circle's centre (-3 × signSize).
                symbol.SetValue(Canvas.TopProperty, -signSize * 3 - Util.TextBlockHelper.GetDesiredSize(symbol).Height / 2);
                ContentCanvas.Children.Add(symbol);
            }
        }

        private void RenderPin()
        {
            // The pin is a pentagon with its tip at the anchor, 2 × pinSize wide and 3 × pinSize
            // tall. With Size 15 it is 10 wide and 15 tall.
            double pinSize = CalculatedSize / 3;
            PathGeometry pinGeometry = new PathGeometry();
            PathFigure pinFigure = new PathFigure();
            pinFigure.StartPoint = new Point(0, 0);
            pinFigure.IsClosed = true;
            pinFigure.IsFilled = true;
            pinFigure.Segments.Add(new LineSegment() { Point = new Point(pinSize, -pinSize) });
            pinFigure.Segments.Add(new LineSegment() { Point = new Point(pinSize, -pinSize * 3) });
            pinFigure.Segments.Add(new LineSegment() { Point = new Point(-pinSize, -pinSize * 3) });
            pinFigure.Segments.Add(new LineSegment() { Point = new Point(-pinSize, -pinSize) });
            pinGeometry.Figures.Add(pinFigure);
            Path pinPath = new Path();
            pinPath.Data = pinGeometry;
            pinPath.Fill = CalculatedFill;
            pinPath.Stroke = CalculatedStroke;
            pinPath.StrokeThickness = CalculatedStrokeThickness;
            ContentCanvas.Children.Add(pinPath);

            if (!string.IsNullOrEmpty(DataItem.Symbol))
            {
                TextBlock symbol = new TextBlock();
                symbol.Text = DataItem.Symbol;
                symbol.FontFamily = new FontFamily("Sans-serif");
                symbol.FontSize = pinSize * 1.8;
                symbol.Foreground = CalculatedTextBrush;
                symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                symbol.SetValue(Canvas.LeftProperty, -Util.TextBlockHelper.GetDesiredSize(symbol).Width / 2);
                // The symbol is centred 1.8 × pinSize above the tip, inside the pin's body.
                symbol.SetValue(Canvas.TopProperty, -pinSize * 1.8 - Util.TextBlockHelper.GetDesiredSize(symbol).Height / 2);
                ContentCanvas.Children.Add(symbol);
            }
        }

        private void RenderFlag()
        {
            // The pole runs from the anchor up 3 × flagSize, with a cloth 2 × flagSize wide
            // hanging from its top down to -flagSize.
            double flagSize = CalculatedSize / 3;
            PathGeometry flagGeometry = new PathGeometry();
            PathFigure flagFigure = new PathFigure();
            flagFigure.StartPoint = new Point(0, 0);
            // The figure is left open: its last point lies on the pole, so the stroke needs no
            // segment back to the anchor.
            flagFigure.IsFilled = true;
            flagFigure.Segments.Add(new LineSegment() { Point = new Point(0, -flagSize * 3) });
            flagFigure.Segments.Add(new LineSegment() { Point = new Point(flagSize * 2, -flagSize * 3) });
            flagFigure.Segments.Add(new LineSegment() { Point = new Point(flagSize * 2, -flagSize) });
            flagFigure.Segments.Add(new LineSegment() { Point = new Point(0, -flagSize) });
            flagGeometry.Figures.Add(flagFigure);
            Path flagPath = new Path();
            flagPath.Data = flagGeometry;
            flagPath.Fill = CalculatedFill;
            flagPath.Stroke = CalculatedStroke;
            flagPath.StrokeThickness = CalculatedStrokeThickness;
            ContentCanvas.Children.Add(flagPath);

            if (!string.IsNullOrEmpty(DataItem.Symbol))
            {
                TextBlock symbol = new TextBlock();
                symbol.Text = DataItem.Symbol;
                symbol.FontFamily = new FontFamily("Sans-serif");
                symbol.FontSize = flagSize * 1.8;
                symbol.Foreground = CalculatedTextBrush;
                symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The symbol is centred in the cloth at (flagSize, -2 × flagSize).
                symbol.SetValue(Canvas.LeftProperty, flagSize - Util.TextBlockHelper.GetDesiredSize(symbol).Width / 2);
                symbol.SetValue(Canvas.TopProperty, -flagSize * 2 - Util.TextBlockHelper.GetDesiredSize(symbol).Height / 2);
                ContentCanvas.Children.Add(symbol);
            }
        }

        private void RenderHorizontalLine()
        {
            // The line is drawn in local coordinates, so it runs from the plot's left edge to its
            // right edge wherever the bullet sits. Example: Left 120, plot width 600 gives xStart
            // -120 and xEnd 480. An unset Canvas.Left is NaN, and then nothing is drawn.
            double xStart = -(double)GetValue(Canvas.LeftProperty);
            double xEnd = this.Chart.PlotAreaInnerSize.Width - (double)GetValue(Canvas.LeftProperty);
            if (!double.IsNaN(xStart) && !double.IsNaN(xEnd))
            {
                Line horizontalLine = new Line()
                {
                    Stroke = CalculatedStroke,
                    StrokeThickness = CalculatedStrokeThickness,
                    X1 = xStart,
                    Y1 = 0,
                    X2 = xEnd,
                    Y2 = 0
                };

                // When a custom dasharray has been given, apply it
                if (CalculatedStrokeDashArray != null)
                {
                    // Each line gets its own copy of the dash pattern, so later edits to the
                    // bullet's or chart's collection don't reach lines already drawn.
                    DoubleCollection dblCollection = new DoubleCollection();
                    foreach (var item in CalculatedStrokeDashArray)
                    {
                        dblCollection.Add(item);
                    }
                    horizontalLine.StrokeDashArray = dblCollection;
                }

                // The visible line may be as thin as 0.5. The transparent 5 px line added next
                // gives a usable hover area, because a Transparent brush is hit-tested where a
                // null brush is not.
                ContentCanvas.Children.Add(horizontalLine);

                // Add a second invisible line with thickness of 5 px to be able to mouse over the event.
                ContentCanvas.Children.Add(new Line()
                {
                    Stroke = new SolidColorBrush(Colors.Transparent),
                    StrokeThickness = 5.0,
                    X1 = xStart,
                    Y1 = 0,
                    X2 = xEnd,
                    Y2 = 0
                });

                if (!string.IsNullOrEmpty(DataItem.Symbol))
                {
                    TextBlock symbol = new TextBlock();
                    symbol.Text = DataItem.Symbol;
                    symbol.FontFamily = new FontFamily("Sans-serif");
                    // Line labels use a fixed font size and do not scale with Size.
                    symbol.FontSize = 10;
                    symbol.Foreground = CalculatedTextBrush;
                    symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // As the PlotAreaInnerSize is set on the left corner by setting the margin of -xStart, we can place the horizontal line on the PlotArea's left corner.
                    symbol.SetValue(Canvas.LeftProperty, -(double)GetValue(Canvas.LeftProperty) + 3);
                    // The label's bottom rests on the line, 3 px inside the plot's left edge.
                    symbol.SetValue(Canvas.TopProperty, -Util.TextBlockHelper.GetDesiredSize(symbol).Height);
                    ContentCanvas.Children.Add(symbol);
                }
            }
        }

        private void RenderVerticalLine()
        {
            // This mirrors the horizontal line: it spans the plot height in local coordinates, and
            // nothing is drawn while Canvas.Top is unset (NaN).
            double yStart = -(double)GetValue(Canvas.TopProperty);
            double yEnd = this.Chart.PlotAreaInnerSize.Height - (double)GetValue(Canvas.TopProperty);
            if (!double.IsNaN(yStart) && !double.IsNaN(yEnd))
            {
                Line verticalLine = new Line()
                {
                    Stroke = CalculatedStroke,
                    StrokeThickness = CalculatedStrokeThickness,
                    X1 = 0,
                    Y1 = yStart,
                    X2 = 0,
                    Y2 = yEnd
                };

                // When a custom dasharray has been given, apply it
                if (CalculatedStrokeDashArray != null)
                {
                    DoubleCollection dblCollection = new DoubleCollection();
                    foreach (var item in CalculatedStrokeDashArray)
                    {
                        dblCollection.Add(item);
                    }
                    verticalLine.StrokeDashArray = dblCollection;
                }

                ContentCanvas.Children.Add(verticalLine);

                // Add a second invisible line with thickness of 5 px to be able to mouse over the event.
                ContentCanvas.Children.Add(new Line()
                {
                    Stroke = new SolidColorBrush(Colors.Transparent),
                    StrokeThickness = 5.0,
                    X1 = 0,
                    Y1 = yStart,
                    X2 = 0,
                    Y2 = yEnd
                });
            }
        }

        private void RenderRoundBullet()
        {
            Ellipse roundBullet = new Ellipse()
            {
                Stroke = CalculatedStroke,
                StrokeThickness = CalculatedStrokeThickness,
                Fill = CalculatedFill,
                Width = CalculatedSize,
                Height = CalculatedSize
            };
            roundBullet.SetValue(Canvas.LeftProperty, -CalculatedSize / 2);
            // The bullet is always centred horizontally. When stacked its bottom rests on the
            // anchor (top = -Size), otherwise it is centred on it. With Size 15 the top is -15 or
            // -7.5.
            roundBullet.SetValue(Canvas.TopProperty, -CalculatedSize / (Stacked ? 1 : 2));
            ContentCanvas.Children.Add(roundBullet);
        }

        private void RenderSquareBullet()
        {
            Rectangle squareBullet = new Rectangle()
            {
                Stroke = CalculatedStroke,
                StrokeThickness = CalculatedStrokeThickness,
                Fill = CalculatedFill,
                Width = CalculatedSize,
                Height = CalculatedSize
            };

            squareBullet.SetValue(Canvas.LeftProperty, -CalculatedSize / 2);
            // This uses the same placement rule as the round bullet.
            squareBullet.SetValue(Canvas.TopProperty, -CalculatedSize / (Stacked ? 1 : 2));
            ContentCanvas.Children.Add(squareBullet);
        }

        private void RenderTriangle(EventBulletType type)
        {
            // The tip sits at the anchor, the base lies Size away and the triangle is Size tall.
            // With Size 15 the base is at x ±15 and y -7.5..7.5.
            double triangleSize = CalculatedSize / 2;
            // TriangleLeft puts its base to the right (direction 1), so its tip points left at the
            // anchor.
            int direction = (type == EventBulletType.TriangleLeft ? 1 : -1);

            PathGeometry triangleGeometry = new PathGeometry();
            PathFigure triangleFigure = new PathFigure();
            triangleFigure.StartPoint = new Point(0, 0);
            triangleFigure.IsClosed = true;
            triangleFigure.IsFilled = true;
            triangleFigure.Segments.Add(new LineSegment() { Point = new Point(direction * triangleSize * 2, -triangleSize) });
            triangleFigure.Segments.Add(new LineSegment() { Point = new Point(direction * triangleSize * 2, triangleSize) });
            triangleFigure.Segments.Add(new LineSegment() { Point = new Point(0, 0) });
            triangleGeometry.Figures.Add(triangleFigure);

            Path trianglePath = new Path();
            trianglePath.Data = triangleGeometry;
            trianglePath.Fill = CalculatedFill;
            trianglePath.Stroke = CalculatedStroke;
            trianglePath.StrokeThickness = CalculatedStrokeThickness;

            if (Stacked)
            {
                // When stacked, the triangle moves half its length against its direction and up by
                // half its height. TriangleLeft with Size 15 then spans x -7.5..7.5 and y -15..0,
                // so it is centred over the anchor and rests on it.
                trianglePath.RenderTransform = new TranslateTransform() { X = -direction * triangleSize, Y = -triangleSize };
            }

            ContentCanvas.Children.Add(trianglePath);
        }

        private void RenderArrow(EventBulletType type)
        {
            // The arrow is Size long with its tip at the anchor: a head 6 × arrowSize wide and 2.5
            // × arrowSize deep, then a shaft 3 × arrowSize wide. With Size 15, arrowSize is 2.5,
            // so the head is 15 wide.
            double arrowSize = CalculatedSize / 6;
            // ArrowUp's body extends downward (+y) from the tip, and ArrowDown's body upward.
            int direction = (type == EventBulletType.ArrowUp ? 1 : -1);

            PathGeometry arrowGeometry = new PathGeometry();
            PathFigure arrowFigure = new PathFigure();
            arrowFigure.StartPoint = new Point(0, 0);
            arrowFigure.IsClosed = true;
            arrowFigure.IsFilled = true;
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(arrowSize * 3, direction * arrowSize * 2.5) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(arrowSize * 1.5, direction * arrowSize * 2.5) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(arrowSize * 1.5, direction * arrowSize * 6) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(-arrowSize * 1.5, direction * arrowSize * 6) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(-arrowSize * 1.5, direction * arrowSize * 2.5) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(-arrowSize * 3, direction * arrowSize * 2.5) });
            arrowFigure.Segments.Add(new LineSegment() { Point = new Point(0, 0) });
            arrowGeometry.Figures.Add(arrowFigure);

            Path arrowPath = new Path();
            arrowPath.Data = arrowGeometry;
            arrowPath.Fill = CalculatedFill;
            arrowPath.Stroke = CalculatedStroke;
            arrowPath.StrokeThickness = CalculatedStrokeThickness;
            ContentCanvas.Children.Add(arrowPath);

            if (!string.IsNullOrEmpty(DataItem.Symbol))
            {
                TextBlock symbol = new TextBlock();
                symbol.Text = DataItem.Symbol;
                symbol.FontFamily = new FontFamily("Sans-serif");
                symbol.FontSize = arrowSize * 3;
                symbol.Foreground = CalculatedTextBrush;
                symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                symbol.SetValue(Canvas.LeftProperty, -Util.TextBlockHelper.GetDesiredSize(symbol).Width / 2);
                // For ArrowDown the text's height is subtracted, so the text ends 2 × arrowSize
                // above the tip instead of starting there.
                symbol.SetValue(Canvas.TopProperty, direction * arrowSize * 2
                                                    - (direction < 0 ? Util.TextBlockHelper.GetDesiredSize(symbol).Height : 0));
                ContentCanvas.Children.Add(symbol);
            }

            // ArrowUp hangs below its tip, so when stacked or on the axis the whole canvas, symbol
            // included, is lifted by CalculatedSize, which equals the arrow's length (6 × Size/6).
            // With Size 15 the tip then sits at -15 and the tail ends on the anchor, matching the
            // round and square bullets.
            if ((Stacked || CalculatedOnAxis) && type == EventBulletType.ArrowUp)
            {
                ContentCanvas.RenderTransform = new TranslateTransform() { X = 0, Y = -CalculatedSize };
            }
        }

        private void RenderHorizontalBand()
        {
            double xStart = -(double)GetValue(Canvas.LeftProperty);
            double xEnd = this.Chart.PlotAreaInnerSize.Width - (double)GetValue(Canvas.LeftProperty);

            if (!double.IsNaN(xStart) && !double.IsNaN(xEnd))
            {
                // The sign of BandWidth picks the side. A negative width spreads the band upward
                // from the anchor and a positive one downward. Example: BandWidth -20 puts the
                // rectangle at top -20, height 20, with border lines at y -20 and 0.
                double height1 = Math.Min(0, BandWidth);
                double height2 = Math.Max(0, BandWidth);

                Rectangle bandRect = new Rectangle()
                {
                    Fill = CalculatedFill,
                    Height = Math.Abs(BandWidth),
                    Width = this.Chart.PlotAreaInnerSize.Width,
                };
                // Canvas.Top is the band's upper edge, which is the negative end when BandWidth is
                // below zero; Canvas.Left is the plot's left edge.
                bandRect.SetValue(Canvas.TopProperty, height1);
                bandRect.SetValue(Canvas.LeftProperty, xStart);
                ContentCanvas.Children.Add(bandRect);

                Line line1 = new Line()
                {
                    Stroke = CalculatedStroke,
                    StrokeThickness = CalculatedStrokeThickness,
                    X1 = xStart,
                    Y1 = height1,
                    X2 = xEnd,
                    Y2 = height1
                };

                // When a custom dasharray has been given, apply it
                if (CalculatedStrokeDashArray != null)
                {
                    DoubleCollection dblCollection = new DoubleCollection();
                    foreach (var item in CalculatedStrokeDashArray)
                    {
                        dblCollection.Add(item);
                    }
                    line1.StrokeDashArray = dblCollection;
                }

                ContentCanvas.Children.Add(line1);

                Line line2 = new Line()
                {
                    Stroke = CalculatedStroke,
                    StrokeThickness = CalculatedStrokeThickness,
                    X1 = xStart,
                    Y1 = height2,
                    X2 = xEnd,
                    Y2 = height2
                };

                // When a custom dasharray has been given, apply it
                if (CalculatedStrokeDashArray != null)
                {
                    DoubleCollection dblCollection = new DoubleCollection();
                    foreach (var item in CalculatedStrokeDashArray)
                    {
                        dblCollection.Add(item);
                    }
                    line2.StrokeDashArray = dblCollection;
                }

                ContentCanvas.Children.Add(line2);

                if (!string.IsNullOrEmpty(DataItem.Symbol))
                {
                    TextBlock symbol = new TextBlock();
                    symbol.Text = DataItem.Symbol;
                    symbol.FontFamily = new FontFamily("Sans-serif");
                    symbol.FontSize = 10;
                    symbol.Foreground = CalculatedTextBrush;
                    symbol.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // As the PlotAreaInnerSize is set on the left corner by setting the margin of -xStart, we can place the horizontal line on the PlotArea's left corner.
                    symbol.SetValue(Canvas.LeftProperty, xStart + 3);
                    // The label sits above the upper border (height1), 3 px inside the plot's left
                    // edge, at a fixed size of 10.
                    symbol.SetValue(Canvas.TopProperty, height1 - Util.TextBlockHelper.GetDesiredSize(symbol).Height);
                    ContentCanvas.Children.Add(symbol);
                }
            }
        }

        private void RenderVerticalBand()
        {
            double yStart = -(double)GetValue(Canvas.TopProperty);
            double yEnd = this.Chart.PlotAreaInnerSize.Height - (double)GetValue(Canvas.TopProperty);
            if (!double.IsNaN(yStart) && !double.IsNaN(yEnd))
            {
                // As with the horizontal band, the sign of BandWidth picks the side: negative
                // reaches left of the anchor and positive right, with border lines at width1 and
                // width2.
                double width1 = Math.Min(0, BandWidth);
                double width2 = Math.Max(0, BandWidth);

                // GraphHighlight reuses this band with a transparent fill. The transparent brush
                // keeps the band's area hit-testable for hover while leaving the graph under it
                // visible.
                Rectangle bandRect = new Rectangle()
                {
                    Fill = CalculatedBulletType == EventBulletType.VerticalBand ? CalculatedFill : new SolidColorBrush(Colors.Transparent),
                    Width = Math.Abs(BandWidth),
                    Height = this.Chart.PlotAreaInnerSize.Height,
                };
                // The band starts at the plot's top edge, so it covers the full plot height, and at
                // its left border, width1.
                bandRect.SetValue(Canvas.TopProperty, yStart);
                bandRect.SetValue(Canvas.LeftProperty, width1);
                ContentCanvas.Children.Add(bandRect);

                // Only a real VerticalBand gets border lines, so GraphHighlight shows nothing but
                // the hover area.
                if (CalculatedBulletType == EventBulletType.VerticalBand)
                {
                    Line line1 = new Line()
                    {
                        Stroke = CalculatedStroke,
                        StrokeThickness = CalculatedStrokeThickness,
                        X1 = width1,
                        Y1 = yStart,
                        X2 = width1,
                        Y2 = yEnd
                    };

                    // When a custom dasharray has been given, apply it
                    if (CalculatedStrokeDashArray != null)
                    {
                        DoubleCollection dblCollection = new DoubleCollection();
                        foreach (var item in CalculatedStrokeDashArray)
                        {
                            dblCollection.Add(item);
                        }
                        line1.StrokeDashArray = dblCollection;
                    }

                    ContentCanvas.Children.Add(line1);

                    Line line2 = new Line()
                    {
                        Stroke = CalculatedStroke,
                        StrokeThickness = CalculatedStrokeThickness,
                        X1 = width2,
                        Y1 = yStart,
                        X2 = width2,
                        Y2 = yEnd
                    };

                    // When a custom dasharray has been given, apply it
                    if (CalculatedStrokeDashArray != null)
                    {
                        DoubleCollection dblCollection = new DoubleCollection();
                        foreach (var item in CalculatedStrokeDashArray)
                        {
                            dblCollection.Add(item);
                        }
                        line2.StrokeDashArray = dblCollection;
                    }

                    ContentCanvas.Children.Add(line2);
                }

                // A band narrower than 5 px gets an extra transparent 5 px line at its centre, so
                // it can still be hovered.
                if (Math.Abs(BandWidth) < 5.0)
                {
                    ContentCanvas.Children.Add(new Line()
                    {
                        Stroke = new SolidColorBrush(Colors.Transparent),
                        StrokeThickness = 5.0,
                        X1 = (width1 + width2) / 2,
                        Y1 = yStart,
                        X2 = (width1 + width2) / 2,
                        Y2 = yEnd
                    });
                }
            }
        }

        /// <summary>
        /// Tells if the event bullet is in the given data area.
        /// </summary>
        /// <param name="startDate">Start date of the DataItemsView.</param>
        /// <param name="endDate">End date of the DataItemsView.</param>
        /// <param name="minValue">Minimum value of the DataItemsView.</param>
        /// <param name="maxValue">Maximum value of the DataItemsView.</param>
        public bool IsInView(DateTime startDate, DateTime endDate, double minValue, double maxValue)
        {
            // Both the date test and the value test must pass. All bounds are inclusive. For
            // dates, an item without Date always counts as in view; otherwise it is in view when
            // Date or ToDate lies in the range, or when the two straddle it in either order.
            // ToDate alone without Date never decides. For values, the item counts as in view when
            // Value and PercentValue are both NaN. Otherwise either the Value/ToValue pair or the
            // PercentValue/ToPercentValue pair is enough, using the same inside-or-straddling
            // rule. ToValue is tested even when Value is NaN.
            return IsInView(startDate, endDate) && IsInView(minValue, maxValue);
        }

        /// <summary>
        /// Tells if the event bullet is in the given date area.
        /// </summary>
        /// <param name="startDate">Start date of the DataItemsView.</param>
        /// <param name="endDate">End date of the DataItemsView.</param>
        public bool IsInView(DateTime startDate, DateTime endDate)
        {
            // If there is no date value then we can't determine if the event is in the given area.
            // Thus we assume a ok.
            if (!DataItem.Date.HasValue)
                return true;

            // Check if the date is in the area
            if (DataItem.Date.HasValue && DataItem.Date.Value >= startDate && DataItem.Date.Value <= endDate)
                return true;

            // Check if the todate is in the area
            if (DataItem.ToDate.HasValue && DataItem.ToDate.Value >= startDate && DataItem.ToDate.Value <= endDate)
                return true;

            // Check if the event resides around the given values
            if ((DataItem.Date.HasValue && DataItem.ToDate.HasValue && ((DataItem.Date.Value < startDate && DataItem.ToDate.Value > endDate) || (DataItem.ToDate.Value < startDate && DataItem.Date.Value > endDate))))
                return true;

            // No one of the two dates are in the area
            return false;
        }

        /// <summary>
        /// Tells if the event bullet is in the given value area.
        /// </summary>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        /// <returns></returns>
        public bool IsInView(double minValue, double maxValue)
        {
            // If not to point is given, we can't determine any area overlapping
            // so we assume ok.
            if (double.IsNaN(DataItem.Value) && double.IsNaN(DataItem.PercentValue))
                return true;

            // Check if the value is in the area
            if (!double.IsNaN(DataItem.Value) && (DataItem.Value >= minValue && DataItem.Value <= maxValue))
                return true;

            // Check if the todate is in the area
            if (!double.IsNaN(DataItem.ToValue) && (DataItem.ToValue >= minValue && DataItem.ToValue <= maxValue))
                return true;

            // Check if the event resides around the given values
            if (!double.IsNaN(DataItem.Value) && !double.IsNaN(DataItem.ToValue) && ((DataItem.Value < minValue && DataItem.ToValue > maxValue) || (DataItem.ToValue < minValue && DataItem.Value > maxValue)))
                return true;

            // Check if the value is in the area
            if (!double.IsNaN(DataItem.PercentValue) && (DataItem.PercentValue >= minValue && DataItem.PercentValue <= maxValue))
                return true;

            // Check if the todate is in the area
            if (!double.IsNaN(DataItem.ToPercentValue) && (DataItem.ToPercentValue >= minValue && DataItem.ToPercentValue <= maxValue))
                return true;

            // Check if the event resides around the given values
            if (!double.IsNaN(DataItem.PercentValue) && !double.IsNaN(DataItem.ToPercentValue) && ((DataItem.PercentValue < minValue && DataItem.ToPercentValue > maxValue) || (DataItem.ToPercentValue < minValue && DataItem.PercentValue > maxValue)))
                return true;

            // No one of the two values are in the area
            return false;
        }
    }
}
