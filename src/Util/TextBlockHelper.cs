using System.Windows;
using System.Windows.Controls;

namespace AlvaTro.Windows.Stock.Util
{
    /// <summary>
    /// Helpers for text blocks.
    /// </summary>
    internal static class TextBlockHelper
    {
        /// <summary>
        /// Returns the size of a text block that has been measured.
        /// </summary>
        public static Size GetDesiredSize(TextBlock textBlock)
        {
            return textBlock.DesiredSize;
        }
    }
}
