/*
 * Chooses the icon brush for a RoomLightingType in one-way bindings, returning one of four brushes
 * loaded once from application resources and shared by all instances.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF.peltavan.Converters
{
    [ValueConversion(typeof(RoomLightingType), typeof(Brush))]
    public class RoomLightingTypeToIconBrushConverter : IValueConverter
    {
        /// <summary>
        /// Looked up during type initialization; Application.Current must exist and define each
        /// key, or FindResource throws.
        /// </summary>
        private static Brush very_bright_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_very_bright");
        private static Brush moderately_bright_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_moderately_bright");
        private static Brush dim_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_dim");
        private static Brush dark_room_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_dark_room");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-RoomLightingType value throws on this cast.
            var rt = (RoomLightingType)value;
            switch (rt)
            {
                case RoomLightingType.VeryBright:
                    return very_bright_icon_brush;
                case RoomLightingType.ModeratelyBright:
                    return moderately_bright_icon_brush;
                case RoomLightingType.Dim:
                    return dim_icon_brush;
                case RoomLightingType.Dark:
                    return dark_room_icon_brush;
            }

            // Values outside the four cases give null, so the bound brush is left empty.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is not supported; bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
