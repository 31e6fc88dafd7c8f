using System;
using System.Globalization;
using System.Windows.Data;

namespace AlvaTro.Windows.Stock.Util
{
    /// <summary>
    /// Converts a DateTime to text in the format given as ConverterParameter, and text back to a
    /// DateTime in the current culture. Text that does not parse leaves the source as it is.
    /// </summary>
    public class DateTimeToFormattedStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString(parameter as string, CultureInfo.CurrentCulture);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime result;
            if (DateTime.TryParse(value as string, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                return result;
            return Binding.DoNothing;
        }
    }
}
