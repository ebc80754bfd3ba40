using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WorkstationUI_WPF.peltavan.Converters
{
    // <summary>
    // converts between null and visible so that the a visual element
    // can disappear when bound to null values.
    // use: IsVisible="{Binding Path=HasErrors, Converter={StaticResource NullToVisibilityConverter}}"
    // </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visibility targets are converted. Any other target type gets the value back
            // unchanged.
            if (targetType != typeof(Visibility)) return value;
            // Collapsed rather than Hidden, so a null value frees the element's layout space.
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
