/*
 * Picks the icon brush for a RecommendationType in one-way bindings. Five brushes are fetched from
 * application resources once and shared across instances; Convert selects by enum case and
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF.peltavan.Converters
{
    [System.Windows.Data.ValueConversion(typeof(RecommendationType), typeof(System.Windows.Media.Brush))]
    public class RecommendationTypeToIconBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Resolved at type initialization, so the application and its resource dictionaries must
        /// already be in place; a missing key throws and prevents the type from initializing.
        /// </summary>
        private static System.Windows.Media.Brush color_range_icon_brush = (System.Windows.Media.Brush)Application.Current.FindResource("icon_final_r2_color_range");
        private static System.Windows.Media.Brush gamma_icon_brush = (System.Windows.Media.Brush)Application.Current.FindResource("icon_final_r2_gamma");
        private static System.Windows.Media.Brush color_of_white_icon_brush = (System.Windows.Media.Brush)Application.Current.FindResource("icon_final_r2_color_of_white");
        private static System.Windows.Media.Brush brightness_icon_brush = (System.Windows.Media.Brush)Application.Current.FindResource("icon_final_r2_brightness");
        private static System.Windows.Media.Brush color_space_icon_brush = (System.Windows.Media.Brush)Application.Current.FindResource("icon_final_r2_color_space");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed RecommendationType; null or another type throws instead of
            // returning a default.
            var rt = (RecommendationType)value;
            switch (rt)
            {
                case RecommendationType.Gamut:
                    return color_range_icon_brush;
                case RecommendationType.Gamma:
                    return gamma_icon_brush;
                case RecommendationType.WhitePoint:
                    return color_of_white_icon_brush;
                case RecommendationType.Brightness:
                    return brightness_icon_brush;
                // PresetName reuses the color space icon rather than having its own key.
                case RecommendationType.PresetName:
                    return color_space_icon_brush;
            }

            // Any unlisted value returns null, so no icon is drawn.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
