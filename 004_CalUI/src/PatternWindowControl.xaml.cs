using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CalAppPlatform;

namespace CalUI
{
    /// <summary>
    /// The colour of the pattern the source shows now, as the pattern window (the data context)
    /// follows it.
    /// </summary>
    public partial class PatternWindowControl : UserControl
    {
        public PatternWindowControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// A brush of a pattern's red, green and blue levels (8 or 10 bit, video or full range); none
    /// for a pattern without levels.
    /// </summary>
    public class PatternBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int red, green, blue;
            RGB_SourcePattern rgb = value as RGB_SourcePattern;
            ISourcePatternCommandV4 v4 = value as ISourcePatternCommandV4;
            if (rgb != null)
            {
                red = rgb.RedLevel; green = rgb.GreenLevel; blue = rgb.BlueLevel;
            }
            else if (v4 != null)
            {
                red = v4.RedLevel; green = v4.GreenLevel; blue = v4.BlueLevel;
            }
            else
            {
                return null;
            }
            ISourcePattern pattern = (ISourcePattern)value;
            return new SolidColorBrush(Color.FromRgb(ToScreen(red, pattern), ToScreen(green, pattern), ToScreen(blue, pattern)));
        }

        /// <summary>
        /// A level's stimulus (video or full range) on the screen's 0-255.
        /// </summary>
        private static byte ToScreen(int level, ISourcePattern pattern)
        {
            double percent = AppUtility.GetPercentActualFromBit(level, pattern.Is8Bit ? 8 : 10, pattern.IsVideoLevel);
            return (byte)Math.Max(0, Math.Min(255, Math.Round(percent * 255 / 100)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
