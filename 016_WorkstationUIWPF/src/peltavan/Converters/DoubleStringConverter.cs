using System;
using System.Globalization;
using System.Windows.Data;

namespace WorkstationUI_WPF.peltavan.Converters
{
    /// <summary>
    /// Formats a UI double value as a string.
    /// </summary>
    public class DoubleStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert the value into a formatted string.  If no format
        /// is given then the default format is "#.#"
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            string format = "#.#";
            // Only a string parameter overrides "#.#". With "#.#", 3.14 formats as "3.1" and 0.5
            // as ".5".
            if (parameter != null && parameter is string)
            {
                format = parameter.ToString();
            }

            // Uses the current thread culture, not the culture argument. The value must be a boxed
            // double or the cast throws.
            return ((double) value).ToString(format);
        }

        /// <summary>
        /// Convert a string back into a double.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            double result;

            // Unparsable text becomes 0.0 instead of a binding error.
            return double.TryParse(value.ToString(), out result) ? result : 0.0;
        }
    }
}
