/*
 * Picks the icon brush shown for a GamutType value in one-way bindings. The six brushes are looked
 * up in application resources once and shared by every instance, and Convert returns one of them
 * by enum case; ConvertBack throws, so reverse binding is unsupported.
 */
using WorkstationUI_WPF.peltavan.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace WorkstationUI_WPF.peltavan.Converters
{
    [ValueConversion(typeof(GamutType), typeof(Brush))]
    public class GamutTypeToIconBrushConverter : IValueConverter
    {
        /// <summary>
        /// These static fields are resolved when the type initializes, so Application.Current must
        /// exist with its resources loaded; a missing key makes FindResource throw and the class
        /// unusable.
        /// </summary>
        private static Brush srgb_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_srgb");
        private static Brush adobe_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_adobe_rgb");
        private static Brush bt_109_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_bt_109");
        private static Brush dci_p3_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_dci_p3");
        private static Brush native_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_native");
        private static Brush custom_icon_brush = (Brush)Application.Current.FindResource("icon_custom_gamut_clip");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or one of another type throws here rather than falling back.
            var gt = (GamutType) value;
            switch (gt)
            {
                case GamutType.sRGB:
                    return srgb_icon_brush;
                case GamutType.Adobe:
                    return adobe_icon_brush;
                case GamutType.Rec709_sRGB:
                    return bt_109_icon_brush;
                case GamutType.DCI_P3:
                    return dci_p3_icon_brush;
                case GamutType.Native:
                    return native_icon_brush;
                case GamutType.Custom:
                    return custom_icon_brush;
            }

            // Enum values without a case yield null, leaving the target without a brush.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
