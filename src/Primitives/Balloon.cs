using System.Windows;
using System.Windows.Controls;


namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Displays the special report when moves with a mouse over the periods 
    /// charts (value charts and scroll bar).
    /// </summary>
	public class Balloon : Control
	{
        /// <summary>
        /// Creates new instance of the Balloon class.
        /// </summary>
		public Balloon()
		{
			// Ties the control to the theme style keyed by its own type; without this no template
			// is applied and the balloon renders nothing.
			this.DefaultStyleKey = typeof(Balloon);
			// The balloon sits over the charts under the mouse, so it must not take hit tests or
			// it would steal the mouse moves that drive it.
			this.IsHitTestVisible = false;
		}
		
        /// <summary>
        /// Gets or sets the radius of the balloon corners. Expects a <c>CornerRadius</c> object.
        /// </summary>
        /// <seealso cref="T:System.Windows.CornerRadius" />
        /// <seealso cref="T:AlvaTro.Windows.Stock.Primitives.Balloon" />
        /// <seealso cref="F:AlvaTro.Windows.Stock.Primitives.Balloon.CornerRadiusProperty" />
        public CornerRadius CornerRadius
        {
            // The cast is safe because the property is registered with the CornerRadius type and a
            // CornerRadius default.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        /// <summary>
        /// Identifies the <c>CornerRadius</c> dependency property.
        /// </summary>
        /// <seealso cref="M:System.Windows.DependencyObject.SetValue(System.Windows.DependencyProperty,System.Object)" />
        /// <seealso cref="M:System.Windows.DependencyObject.GetValue(System.Windows.DependencyProperty)" />
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius)
                                                                                                     , typeof(Balloon)
                                                                                                     , new PropertyMetadata(new CornerRadius(5d)));
    }
}
