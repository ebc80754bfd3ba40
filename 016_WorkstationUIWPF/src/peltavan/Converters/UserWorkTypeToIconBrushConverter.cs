/*
 * Chooses the icon brush for an IntentionType value, the same enum UseIntention turns into a
 * localized description. Seven brushes are loaded once from application resources into static
 * fields and shared by all instances; Convert picks one per enum case, and ConvertBack throws, so
 * bindings must be one-way.
 */
using WorkstationUI_WPF.peltavan.Models;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace WorkstationUI_WPF.peltavan.Converters
{
    [ValueConversion(typeof(IntentionType), typeof(Brush))]
    public class UserWorkTypeToIconBrushConverter : IValueConverter
    {
        /// <summary>
        /// Resolved when the type initializes, which requires Application.Current and every listed
        /// resource key; a missing key throws from FindResource and the type cannot be used.
        /// </summary>
        private static Brush general_office_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_general_office");
        private static Brush photo_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_photo");
        private static Brush video_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_video");
        private static Brush dci_post_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_dci_post");
        private static Brush watching_movies_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_watching_movies");
        private static Brush pre_press_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_pre_press");
        private static Brush games_icon_brush = (Brush)Application.Current.FindResource("icon_final_r2_games");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a non-null IntentionType; other inputs throw rather than returning
            // a default brush.
            var ut = (IntentionType)value;
            switch (ut)
            {
                case IntentionType.GeneralOfficeUse:
                    return general_office_icon_brush;
                case IntentionType.PhotoEditing:
                    return photo_icon_brush;
                case IntentionType.VideoEditing:
                    return video_icon_brush;
                case IntentionType.DciPostProduction:
                    return dci_post_icon_brush;
                case IntentionType.WatchingMovies:
                    return watching_movies_icon_brush;
                case IntentionType.PrePressProduction:
                    return pre_press_icon_brush;
                case IntentionType.PlayingGames:
                    return games_icon_brush;

            }

            // Any IntentionType outside the seven cases returns null, so the target shows no icon.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
