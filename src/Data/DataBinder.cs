using System.Windows;
using System.Windows.Data;

namespace AlvaTro.Windows.Stock.Data
{
	/// <summary>
	/// Used as indirect binder - is used under the hood when evaluating complex data binding for series, balloon and price lable texts and so on.
	/// </summary>
	public class DataBinder : FrameworkElement
	{
		public static readonly DependencyProperty EvaluatorProperty =
			DependencyProperty.Register("Evaluator",  typeof(object),  typeof(DataBinder), null);


		public DataBinder(){}

		public static object Eval(object source, string propertyPath)
		{
			// A new element is made on every call, so each evaluation uses a fresh binding. This
			// is costly inside tight loops.
			DataBinder obj = new DataBinder();
			BindingOperations.SetBinding(obj, DataBinder.EvaluatorProperty, new Binding(propertyPath) { Source = source } );
			// The binding is applied at once with no data context, so GetValue returns the
			// resolved path value. It returns the property default, null, if the path does not
			// resolve.
			return obj.GetValue(DataBinder.EvaluatorProperty);
		}      
	}
}
