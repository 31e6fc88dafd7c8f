/*
 * A WPF control for picking a date range on a scroller, shown as a box between a start handle and
 * an end handle taken from its template. Dragging either handle moves one date, and dragging the
 * body shifts both dates while keeping the gap between them. Every write to SelectedStartDate or
 * SelectedEndDate runs a changed callback. The callback clamps the date to the chart's StartDate
 * and EndDate and to the other date, then positions the box through Canvas.Left and Width. Each
 * drag calls Scroller.StartDragging on button down and Scroller.EndDragging on release, and
 * Scroller must be set before a template is applied.
 */
#region Using
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using AlvaTro.Windows.Stock.Util;

#endregion

namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// SetParts finds both parts by these names and casts them to Shape.
    /// </summary>
    [TemplatePart(Name = "PART_StartThumb", Type = typeof(Image))]
    [TemplatePart(Name = "PART_EndThumb", Type = typeof(Image))]
    public class Thumb : Control
    {
        /// <summary>
        /// The default of DateTime.MinValue tells ArrangeDates that the start date has not been set
        /// yet.
        /// </summary>
        public static readonly DependencyProperty SelectedStartDateProperty =
            DependencyProperty.Register("SelectedStartDate", typeof(DateTime),
            typeof(Thumb), new PropertyMetadata(DateTime.MinValue, SelectedStartDateProperty_Changed));

        /// <summary>
        /// The default of DateTime.MaxValue tells ArrangeDates that the end date has not been set
        /// yet.
        /// </summary>
        public static readonly DependencyProperty SelectedEndDateProperty =
            DependencyProperty.Register("SelectedEndDate", typeof(DateTime),
            typeof(Thumb), new PropertyMetadata(DateTime.MaxValue, SelectedEndDateProperty_Changed));

        public static readonly DependencyProperty ThumbsVisibilityProperty =
            DependencyProperty.Register("ThumbsVisibility", typeof(Visibility), 
            typeof(Thumb), new PropertyMetadata(Visibility.Collapsed, ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual));

        Shape _startThumb;
        Shape _endThumb;
        /// <summary>
        /// Mouse x relative to the parent Canvas at the last body-drag step that changed the dates.
        /// </summary>
        double _prevPosition;
        Scroller _scroller;
        /// <summary>
        /// Each capture flag marks which drag is active, and each MouseMove handler acts only while
        /// its own flag is true.
        /// </summary>
        bool _endThumbIsMouseCaptured = false;
        bool _startThumbIsMouseCaptured = false;
        bool _isMouseCaptured = false;

        public Thumb()
        {
            this.DefaultStyleKey = typeof(Thumb);
        }

        public Scroller Scroller
        {
            get { return _scroller; }
            internal set { _scroller = value; }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            SetParts();
        }
        void SetParts()
        {
            _startThumb = (Shape)AlvaTro.Windows.Stock.Util.TreeHelper.TemplateFindName("PART_StartThumb", this);
            _startThumb.MouseLeftButtonDown += _startThumb_MouseDown;
            _startThumb.MouseMove += _startThumb_MouseMove;
            _startThumb.MouseLeftButtonUp += _startThumb_MouseUp;

            _endThumb = (Shape)AlvaTro.Windows.Stock.Util.TreeHelper.TemplateFindName("PART_EndThumb", this);
            _endThumb.MouseLeftButtonDown += _endThumb_MouseDown;
            _endThumb.MouseMove += _endThumb_MouseMove;
            _endThumb.MouseLeftButtonUp += _endThumb_MouseUp;
        }
        void _endThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // CaptureMouse returns false if capture fails, and the flag then keeps later moves
            // from doing anything.
            _endThumbIsMouseCaptured = _endThumb.CaptureMouse();
            // Marking the event handled stops it bubbling up to this control's
            // OnMouseLeftButtonDown, which would start a whole-range drag.
            e.Handled = true;
            Scroller.StartDragging();            
        }
        void _endThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if(_endThumbIsMouseCaptured)
            {
                // Positions are taken relative to Parent, so the control must sit directly in a
                // Canvas. The changed callback then clamps the date.
                SelectedEndDate = Scroller.GetValueByCoordinate(e.GetPosition((Canvas)Parent).X);
                e.Handled = true;
            }
        }
        void _endThumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _endThumb.ReleaseMouseCapture();
            _endThumbIsMouseCaptured = false;
            e.Handled = true;
            Scroller.EndDragging();
        }
        /// <summary>
        /// Resets the selection to the chart's full range, with the in-progress flag set around
        /// both writes.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            Scroller.StockChart.IsDateChangeInProgress = true;
            SelectedStartDate = Scroller.Chart.StartDate;
            SelectedEndDate = Scroller.Chart.EndDate;
            Scroller.StockChart.IsDateChangeInProgress = false;
        }
        void _startThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _startThumbIsMouseCaptured = _startThumb.CaptureMouse();
            e.Handled = true;
            Scroller.StartDragging();            
        }
        void _startThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if(_startThumbIsMouseCaptured)
            {                
                SelectedStartDate = Scroller.GetValueByCoordinate(e.GetPosition((Canvas)Parent).X);
                e.Handled = true;
            }
        }
        void _startThumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _startThumb.ReleaseMouseCapture();
            _startThumbIsMouseCaptured = false;
            e.Handled = true;
            Scroller.EndDragging();
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Records the x position where the drag starts, so each move can work out how far the
            // mouse has travelled.
            _prevPosition = e.GetPosition((Canvas)Parent).X;
            _isMouseCaptured = this.CaptureMouse();
            Scroller.StartDragging();
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.ReleaseMouseCapture();
            _isMouseCaptured = false;
            Scroller.EndDragging();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_isMouseCaptured)
            {
                double currentPosition = e.GetPosition((Canvas)Parent).X;
                // Canvas.Left plus half the handle width is the start handle's centre, because
                // ArrangeStartDate places it that way. For example, with Left 90, width 20 and the
                // mouse moving from 250 to 265, the coordinate asked for is 100 + 15 = 115.
                DateTime currentDate = Scroller.GetValueByCoordinate((double)GetValue(Canvas.LeftProperty) + _startThumb.Width / 2 + (currentPosition - _prevPosition));
                // When the move is too small to change the date, _prevPosition stays the same, so
                // small moves add up until the date changes.
                if(currentDate != SelectedStartDate)
                {
                    Scroller.StockChart.IsDateChangeInProgress = true;
                    // The range length ts is kept for the whole shift.
                    TimeSpan ts = SelectedEndDate - SelectedStartDate;
                    DateTime newEndDate = currentDate.Add(ts);
                    // Past the chart's left edge, the start is pinned to the chart start and the
                    // end follows ts later.
                    if(currentDate < Scroller.Chart.StartDate)
                    {
                        SelectedStartDate = Scroller.Chart.StartDate;
                        SelectedEndDate = SelectedStartDate.Add(ts);
                    }
                    else if (newEndDate > Scroller.Chart.EndDate)
                    {
                        // Past the chart's right edge, the end is pinned and the start is pulled
                        // back by ts.
                        SelectedEndDate = Scroller.Chart.EndDate;
                        SelectedStartDate = SelectedEndDate.Subtract(ts);
                    }
                    else if(currentDate > SelectedEndDate)
                    {
                        // The end is written first so that, when the start is written,
                        // ArrangeStartDate finds it no later than the end and places it instead of
                        // collapsing it onto the old end.
                        SelectedEndDate = newEndDate;
                        SelectedStartDate = currentDate;
                    }
                    else
                    {
                        SelectedStartDate = currentDate;
                        SelectedEndDate = newEndDate;
                    }
                    Scroller.StockChart.IsDateChangeInProgress = false;
                    // The reference point advances only after the dates have been applied.
                    _prevPosition = currentPosition;
                }
            }
        }

        [System.ComponentModel.Category("Data")]
        public DateTime SelectedStartDate
        {
            get { return (DateTime)GetValue(SelectedStartDateProperty); }
            set { SetValue(SelectedStartDateProperty, value); }
        }
        /// <summary>
        /// Does nothing before the template is applied. A start before the chart start is rewritten
        /// to the chart start. A start after the end either resets the end to the chart end (when
        /// the end lies before the chart) or collapses the start onto the end. Each of these writes
        /// re-enters its own changed callback.
        /// </summary>
        void ArrangeStartDate(DateTime value)
        {
            if(_startThumb != null)
            {
                if (value >= Scroller.Chart.StartDate)
                {
                    if (value <= SelectedEndDate)
                    {
                        // Centres the start handle on the date's coordinate.
                        double x = Scroller.GetCoordinateByValue(value) - _startThumb.Width / 2;
                        SetValue(Canvas.LeftProperty, x);
                        // Width is measured from Canvas.Left, so the end has to be placed again
                        // whenever Left moves.
                        ArrangeEndDate(SelectedEndDate);
                    }
                    else
                    {
                        if (SelectedEndDate < Scroller.Chart.StartDate)
                        {
                            SelectedEndDate = Scroller.Chart.EndDate;
                        }
                        else
                        {
                            SelectedStartDate = SelectedEndDate;
                        }
                    }
                }
                else
                {
                    SelectedStartDate = Scroller.Chart.StartDate;
                }
            }
        }
        static void SelectedStartDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on Thumb, so the cast always succeeds.
            Thumb thisControl = d as Thumb;
            thisControl.ArrangeStartDate((DateTime)e.NewValue);

            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual(d, e);
        }

        [System.ComponentModel.Category("Data")]
        public DateTime SelectedEndDate
        {
            get { return (DateTime)GetValue(SelectedEndDateProperty); }
            set { SetValue(SelectedEndDateProperty, value); }
        }
        /// <summary>
        /// Mirrors ArrangeStartDate for the end date: it clamps to the chart end and to the start
        /// date, or sets the width.
        /// </summary>
        void ArrangeEndDate(DateTime value)
        {
            if(_startThumb != null)
            {
                if (value <= Scroller.Chart.EndDate)
                {
                    if (value >= SelectedStartDate)
                    {
                        // The right edge lands half a handle past the end coordinate. For example,
                        // with Left 90, half-width 10 and the end at 300, the width is 220 and the
                        // right edge is at 310.
                        double width = Scroller.GetCoordinateByValue(value) - (double)GetValue(Canvas.LeftProperty) + _startThumb.Width / 2;
                        // A negative width is turned into 0 before it is assigned.
                        Width = width > 0 ? width : 0;
                    }
                    else
                    {
                        // When the start lies beyond the chart end, the start is moved back to the
                        // chart start instead of the end being collapsed onto it.
                        if (SelectedStartDate > Scroller.Chart.EndDate)
                        {
                            SelectedStartDate = Scroller.Chart.StartDate;
                        }
                        else
                        {
                            SelectedEndDate = SelectedStartDate;
                        }
                    }
                }
                else
                {
                    SelectedEndDate = Scroller.Chart.EndDate;
                }
            }
        }
        static void SelectedEndDateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Thumb thisControl = d as Thumb;
            thisControl.ArrangeEndDate((DateTime)e.NewValue);

            ElementInvalidator.PropertyChanged_InvalidateMeasureArrangeVisual(d, e);
        }
        /// <summary>
        /// Positions the control again for the current dates, skipping any date still at its
        /// registered default.
        /// </summary>
        public void ArrangeDates()
        {
            if(SelectedStartDate > DateTime.MinValue)
                ArrangeStartDate(SelectedStartDate);
            if (SelectedEndDate < DateTime.MaxValue)
                ArrangeEndDate(SelectedEndDate);
        }
        public Visibility ThumbsVisibility
        {
            get { return (Visibility)GetValue(ThumbsVisibilityProperty); }
            set { SetValue(ThumbsVisibilityProperty, value); }
        }
    }
}
