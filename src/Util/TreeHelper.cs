using System.Windows.Controls;

namespace AlvaTro.Windows.Stock.Util
{
    /// <summary>
    /// Helpers for finding parts in the visual tree of a control.
    /// </summary>
    internal static class TreeHelper
    {
        /// <summary>
        /// Returns the named part of the control's applied template, or null when the control has
        /// no template or the template has no such part.
        /// </summary>
        public static object TemplateFindName(string name, Control control)
        {
            if (control == null || control.Template == null)
                return null;
            return control.Template.FindName(name, control);
        }
    }
}
