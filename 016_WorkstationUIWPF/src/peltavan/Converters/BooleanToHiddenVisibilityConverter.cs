/*
 * Maps a bound bool to Visibility for one-way bindings: false gives Hidden, which still reserves
 * layout space, and true gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WorkstationUI_WPF.peltavan.Converters
{
    [ValueConversion(typeof (bool), typeof (Visibility))]
    public class BooleanToHiddenVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool) value ? Visibility.Visible : Visibility.Hidden;
            }
            // Null or any non-bool value falls through to Visible.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
